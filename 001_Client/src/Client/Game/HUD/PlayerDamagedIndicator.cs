/*
 * Flashes a red-tinted overlay when the local avatar loses health and fades it out over time. The
 * avatar overload compares health against the previous sample and adds alpha for each lost point.
 * The parameterless Update is the per-frame fade.
 */
using Client.UI;
using UnityEngine;

namespace Client.Game.HUD
{
    internal class PlayerDamagedIndicator
    {
        private readonly CanvasGroup effectCanvasGroup;
        /// <summary>
        /// Starting at 0 means the first sample only records health and never triggers a flash.
        /// </summary>
        private int lastHealthAmount = 0;

        public float maxAlpha = 0.35f;                          // maximum alpha of effect
        public float fadingSpeed = 1f;                          // fading speed
        public float alphaPointsPerHpOnHit = 0.125f;            // how many alpha points add when player is hitted for 1 HP

        public PlayerDamagedIndicator(HUDView hud)
        {
            CanvasGroup playerDamagedImgPrefab = Resources.Load<CanvasGroup>(ResourcesInfo.playerDamagedImgPrefabPath);
            effectCanvasGroup = Object.Instantiate(playerDamagedImgPrefab, hud.canvas.transform, false);
            effectCanvasGroup.name = playerDamagedImgPrefab.name;
        }

        public void Update(AvatarController localAvatar)
        {
            int health = localAvatar.Health;
            // Only drops in health add alpha; healing just updates the stored value. Example:
            // health goes from 100 to 96, so diff 4 × 0.125 = 0.5 is added, and the result is
            // capped at maxAlpha 0.35.
            if (lastHealthAmount > health)
            {
                int diff = (lastHealthAmount - localAvatar.Health);
                float alpha = (effectCanvasGroup.alpha + diff * alphaPointsPerHpOnHit);
                if (alpha > maxAlpha)
                {
                    alpha = maxAlpha;
                }

                effectCanvasGroup.alpha = alpha;
            }
            lastHealthAmount = health;
        }

        public void Update()
        {
            if (effectCanvasGroup.alpha > 0.0f)
            {
                // Fades linearly: at fadingSpeed 1, a full 0.35 flash disappears in about 0.35 s.
                effectCanvasGroup.alpha -= Time.deltaTime * fadingSpeed;
            }
        }
    }
}
