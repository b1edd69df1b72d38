using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// What the local avatar can see: others out of its sight hide after their delay; mines in sight are marked.
    /// </summary>
    internal class FogOfWarManager
    {
        readonly GameManager gameManager;

        internal FogOfWarManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// Nothing stands between the local avatar's eyes and the point (all is seen without a local avatar).
        /// </summary>
        internal bool PointIsVisible(Vector3 point)
        {
            var avatar = gameManager.AvatarManager.LocalAvatar;
            if (avatar == null)
                return true;
            return InSight(avatar.character.transform.position + Vector3.up * avatar.EyeHeight, point);
        }

        /// <summary>
        /// Nothing but avatars stands between the two points.
        /// </summary>
        internal static bool InSight(Vector3 from, Vector3 to)
        {
            int mask = LayerMask.GetMask("Default");
            for (int i = 0; i < 4 && Physics.Linecast(from, to, out var hit, mask); i++)
            {
                if (hit.collider.GetComponentInParent<Character>() == null)
                    return false;
                from = hit.point + (to - from).normalized * 0.6f;
            }
            return true;
        }

        internal void Update()
        {
            foreach (var avatar in gameManager.AvatarManager.avatars)
            {
                if (avatar.isLocalAvatar || avatar.CurrentState == AvatarController.State.Dead)
                    continue;
                // In sight, the avatar is on the local player's map.
                if (PointIsVisible(avatar.character.center.position))
                    avatar.LastVisibleTime = Time.time;
                avatar.SetInvisibleFlag(AvatarController.InvisibleFlags.FogOfWar, Time.time - avatar.LastVisibleTime > avatar.calculatedInvisibleDelayTime);
                avatar.VisibleOnMap = avatar.Visible;
            }
            foreach (var mine in gameManager.mineManager.mines)
                mine.visibleInFog = PointIsVisible(mine.transform.position + Vector3.up * 0.5f);
        }
    }
}
