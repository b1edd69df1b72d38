using System;
using System.Linq;
using System.Reflection;
using Client.Game;
using Client.MonoBehaviours;
using GameSparks.Server;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The program as the host boots it, signed in and sent to a match over the Real-Time server stand-in.
    /// </summary>
    public abstract class MultiplayerTest : MenuTest
    {
        protected const string Searching = "MainCanvas/MatchSearching(Clone)/";
        protected const string Hud = "GameCanvas(Clone)/";
        protected const string Finished = Hud + "MatchFinishedScreen/";
        protected Account account;
        internal MultiplayerPeer second;

        /// <summary>
        /// Read when the test is created, before the constructor sets it to 0, and put back in
        /// Dispose, since Settings is shared between tests.
        /// </summary>
        readonly float matchMakingTime = Settings.Instance.matchMakingTime;

        /// <summary>No bots, the same random numbers each run, and the searching screen's show of finding players is skipped.</summary>
        protected MultiplayerTest()
        {
            MatchServer.BotsPerPeer = 0;
            // A fixed seed, so that bots and loot come out the same in every run.
            UnityEngine.Random.InitState(1);
            Settings.Instance.matchMakingTime = 0;
        }

        public override void Dispose()
        {
            Settings.Instance.matchMakingTime = matchMakingTime;
            base.Dispose();
        }

        /// <summary>The match Main runs in the game scene.</summary>
        internal static GameManager Game
        {
            // The running match is kept in Main's private static field gameManager.
            get { return (GameManager)typeof(Main).GetField("gameManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        internal static AvatarController Local
        {
            get { return Game.AvatarManager.LocalAvatar; }
        }

        protected static Match Match
        {
            // The match that was made last, which is this test's match.
            get { return MatchServer.Matches.Last(); }
        }

        /// <summary>Signs in, plays, picks the zone on the map and waits for the local avatar to land; with two
        /// players per match the second one joins in the game scene, and lands too.</summary>
        protected void Play(int zone = 1)
        {
            account = SignIn();
            Click("MainCanvas/PlayButton");
            Until(() => Shows("[button] " + Searching + "MapButton"));
            // Each click on the map button moves to another zone; the loop ends when the wanted
            // zone is picked.
            while (MapButton.ZoneId != zone)
                Click(Searching + "MapButton");
            Until(() => Game != null);
            if (Backend.PlayersPerMatch > 1)
            {
                // The second player may join only once the player's avatar is placed in its zone.
                Until(() => Local != null); // the player's avatar is placed in its zone first
                // The other zone of the two: 1 becomes 2 and 2 becomes 1.
                MapButton.ZoneId = 3 - zone; // the second player picked the other zone
                second = MultiplayerPeer.Join(Match, 2);
            }
            // Landing takes longer than the default wait, so up to 40 seconds are allowed.
            Until(() => Landed(Game) && (second == null || Landed(second.game)), 40);
        }

        /// <summary>Steps until the screen shows a line starting with the text; the screen is the message when not.</summary>
        protected static void UntilSee(string line, float seconds = 15f)
        {
            // When the time runs out, See fails and puts the whole screen in the message.
            for (float end = Time.time + seconds; !Shows(line); EngineLoop.Step())
                if (Time.time >= end)
                    See(line);
        }

        /// <summary>Ready, and its avatar down on its feet.</summary>
        static bool Landed(GameManager game)
        {
            return game is MultiplayerGameManager m && m.IsReady && game.AvatarManager.LocalAvatar?.CurrentState == AvatarController.State.Foot;
        }

        /// <summary>The avatar walks to the point (it is put there, at its height).</summary>
        internal static void Walk(AvatarController avatar, Vector3 to)
        {
            avatar.character.transform.position = new Vector3(to.x, avatar.character.transform.position.y, to.z);
        }

        /// <summary>What a press and release on a consumable's slot make the input do: the item in hand, then
        /// used on the avatar itself, or put or thrown (place).</summary>
        internal static void Use(GameManager game, AvatarController avatar, int itemId, Action place = null)
        {
            game.consumablesManger.UseConsumable(avatar, itemId);
            if (place == null)
            {
                game.consumablesManger.Consume(avatar);
            }
            else
            {
                place();
                game.consumablesManger.UseChosenConsumable(avatar);
            }
            // Afterwards the avatar holds its shooting weapon again, as after a real press.
            avatar.CurWeaponType = AvatarController.WeaponType.Shoot;
        }
    }
}
