using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// The canvas's "StealthImage": shows how hidden in a bush the local avatar is.
    /// </summary>
    internal class StealthImage
    {
        private readonly HUDView hud;
        private readonly Image image;

        public StealthImage(HUDView hud)
        {
            this.hud = hud;
            image = hud.canvas.transform.FindChildComponent<Image>("StealthImage");
        }

        public void Update()
        {
            var avatar = hud.gameManager.AvatarManager.LocalAvatar;
            var progress = avatar == null ? 0f : avatar.StealthModeInvisibleProgress;
            image.enabled = progress > 0f;
            image.color = new Color(1f, 1f, 1f, progress);
        }
    }
}
