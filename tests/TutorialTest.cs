using System;
using System.Linq;
using Client.Game;
using Client.Game.Items;
using Client.MonoBehaviours;
using GameSparks.Server;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program as the host boots it on a first start (fresh PlayerPrefs): the tutorial, played as on a phone
    /// through the sticks, the belt, a finger on the screen and the dialogs' buttons; its steps one helper each.
    /// </summary>
    public abstract class TutorialTest : EngineTest
    {
        protected const string Dialog = "DialogCanvas(Clone)/Dialog/";
        protected const string Hint = "GameCanvas(Clone)/Notification(Clone)/Text: ";
        protected const string Killed = "KillCanvas(Clone)/Message: You killed";
        protected const string Guest = "MainCanvas/AuthorizationWindow(Clone)/GuestButton";
        const string Move = "GameCanvas(Clone)/Joysticks/Move";
        const string Look = "GameCanvas(Clone)/Joysticks/Look";
        const string Grenade = "GameCanvas(Clone)/Consumables(Clone)/Consumables/Slot1";

        protected TutorialTest()
        {
            Backend.Reset();
            VkApi.Logout();
            GameSparksSettings.ConnectToStateServer = false;
            // A new id for each test, so every test starts as a device not seen before.
            SystemInfo.deviceUniqueIdentifier = "device-" + Guid.NewGuid().ToString("N");
            DevToDev.Analytics.Events.Clear();
            Scenes.Boot();
        }

        public override void Dispose()
        {
            // Attack sets the screen touches directly, so a failed assertion inside it could leave
            // a finger down for the next test.
            Input.touches = new Touch[0];
            base.Dispose();
        }

        internal static GameManager Game
        {
            get { return Me.GetComponent<Character>().avatar.avatarManager.gameManager; }
        }

        protected static Transform Me
        {
            get { return Player.Find("Player ID: 1").transform; }
        }

        /// <summary>The bots alive on foot (not driving).</summary>
        internal static AvatarController[] BotsOnFoot
        {
            get { return Game.AvatarManager.avatars.Where(a => !a.isLocalAvatar && a.Health > 0 && a.CurrentState == AvatarController.State.Foot).ToArray(); }
        }

        protected static string[] Events
        {
            get { return DevToDev.Analytics.Events.Select(e => e.Key).ToArray(); }
        }

        /// <summary>A dialog shows (or comes or goes).</summary>
        internal static bool Talking
        {
            get { return Game.HUD.DialogIsVisible; }
        }

        /// <summary>Waits for the dialog's message and closes it with its button; a finger left on a stick is lifted.</summary>
        protected static void Answer(string message)
        {
            Until(() => Shows(Dialog + "Message: " + message));
            Assert.True(Player.Click(Dialog + "Button"));
            Until(() => !Talking);
            Player.Lift(Move);
        }

        /// <summary>Holds the move stick towards the point, as the camera shows the way, and lets it go there; with a
        /// condition, waits there until it holds.</summary>
        protected static void Walk(Vector3 to, Func<bool> until = null)
        {
            // The limit is in game time, and each pass steps the engine once.
            for (float end = Time.time + 30f; ; EngineLoop.Step())
            {
                var way = to - Me.position;
                way.y = 0f;
                // With a condition, reaching the point does not end the walk; only the condition
                // does.
                if (until == null ? way.magnitude < 0.2f : until())
                    break;
                Assert.True(Time.time < end, "timed out");
                var right = Camera.main.transform.right;
                // The camera's right turned a quarter in the ground plane, so right (1,0,0) gives
                // forward (0,0,1).
                var forward = new Vector3(-right.z, 0f, right.x);
                // Close enough but the condition not yet met: the finger is lifted and the player
                // stands and waits.
                if (way.magnitude < 0.2f)
                    Player.Lift(Move);
                else
                    Player.Touch(Move, new Vector2(Vector3.Dot(way.normalized, right), Vector3.Dot(way.normalized, forward)) * 100f);
            }
            Player.Lift(Move);
            EngineLoop.Step();
        }

        /// <summary>Turns the camera to the point with a drag on the look stick (which shoots while pressed).</summary>
        protected static void Face(Vector3 point)
        {
            var look = Camera.main.transform.forward;
            var way = point - Me.position;
            // Signed yaw difference in degrees, from -180 to 180. A camera looking along +z and a
            // point along +x give 90, so a drag of 180.
            float turn = Mathf.DeltaAngle(Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg, Mathf.Atan2(way.x, way.z) * Mathf.Rad2Deg);
            Player.Touch(Look, new Vector2(turn * 2f, 0f));
            EngineLoop.Step();
            // Held for a single step, since the look stick also shoots while pressed.
            Player.Lift(Look);
        }

        /// <summary>Keeps a finger on the right half of the screen (the attack) until the condition holds.</summary>
        protected static void Attack(Func<bool> until)
        {
            // Three quarters of the width is in the right half, where the attack is.
            Input.touches = new[] { new Touch { position = new Vector2(Screen.width * 0.75f, 300f) } };
            Until(until);
            Input.touches = new Touch[0];
        }

        /// <summary>Answers the first dialogs, then walks into the bush once its hint shows.</summary>
        protected static void HideInTheBush()
        {
            Answer("Someone is coming!");
            Answer("He has not seen you.");
            Until(() => Shows(Hint + "Crouch to stay hidden in the bush"));
            Walk(GameObject.Find("TutorialObjects/BushMarker").transform.position, () => Talking);
        }

        protected static void KnifeTheFirstBot()
        {
            Answer("Now attack him with your knife!");
            Attack(() => Shows(Killed));
        }

        protected static void PickUpTheUzi()
        {
            Answer("He dropped his Uzi");
            var uzi = Player.Find("Uzi(Clone)").transform;
            var flying = Vector3.one * 1000f;
            // True once the uzi has not moved for a step, so it has landed. The far start value
            // makes the first check fail.
            Until(() => flying == (flying = uzi.position));
            Walk(uzi.position);
            Until(() => Shows(Dialog + "Message: A truck blocks the road."));
        }

        /// <summary>Shoots at the barrels with the look stick until they blow up the truck.</summary>
        protected static void ShootTheBarrels()
        {
            Answer("A truck blocks the road.");
            var truck = GameObject.Find("TutorialObjects/Truck");
            Face(GameObject.Find("TutorialObjects/Barrels").transform.position);
            // Pressing without a drag shoots without turning.
            Player.Touch(Look, Vector2.zero);
            Until(() => truck == null);
            Player.Lift(Look);
        }

        /// <summary>Walks up the road to the three bots, then turns to the nearest one and shoots it till all are dead.</summary>
        protected static void KillTheThreeBots()
        {
            Walk(new Vector3(-14f, 1f, -5f), () => Talking);
            Answer("Three enemies ahead!");
            // The knifed bot counts, so four kills means the three are dead as well.
            while (Game.LocalClient.kills < 4)
            {
                // Picked again after each kill, since the last target is dead.
                var bot = Game.AvatarManager.avatars.Where(a => !a.isLocalAvatar && a.Health > 0).OrderBy(a => (a.character.transform.position - Me.position).sqrMagnitude).First();
                Face(bot.character.transform.position);
                Attack(() => bot.Health <= 0);
            }
            // The tutorial takes the uzi back.
            Until(() => Game.AvatarManager.LocalAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) < 0);
        }

        /// <summary>Walks over the railway, once the train has gone, to the grenade room and its grenade.</summary>
        protected static void WalkToTheGrenadeRoom()
        {
            Until(() => GameObject.Find("TutorialObjects/RailwayGate1").GetComponent<Animator>().enabled);
            Walk(new Vector3(3f, 1f, 10f));
            Walk(GameObject.Find("TutorialGrenadeSpawnPoints/Point0").transform.position, () => Talking);
        }

        /// <summary>Throws grenades (a drag up on the slot sets how far; the next drags change it a little) at the
        /// room's bots until none is left.</summary>
        protected static void ThrowGrenades()
        {
            Answer("Enemies below! Throw the grenade at them.");
            // The bots must stand still for their average position to be where the grenade should
            // land.
            Until(() => BotsOnFoot.All(a => a.Velocity.magnitude < 0.1f));
            // Average position; bots at (0,0,0) and (4,0,0) give (2,0,0).
            var bots = BotsOnFoot.Aggregate(Vector3.zero, (sum, a) => sum + a.character.transform.position) / BotsOnFoot.Length;
            Face(bots);
            float distance = Vector3.Distance(bots, Me.position);
            for (int i = 0; !Shows("GameCanvas(Clone)/TutorialResultScreen(Clone)/Title"); i++)
            {
                Assert.True(i < 10, "the bots are still alive");
                // The first drag sets the range, so eight units give 400. After that the throws
                // alternate +60 and -60.
                Player.Touch(Grenade, new Vector2(0f, i == 0 ? distance * 50f : i % 2 == 1 ? 60f : -60f));
                EngineLoop.Step();
                Player.Lift(Grenade);
                // Gives the grenade time to fly and go off before the result screen is checked.
                EngineLoop.Run(1.5f);
            }
        }
    }
}
