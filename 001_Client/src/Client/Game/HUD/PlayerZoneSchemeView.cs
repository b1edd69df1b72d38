/*
 * Drives the zone HUD widget and the global shader inputs for the zone vignette. Positions are
 * taken on the world's x/z plane relative to its left-bottom corner. UpdatePlayerImage places the
 * player marker along a 0..1 strip that measures progress from the previous zone border to the
 * next zone. It also feeds the shaders the distance to the next zone, the direction rotated by
 * camera yaw, a pulse value and a colour that drifts toward red outside the current zone.
 * SetStateInfo must supply ZoneInfo before any update method reads it.
 */
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using Client.Game.Zone;
using UnityEngine;
using UnityEngine.UI;
using Client;

namespace Client.Game.HUD
{
    internal class PlayerZoneSchemeView
    {
        private Scrollbar redZoneScrollbar;
        private RectTransform playerRectTransform;

        private ZoneInfo zoneInfo;
        private Vector3 leftBottomCorner;
        private readonly IObjectConcealer concealer;
        private AvatarManager avatarManager;

        private ITextMeshProUGUIAdapter timeLabel;

        private Vector2 directionToCurrentZone;

        private Color zoneVignetteColor = new Color32(0, 213, 255, 255);

        public PlayerZoneSchemeView(AvatarManager avatarManager, Transform canvasTransform, ConcealerBuilder concealerBuilder)
        {
            Transform prefab = Resources.Load<Transform>(ResourcesInfo.playerZoneSchemePrefabPath);
            Transform node = Object.Instantiate(prefab);
            node.transform.SetParent(canvasTransform, false);

            redZoneScrollbar = node.FindChildComponent<Scrollbar>("Scrollbar");
            timeLabel = node.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Time");
            playerRectTransform = (RectTransform)node.Find("PlayerImg");
            this.avatarManager = avatarManager;

            // The builder is changed in place before building, so this widget starts hidden;
            // Enabled shows or hides it later.
            concealerBuilder.IsVisibleAtStart = false;
            concealerBuilder.TargetObject = node.gameObject;
            concealer = concealerBuilder.BuildConcealer();

            leftBottomCorner = new Vector3(avatarManager.gameManager.World.left, 0f, avatarManager.gameManager.World.bottom);
        }

        public bool Enabled
        {
            get => concealer.IsVisible;

            set
            {
                if (value) concealer.Show();
                else concealer.Hide();
            }
        }

        public void SetStateInfo(ZoneInfo zoneInfo)
        {
            this.zoneInfo = zoneInfo;
        }

        public void UpdatePlayerImage()
        {
            if (avatarManager.LocalAvatar == null)
            {
                return;
            }

            // This call uses the previous zone as the start circle and sets the marker's
            // horizontal anchor; 0 is the left edge and 1 is inside the next zone.
            float progress = GetPlayerProgress(false);

            playerRectTransform.anchorMax = playerRectTransform.anchorMin = new Vector2(progress, 0.5f);
            playerRectTransform.anchoredPosition = Vector2.zero;


            // This call uses the current zone instead, so the shader distance tracks the shrinking
            // border. Both calls also refresh directionToCurrentZone.
            float progressNextZone = GetPlayerProgress(true);


            // Rotating by the negative camera yaw turns the world direction from the zone centre
            // to the player into screen-relative terms for the shader.
            var rotation = Quaternion.Euler(0f, -avatarManager.gameManager.CameraController.CameraRotationDeg, 0);

            var direction = new Vector3(directionToCurrentZone.x, 0f, directionToCurrentZone.y);
            direction = rotation * direction;

            Shader.SetGlobalFloat("_ZoneDistance", 1f - progressNextZone);
            Shader.SetGlobalVector("_ZoneVector", new Vector2(direction.x, direction.z));
            // A pulse oscillating between 0.62 and 1.38.
            Shader.SetGlobalFloat("_AnimationTime", Mathf.Sin(Time.time * 4.5f) * 0.38f + 1f);


            // A progress above 0 means the player is inside the current zone, so the colour eases
            // back to cyan. Outside it, the colour moves toward red at double the rate.
            if (progressNextZone > 0f)
            {
                zoneVignetteColor = Color.Lerp(zoneVignetteColor, new Color32(0, 213, 255, 255), Time.deltaTime * 5f);
            }
            else
            {
                zoneVignetteColor = Color.Lerp(zoneVignetteColor, Color.red, Time.deltaTime * 10f);
            }

            Shader.SetGlobalColor("_ZoneVignetteColor", zoneVignetteColor);
        }

