using System.Reflection;
using Client.Game;
using Host;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The balance-test match as a player starts it from the menu (key B): Main builds the GameManager.
    /// </summary>
    public abstract class MatchTest : MenuTest
    {
        internal GameManager game;

        protected MatchTest()
        {
            // Set before the menu key is pressed and set back in Dispose, so only the match tests
            // run with the editor flag on.
            Application.isEditor = true;
            SignIn();
            Key("B");
            // Main keeps the GameManager in a private static field, so it is read by reflection.
            // Waiting for LoadingSteps to empty means the match is fully loaded, not just created.
            Until(() => (game = (GameManager)typeof(Main).GetField("gameManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)) != null
                && game.LoadingSteps.Count == 0);
        }

        public override void Dispose()
        {
            // Inputs are released so a held axis or key can't leak into the next test.
            Player.Axis("Horizontal", 0);
            Player.Axis("Vertical", 0);
            Player.Hold("F", false);
            Application.isEditor = false;
            base.Dispose();
        }

        internal AvatarController Avatar
        {
            get { return game.AvatarManager.LocalAvatar; }
        }

        /// <summary>The balance test's one bot.</summary>
        internal AvatarController Bot
        {
            get { return game.BotManager.bots[0].avatarController; }
        }

        protected void Land()
        {
            Until(() => Avatar.CurrentState == AvatarController.State.Foot && Avatar.character.transform.position.y < 1.1f);
        }

        /// <summary>Puts the bot at a distance straight ahead of the avatar (or behind, for a negative one).</summary>
        protected void BotAhead(float distance)
        {
            Bot.character.transform.position = Avatar.character.transform.position + Vector3.forward * distance;
        }

        /// <summary>Drops an item (as the game drops one) two steps ahead; the avatar walks onto it and waits there.</summary>
        internal void PickUp(int itemId)
        {
            // Taking the count before the drop makes the wait look for an increase, so it also
            // works when the avatar already holds that item.
            int count = Avatar.Inventory.TryGetValue(Client.MonoBehaviours.Settings.Instance.itemSettings.Items[itemId].baseItem, out var n) ? n : 0;
            game.RequestItemDrop(itemId, Avatar.character.transform.position + Avatar.character.transform.forward * 2);
            Player.Axis("Vertical", 1);
            EngineLoop.Run(0.4f);
            Player.Axis("Vertical", 0);
            // The pickup is done only when the loot target is cleared and the count has grown.
            Until(() => game.LootManager.PickupTarget == null && Avatar.Inventory.TryGetValue(Client.MonoBehaviours.Settings.Instance.itemSettings.Items[itemId].baseItem, out var m) && m > count);
            EngineLoop.Step();
        }
    }
}
