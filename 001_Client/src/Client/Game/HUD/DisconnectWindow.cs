/*
 * Update shows the window while the multiplayer manager is busy, and keeps it hidden until a
 * manager is assigned. The exit button marks the manager disconnected, sends the exit analytics
 * and loads the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// Shown ("Window") while the match server does not answer; its "ExitButton" leaves the match.
    /// </summary>
    public class DisconnectWindow : MonoBehaviour
    {
        internal MultiplayerGameManager multiplayerGameManager;

        GameObject window;

        void Start()
        {
            window = transform.Find("Window").gameObject;
            transform.FindChildComponent<Button>("Window/ExitButton").onClick.AddListener(() =>
            {
                multiplayerGameManager.IsDisconnected = true;
                multiplayerGameManager.SendAnalyticsExitMatch();
                Main.LoadMainMenu();
            });
        }

        void Update()
        {
            window.SetActive(multiplayerGameManager != null && multiplayerGameManager.IsBusy);
        }
    }
}