        public void UpdateRedZoneProgress()
        {
            // The red bar only has a size during the BlueRedDynamic state; in every other state it
            // is emptied.
            if (zoneInfo.state != ZoneState.BlueRedDynamic)
            {
                redZoneScrollbar.size = 0;
                return;
            }

            float zoneSizeBetween = zoneInfo.prevZone.radius - zoneInfo.nextZone.radius;
            if (zoneSizeBetween != 0)
            {
                float zoneSizeFull = zoneInfo.curZone.radius - zoneInfo.nextZone.radius;
                // Fraction of the shrink already done. Example: prev 100, next 40, cur 70 gives 1
                // - 30/60 = 0.5. When prev equals next, the bar keeps its last size.
                redZoneScrollbar.size = 1f - zoneSizeFull / zoneSizeBetween;
            }
        }

        public void UpdateStateTime(ZoneState state, int minutesLeft, int secondsLeft)
        {
            if (state.Equals(ZoneState.ZoneLimited))
            {
                return;
            }

            // Zero-padded, so 3 minutes 7 seconds shows "03:07". The ZoneLimited state leaves the
            // label unchanged.
            timeLabel.Text = string.Format("{0:00}:{1:00}", minutesLeft, secondsLeft);
        }

        private float GetDistanceBetweenZonesBorders()
        {
            if (avatarManager.LocalAvatar == null)
            {
                return 0f;
            }

            var playerPos = new Vector2(avatarManager.LocalAvatar.character.transform.position.x - leftBottomCorner.x, avatarManager.LocalAvatar.character.transform.position.z - leftBottomCorner.z);
            Vector2 dirBetweenZones = zoneInfo.nextZone.center - zoneInfo.prevZone.center;
            Vector2 dirBetweenPlayerAndNextZone = (zoneInfo.prevZone.center - playerPos).normalized * (zoneInfo.prevZone.radius - zoneInfo.nextZone.radius);

            Vector2 intersectionToNextZone = dirBetweenPlayerAndNextZone + dirBetweenZones;

            return intersectionToNextZone.magnitude;
        }

        private float GetPlayerProgress(bool isCurrent)
        {
            if (avatarManager.LocalAvatar == null)
            {
                return 0f;
            }

            var playerPos = new Vector2(avatarManager.LocalAvatar.character.transform.position.x - leftBottomCorner.x, avatarManager.LocalAvatar.character.transform.position.z - leftBottomCorner.z);

            Vector2 targetCenter = isCurrent ? zoneInfo.curZone.center : zoneInfo.prevZone.center;
            float targetRadius = isCurrent ? zoneInfo.curZone.radius : zoneInfo.prevZone.radius;

            directionToCurrentZone = (playerPos - zoneInfo.curZone.center).normalized;
            float distanceToNextZoneCenter = (playerPos - zoneInfo.nextZone.center).magnitude;

            // Outside or on the start circle, progress is 0; inside the next zone it is 1.
            if ((playerPos - targetCenter).magnitude >= targetRadius)
            {
                return 0f;
            }

            if (distanceToNextZoneCenter <= zoneInfo.nextZone.radius)
            {
                return 1f;
            }
            else
            {
                Vector2 dirBetweenZones = zoneInfo.nextZone.center - targetCenter;
                Vector2 dirBetweenPlayerAndCurrentZone = playerPos - targetCenter;

                // quadratic equation
                float a = dirBetweenZones.x;
                float b = dirBetweenZones.y;
                float k = dirBetweenPlayerAndCurrentZone.x;
                float o = dirBetweenPlayerAndCurrentZone.y;
                float r = targetRadius;
                float rr = zoneInfo.nextZone.radius - targetRadius;

                // Solves for t where the player lies on a circle moved from the start circle (t=0)
                // to the next zone (t=1): centre start + t·d and radius r + t·rr. Squaring gives A
                // t² + B t + C = 0. Example: both centres at origin, r=10, next radius 4, player
                // at (7,0): A=-36, B=120, C=-51, root 0.5, which is a radius of 7.
                float A = a * a + b * b - rr * rr;
                float B = -2f * (a * k + b * o + r * rr);
                float C = k * k + o * o - r * r;

                float result = ((-B + Mathf.Sqrt(B * B - 4f * A * C)) / (2f * A));
                return Mathf.Clamp01(result);
            }
        }
    }
}
