/*
 * Builds and drives the end-of-match result panel: the constructor loads the prefab under the HUD
 * canvas and caches its labels. Each public Show… method fills the shared stats through
 * SetDefaultInfo, writes its own two message lines, then calls Show. Show fades out the HUD
 * canvas's CanvasGroup and plays the reveal animation. A single button first skips that animation
 * and, once it has finished, leaves for the main menu.
 */
using Client.MonoBehaviours;
using Client.Network.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    internal class MatchFinishedScreen
    {
        /// <summary>
        /// Name of the clip inside the prefab's Animation component, used both to play the reveal
        /// and to jump it to its end.
        /// </summary>
        private const string showAnimName = "MatchResultShow";

        private HUDView hud;

        internal readonly GameObject gameObject;
        internal readonly Animation anim;

        private ITextMeshProUGUIAdapter placeLabel;
        private ITextMeshProUGUIAdapter label1;
        private ITextMeshProUGUIAdapter label2;

        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter killsLabel;
        private ITextMeshProUGUIAdapter timeLabel;

        public MatchFinishedScreen(HUDView hud)
        {
            this.hud = hud;
            var transform = Object.Instantiate(Resources.Load<Transform>(ResourcesInfo.matchFinishedScreenPrefab), hud.canvas.transform, false);
            transform.name = "MatchFinishedScreen";
            gameObject = transform.gameObject;

            var button = transform.FindChildComponent<Button>("Button");
            // The lambda reads anim, which is assigned a few lines below; that is fine because the
            // field is set before any click can run the handler.
            button.onClick.AddListener(() =>
            {
                if (anim.isPlaying)
                {
                    // While the reveal is playing, a click only jumps the clip to its last frame,
                    // so the first click skips the animation rather than leaving the screen.
                    anim[showAnimName].normalizedTime = 1f;
                }
                else
                {
                    // Disabling the button before loading means further clicks during the load
                    // cannot start LoadMainMenu a second time.
                    button.interactable = false;
                    Main.LoadMainMenu();
                }
            });

            anim = transform.GetComponent<Animation>();
            placeLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Place");
            label1 = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Label1");
            label2 = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Label2");
            nameLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Name");
            killsLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Kills");
            timeLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Time");
        }

        public void ShowLoseMessage(string killer, int pos)
        {
            SetDefaultInfo(pos);

            label1.Text = LocalizationManager.GetFormat("deathTypePlayer", killer);
            label2.Text = LocalizationManager.GetLocalizedValue("deathMessage");
            Show();
        }

        /// <summary>
        /// Unlike the killer-name overload, this one also switches the camera into death-cam mode.
        /// </summary>
        public void ShowLoseMessage(DamageSource damageSource, int pos)
        {
            hud.gameManager.CameraController.DeathCamMode = true;

            SetDefaultInfo(pos);

            // The localization key is built from the enum name, so DamageSource.Height looks up
            // "deathTypeHeight"; each source needs a matching key.
            label1.Text = LocalizationManager.GetLocalizedValue("deathType" + damageSource);
            label2.Text = LocalizationManager.GetLocalizedValue("deathMessage");
            Show();
        }

        public void ShowSuicideMessage(int pos)
        {
            SetDefaultInfo(pos);

            label1.Text = LocalizationManager.GetLocalizedValue("deathTypeSuicide");
            label2.Text = LocalizationManager.GetLocalizedValue("deathMessage");
            Show();
        }

        public void ShowWinMessage()
        {
            // A win always reports first place.
            SetDefaultInfo(1);

            label1.Text = LocalizationManager.GetLocalizedValue("victoryMessage1");
            label2.Text = LocalizationManager.GetLocalizedValue("victoryMessage2");
            Show();
        }

        private void SetDefaultInfo(int place)
        {
            nameLabel.Text = hud.gameManager.LocalClient.name;
            killsLabel.Text = LocalizationManager.GetFormat("matchStatsKills", hud.gameManager.LocalClient.kills);
            float time = hud.gameManager.TimeSinceLocalAvatarSpawn;
            // The float is cast to int before dividing, so 125.7 s gives 125 / 60 = 2 minutes and
            // 125 % 60 = 5 seconds.
            timeLabel.Text = LocalizationManager.GetFormat("matchStatsTime", (int)time / 60, (int)time % 60);

            // First place is centered and every other place is left-aligned.
            placeLabel.Alignment = place == 1 ? TextAlignment.Center : TextAlignment.Left;
            placeLabel.Text = place.ToString();
        }

        private void Show()
        {
            // Sets alpha and raycast blocking on the CanvasGroup of the whole HUD canvas that this
            // screen was instantiated under, not on the screen itself.
            var canvasGroup = hud.canvas.gameObject.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = false;

            anim.Play(showAnimName);
        }
    }
}
