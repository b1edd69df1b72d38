using System.Reflection;
using Client.Game;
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
            Application.isEditor = true;
            SignIn();
            Key("B");
            Until(() => (game = (GameManager)typeof(Main).GetField("gameManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)) != null
                && game.LoadingSteps.Count == 0);
        }

        public override void Dispose()
        {
            Application.isEditor = false;
            base.Dispose();
        }

        internal AvatarController Avatar
        {
            get { return game.AvatarManager.LocalAvatar; }
        }
    }
}
