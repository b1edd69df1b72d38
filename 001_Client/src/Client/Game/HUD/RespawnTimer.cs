/*
 * Shows why the local player died and counts down to respawn. ShowKilledByPlayer and
 * ShowKilledByForce set the cause text and start the countdown through ShowMessage. Update, called
 * each frame, lowers the time, rewrites the label only when the whole-second value changes, and
 * hides the panel once the time passes zero.
 */
using Client.Network.Game;
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    internal class RespawnTimer
    {
        private Text youKilledByLabel;
        private Text timeLeftLabel;

        private float timeLeft;
        private int lastTimeLeft;

        private readonly IObjectConcealer concealer;

        public RespawnTimer(HUDView hud)
        {
            Transform prefab = Resources.Load<Transform>(ResourcesInfo.respawnTimerPrefabPath);
            Transform node = Object.Instantiate(prefab, hud.canvas.transform, false);

            youKilledByLabel = node.FindChildComponent<Text>("KilledBy");
            timeLeftLabel = node.FindChildComponent<Text>("RespawnTimer");

            concealer = new AlphaScaleConcealer(node.gameObject, false);
            concealer.SetUpdater(hud);
        }

        public void ShowKilledByPlayer(string killerName, float timeout)
        {
            // The killer's name is wrapped in a rich-text colour tag, so the label must allow rich
            // text.
            youKilledByLabel.text = $"ВАС УБИЛ ИГРОК\n<color=red>{killerName}</color>";

            ShowMessage(timeout);
        }

        public void ShowKilledByForce(DamageSource damageSource, float timeout)
        {
            // Only the height, vehicle, vehicle-explosion and zone sources have text; any other
            // DamageSource throws.
            switch (damageSource)
            {
                case DamageSource.Height:
                    youKilledByLabel.text = $"Вы упали и разбились";
                    break;
                case DamageSource.Vehicle:
                    youKilledByLabel.text = $"Вы попали под машину и погибли!";
                    break;
                case DamageSource.VehicleExplosion:
                    youKilledByLabel.text = $"Вас убило взрывной волной!";
                    break;
                case DamageSource.Zone:
                    youKilledByLabel.text = $"Вы погибли под воздействием зоны";
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(damageSource));
            }

            ShowMessage(timeout);
        }

        public void Update()
        {
            // With no countdown running, nothing is updated, so the panel stays as it is until the
            // next Show or Hide.
            if (timeLeft <= 0f) return;

            timeLeft -= Time.deltaTime;

            // Going below zero clamps the time to 0 and hides the panel; later calls then return
            // at the top.
            if (timeLeft < 0f)
            {
                timeLeft = 0f;
                concealer.Hide();
            }

            // Fractions are truncated, so 4.98 s shows 4. The label is rewritten only when this
            // number changes.
            int timeLeftSec = (int)timeLeft % 60;
            if (timeLeftSec != lastTimeLeft)
            {
                lastTimeLeft = timeLeftSec;

                timeLeftLabel.text = $"Возрождение через: {timeLeftSec}";
            }
        }

        public void Hide()
        {
            concealer.Hide();
        }

        private void ShowMessage(float timeout)
        {
            timeLeft = timeout;
            concealer.Show();
        }
    }
}
