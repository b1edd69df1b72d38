/*
 * Keeps two pools of world-space objects created from prefabs on demand and used in list order.
 * Each Update fills one arc per noise and one mark per sound, then deactivates the rest. Pooled
 * objects are never destroyed.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// On the ground: around the local avatar an arc towards each noise heard (fading out after it ends), and a
    /// mark where each unseen enemy was heard (AudibilityManager's noises and sounds).
    /// </summary>
    internal class NoiseMarkerView
    {
        private readonly GameManager gameManager;
        private readonly List<Image> arcs = new List<Image>();
        private readonly List<Transform> marks = new List<Transform>();

        public NoiseMarkerView(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        public void Update()
        {
            var avatar = gameManager.AvatarManager.LocalAvatar;
            var audibility = gameManager.AudibilityManager;
            var shown = 0;
            if (avatar != null)
            {
                foreach (var noise in audibility.noises)
                {
                    var arc = Get(arcs, "Prefabs/NoiseMarker", shown++);
                    arc.transform.position = avatar.character.transform.position;
                    // Lies flat through the 90° x rotation, with yaw starting half the arc before
                    // noise.angle: angle 90 and arc 60 give yaw 60 and fillAmount 1/6.
                    arc.transform.rotation = Quaternion.Euler(90f, noise.angle - noise.arcLength / 2f, 0f);
                    arc.fillAmount = noise.arcLength / 360f;
                    // Negative while the noise lasts, so alpha stays 1; afterwards alpha drops
                    // linearly, to 0.5 one second after the end with a hide time of 2.
                    var fading = (Time.time - noise.endTime) / Settings.Instance.audibilitySettings.noiseMarkerHideTime;
                    arc.color = new Color(1f, 1f, 1f, 1f - Mathf.Clamp01(fading));
                }
            }

            Hide(arcs, shown);

            // Sound marks are shown even when there is no local avatar.
            shown = 0;
            foreach (var sound in audibility.sounds)
                Get(marks, "Prefabs/SoundMarker", shown++).position = sound.position;
            Hide(marks, shown);
        }

        private static T Get<T>(List<T> pool, string prefabPath, int index) where T : Component
        {
            // Instances are created with no parent.
            while (pool.Count <= index)
                pool.Add(Object.Instantiate(Resources.Load<T>(prefabPath)));
            pool[index].gameObject.SetActive(true);
            return pool[index];
        }

        private static void Hide<T>(List<T> pool, int shown) where T : Component
        {
            for (var i = shown; i < pool.Count; i++)
                pool[i].gameObject.SetActive(false);
        }
    }
}
