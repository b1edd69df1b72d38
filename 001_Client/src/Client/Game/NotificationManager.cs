using Client.Game.HUD;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// One-time hints shown on the HUD (each once per device).
    /// </summary>
    internal class NotificationManager
    {
        const string FirstChestKey = "first_chest_message";
        const float ShowTime = 5f;

        readonly GameManager gameManager;

        internal NotificationManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// Tells about the chests that dead players leave.
        /// </summary>
        internal void ShowFirstChestMessage()
        {
            if (PlayerPrefs.GetInt(FirstChestKey, 0) != 0)
                return;
            PlayerPrefs.SetInt(FirstChestKey, 1);
            gameManager.HUD.ShowNotification(HUDView.NotificationType.Default, LocalizationManager.GetLocalizedValue("firstChestMessage"), ShowTime);
        }
    }
}
