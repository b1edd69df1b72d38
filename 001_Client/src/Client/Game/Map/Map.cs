/*
 * Keeps the full map's player mark at the local avatar's place. The constructor builds the UI
 * under the HUD canvas and hides it. The Enabled property shows or hides it, and the close button
 * sets it to false. Update does nothing while the map is hidden or there is no local avatar.
 */
using Client.Game.HUD;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.Map
{
    /// <summary>
    /// The full map, opened from the minimap: the player's mark ("Map/Player") at its place; "CloseButton" closes it.
    /// </summary>
    internal class Map
    {
        /// <summary>
        /// Half a map unit per metre: an avatar 100 m east of the map origin puts the mark 50 units
        /// to the right.
        /// </summary>
        private const float pixelsPerMeter = 0.5f;

        private readonly HUDView hud;
        private readonly GameObject root;
        private readonly RectTransform playerImage;

        public Map(HUDView hud)
        {
            this.hud = hud;
            root = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Map"), hud.canvas.transform, false);
            playerImage = (RectTransform)root.transform.Find("Map/Player");
            root.transform.FindChildComponent<Button>("CloseButton").onClick.AddListener(() => Enabled = false);
            // The map starts hidden; the minimap's tap sets Enabled to true.
            root.SetActive(false);
        }

        public bool Enabled
        {
            get { return root.activeSelf; }
            set { root.SetActive(value); }
        }

        public void Update()
        {
            var avatar = hud.gameManager.AvatarManager.LocalAvatar;
            if (avatar == null || !Enabled)
                return;

            // Subtracting the map offset makes the position relative to the map origin; world z
            // becomes the image's y.
            var position = avatar.character.transform.position - hud.gameManager.MapOffset;
            playerImage.anchoredPosition = new Vector2(position.x, position.z) * pixelsPerMeter;
        }
    }
}
