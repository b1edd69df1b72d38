/*
 * The constructor instantiates the gear button and the window on the canvas, with the window
 * hidden. The button opens the window, Continue closes it, and Leave sends the exit analytics and
 * loads the main menu. Update toggles the window on Escape.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// The match's settings window: the gear button (or the back key) opens it; it goes back to the match or leaves it.
    /// </summary>
    internal class SettingsWindow
    {
        internal readonly GameObject settingsButtonObject;
        private readonly GameObject window;

        internal bool IsActive => window.activeSelf;

        public SettingsWindow(HUDView hud)
        {
            settingsButtonObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/SettingsButton"), hud.canvas.transform, false);
            // The lambda reads window when clicked, after the constructor has assigned it.
            settingsButtonObject.GetComponent<Button>().onClick.AddListener(() => window.SetActive(true));

            window = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/SettingsWindow"), hud.canvas.transform, false);
            window.transform.FindChildComponent<Button>("ContinueButton").onClick.AddListener(() => window.SetActive(false));
            window.transform.FindChildComponent<Button>("LeaveButton").onClick.AddListener(() =>
            {
                hud.gameManager.SendAnalyticsExitMatch();
                Main.LoadMainMenu();
            });
            window.SetActive(false);
        }

        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                window.SetActive(!window.activeSelf);
                // Only the key toggle moves the window above the canvas's other children.
                window.transform.SetAsLastSibling();
            }
        }
    }
}
