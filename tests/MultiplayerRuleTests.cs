/*
 * Two end-to-end match rules: one test covers death by the zone and then death by a fall, and the
 * other covers a kill by the second player and the rewards that follow.
 */
using Client.Game;
using GameSparks.Server;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MultiplayerRuleTests : MultiplayerTest
    {
        [Fact]
        public void TheZoneKillsWhoeverStaysOutsideAndAFallOutOfTheMapKills()
        {
            // The zone's center is put far away, so the avatar lands outside it and starts losing
            // health.
            MatchServer.ZoneCenters = new[] { new Vector2(1000, 1000) };
            Play();
            Until(() => Local.Health < 110);
            // The zone kills while the network is off: the death log comes again once it is back.
            MatchServer.Reachable = false;
            // Fifteen seconds of engine time pass while the server is unreachable.
            EngineLoop.Run(15);
            MatchServer.Reachable = true;
            UntilSee(Finished + "Label1: Killed by the zone");
            See(Finished + "Place: 1");

            // The button is clicked only after the finish screen's animation has stopped.
            Until(() => !Game.HUD.matchFinishedScreen.anim.isPlaying);
            Click(Finished + "Button");
            UntilSee("MainCanvas/MatchRewardView/WindowBg/PlaceCard/Mask/ValueLabel: 1");
            UntilSee("[button] MainCanvas/MatchRewardView/WindowBg/Button");
            Click("MainCanvas/MatchRewardView/WindowBg/Button");

            UntilSee("MainCanvas/ChestView/NameText: Silver chest");
            Key("Escape");

            // The next match: the avatar goes through the ground.
            MatchServer.ZoneCenters = new[] { Vector2.zero };
            UntilSee("[button] MainCanvas/PlayButton");
            Click("MainCanvas/PlayButton");
            Until(() => Game is MultiplayerGameManager game && game.IsReady && Local?.CurrentState == AvatarController.State.Foot, 40);
            // The avatar is moved thirty units straight down, below the ground.
            Local.character.transform.position += Vector3.down * 30;
            UntilSee(Finished + "Label1: Fell to death");
        }

        [Fact]
        public void KilledByAnotherPlayerShowsTheKillerAndThePlaceThenItsSilverAndRating()
        {
            Backend.PlayersPerMatch = 2;
            Play();
            // The second player's game sends an uzi hit; the first player's screen then names
            // Player2 as the killer and shows place 2.
            second.game.RequestHitPlayer(2, 1, second.game.ItemManager.uziItemId, 1000, false);
            UntilSee(Finished + "Label1: Killed by Player2");
            See(Finished + "Place: 2");
            Until(() => !Game.HUD.matchFinishedScreen.anim.isPlaying);
            Click(Finished + "Button");
            const string result = "MainCanvas/MatchRewardView/WindowBg/";
            UntilSee(result + "PlaceCard/Mask/ValueLabel: 2");
            See(result + "PlaceCard/Mask/SilverAmountLabel: 35");
            See(result + "LeaguesBar/Scrollbar/Handle/DifScoreLabel: +20");
            // The rewards must reach the account itself, not only the screen.
            Assert.Equal(20, account.rating);
            Assert.Equal(235, account.silver);
        }
    }
}
