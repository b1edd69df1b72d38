/*
 * Plays the tutorial from a first start. The first test checks that a fresh start opens the
 * tutorial scene with no sign-in window, and that a saved tutorial_state of 1 makes the next boot
 * go to the main menu. The second test plays every step through the helpers, checking kills,
 * items, the analytics events in order, the saved state and the way back to the menu.
 */
using System.Linq;
using Client.Game;
using Client.Game.Items;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class TutorialJobTests : TutorialTest
    {
        [Fact]
        public void FirstStartOpensTheTutorialAndASecondStartTheMenu()
        {
            Until(() => Shows(Dialog + "Message: Someone is coming! Stay down and watch."));
            See("[button] " + Dialog + "Button");
            Assert.Equal(Main.TutorialScene, SceneManager.GetActiveScene().name);
            // No guest sign-in button exists while the tutorial runs.
            Assert.Null(Player.Find(Guest));
            Assert.Equal(new[] { "TutorialStart" }, Events.Where(e => e.StartsWith("Tutorial")));

            // A later start, once the tutorial is won: its state is in the file.
            PlayerPrefs.SetInt("tutorial_state", 1);
            // Resetting the engine loop and booting again plays the part of a second start of the
            // program.
            EngineLoop.Reset();
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            Scenes.Boot();
            Until(() => Shows("[button] " + Guest));
            Assert.Equal(Main.MainMenuScene, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void EachStepAdvancesOnThePlayersActionAndVictoryShowsTheResultSavesTheStateAndLoadsTheMenu()
        {
            // The dialogs wait for their button; the bot comes meanwhile.
            Until(() => Shows(Dialog + "Message: Someone is coming!"));
            EngineLoop.Run(2f);
            See(Dialog + "Message: Someone is coming!");
            HideInTheBush();
            Assert.Contains("TutorialMovedToBush", Events);

            // The first avatar that is not the player's is the bot that comes while the dialogs
            // show.
            var bot = Game.AvatarManager.avatars.First(a => !a.isLocalAvatar);
            EngineLoop.Run(1f);
            // A second after the player hides in the bush, the bot is still unhurt.
            Assert.Equal(bot.MaxHealth, bot.Health);
            KnifeTheFirstBot();
            Assert.Equal(0, bot.Health);
            Assert.Equal(1, Game.LocalClient.kills);

            PickUpTheUzi();
            // PeekItem gives the item id held in the primary slot, which here should be the uzi's.
            Assert.Equal(Game.ItemManager.uziItemId, Game.AvatarManager.LocalAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon));

            ShootTheBarrels();
            Assert.False(Shows(Hint));
            Assert.Contains("TutorialWeaponPickup", Events);

            KillTheThreeBots();
            See(Killed);
            // The bots shot back: the tutorial's player is not hurt.
            Assert.Equal(Game.AvatarManager.LocalAvatar.MaxHealth, Game.AvatarManager.LocalAvatar.Health);
            Assert.Contains("TutorialKilledNextBots", Events);

            // The train has gone: the gates open; over the railway the bus runs and two bots drive off.
            WalkToTheGrenadeRoom();
            Assert.True(GameObject.Find("TutorialObjects/Bus").GetComponent<Animator>().enabled);
            Assert.Equal(2, Game.AvatarManager.avatars.Count(a => a.CurrentState == AvatarController.State.InVehicle));
            Assert.Contains("TutorialGrenadePickup", Events);

            ThrowGrenades();
            // No bot on foot is left alive; the two driving bots are not counted.
            Assert.Empty(BotsOnFoot);

            See("GameCanvas(Clone)/TutorialResultScreen(Clone)/Title: Winner!");
            See("GameCanvas(Clone)/TutorialResultScreen(Clone)/Message: Training complete");
            Assert.True(GameObject.Find("TutorialObjects/FinishHelicopter").activeSelf);
            Assert.Equal(new[] { "TutorialStart", "TutorialMovedToBush", "TutorialKilledFirstBot", "TutorialWeaponPickup", "TutorialKilledNextBots", "TutorialGrenadePickup", "TutorialFinish" },
                Events.Where(e => e.StartsWith("Tutorial")));
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            Assert.Equal(1, PlayerPrefs.GetInt("tutorial_state"));

            // A tap after the result has shown a while goes to the menu.
            EngineLoop.Run(2.1f);
            // A default Touch held for exactly one frame makes the tap.
            Input.touches = new[] { new Touch() };
            EngineLoop.Step();
            Input.touches = new Touch[0];
            Until(() => Shows("[button] " + Guest));
        }
    }
}
