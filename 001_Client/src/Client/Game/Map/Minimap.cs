/*
 * Moves the corner minimap so the local avatar stays under a fixed arrow, and turns the arrow with
 * the avatar's heading. Unlike the full map, it starts visible and is toggled through Enable and
 * Disable. A tap on it opens the full map through the HUD. Update skips work while it is hidden or
 * there is no local avatar.
 */
using Client.Game.HUD;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.Map
{
    /// <summary>
    /// The small map in the corner: the map ("Mask/Map") moves under the player's arrow ("Player"), which turns
    /// with the avatar; a tap opens the full map.
    /// </summary>
    internal class Minimap
    {
        /// <summary>
        /// One map unit per metre, twice the full map's scale.
        /// </summary>
        private const float pixelsPerMeter = 1f;

        private readonly HUDView hud;
        private readonly GameObject root;
        private readonly RectTransform mapImage;
        private readonly RectTransform playerImage;

        public Minimap(HUDView hud)
        {
            this.hud = hud;
            root = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Minimap"), hud.canvas.transform, false);
            mapImage = (RectTransform)root.transform.Find("Mask/Map");
            playerImage = (RectTransform)root.transform.Find("Player");
            // hud.map is read when the tap happens, so the full map only has to exist by the first
            // tap.
            root.GetComponent<Button>().onClick.AddListener(() => hud.map.Enabled = true);
        }

        public void Update()
        {
            var avatar = hud.gameManager.AvatarManager.LocalAvatar;
            if (avatar == null || !root.activeSelf)
                return;

            var position = avatar.character.transform.position - hud.gameManager.MapOffset;
            // The map moves opposite to the player: at 30 m east of the origin it shifts 30 units
            // left, keeping the player's spot under the arrow.
            mapImage.anchoredPosition = new Vector2(position.x, position.z) * -pixelsPerMeter;
            // The yaw is negated because a positive UI z rotation turns counterclockwise, while a
            // positive Unity yaw turns clockwise seen from above.
            playerImage.localRotation = Quaternion.Euler(0f, 0f, -avatar.character.transform.eulerAngles.y);
        }

        public void Enable()
        {
            root.SetActive(true);
        }

        public void Disable()
        {
            root.SetActive(false);
        }
    }
}
