/*
 * Works out the safe zone from the game time since SetupZone and pushes it to the HUD on each
 * Update. Time runs in 120 s stages. In stage i, the zone around centre i waits 60 s, then shrinks
 * over 60 s toward centre i+1 at half the radius. From the last centre's stage on, the zone stays
 * fixed as ZoneLimited. Nothing happens until SetupZone gives at least one centre. GetZoneInfo
 * returns the result of the latest Update.
 */
using System.Collections.Generic;
using Client.Game.Zone;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The shrinking safe zone: around each centre the server gave in turn, half as wide as the one before; each
    /// waits, then shrinks to the next. Shows it on the HUD.
    /// </summary>
    internal class ZoneInfoProcessor
    {
        /// <summary>
        /// Radius of centre 0; centre k gets 400 / 2^k, so 400, 200, 100.
        /// </summary>
        const float FirstRadius = 400f;
        const float StaticTime = 60f;
        const float ShrinkTime = 60f;

        readonly GameManager gameManager;
        readonly List<Vector2> centers = new List<Vector2>();
        float startTime;
        ZoneInfo info;

        internal ZoneInfoProcessor(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal void SetupZone(List<Vector2> zoneCenters)
        {
            centers.Clear();
            centers.AddRange(zoneCenters);
            // The zone clock restarts at the game time of the setup call.
            startTime = gameManager.GameTime;
        }

        internal ZoneInfo GetZoneInfo()
        {
            return info;
        }

        internal void Update()
        {
            if (centers.Count == 0)
                return;
            float time = gameManager.GameTime - startTime;
            // Example: 250 s after setup gives stage 2 and a stageTime of 10 s.
            int stage = (int)(time / (StaticTime + ShrinkTime));
            float stageTime = time - stage * (StaticTime + ShrinkTime);
            float timeLeft = 0f;
            // With 3 centres, stage 2 onward keeps the last zone; with one centre, the zone is
            // fixed from the start.
            if (stage >= centers.Count - 1)
            {
                info.prevZone = info.curZone = info.nextZone = GetZone(centers.Count - 1);
                info.state = ZoneState.ZoneLimited;
            }
            else
            {
                info.prevZone = GetZone(stage);
                info.nextZone = GetZone(stage + 1);
                // Stays 0 during the wait, then rises linearly; 90 s into a stage gives 0.5,
                // halfway between the two zones.
                float shrink = Mathf.Clamp01((stageTime - StaticTime) / ShrinkTime);
                info.curZone.center = info.prevZone.center + (info.nextZone.center - info.prevZone.center) * shrink;
                info.curZone.radius = Mathf.Lerp(info.prevZone.radius, info.nextZone.radius, shrink);
                info.state = stageTime < StaticTime ? ZoneState.BlueRedStatic : ZoneState.BlueRedDynamic;
                // Seconds until the next phase change. At 10 s in, 50 s of waiting remain; at 90 s
                // in, 30 s of shrinking remain. The value stays 0 once the zone is limited.
                timeLeft = stageTime < StaticTime ? StaticTime - stageTime : StaticTime + ShrinkTime - stageTime;
            }

            var hud = gameManager.HUD;
            hud.SetSafeZoneInfo(info);
            hud.zoneSchemeView.SetStateInfo(info);
            hud.zoneSchemeView.UpdatePlayerImage();
            hud.zoneSchemeView.UpdateRedZoneProgress();
            // Minutes and whole seconds of timeLeft: 75.8 s shows as 1 and 15.
            hud.zoneSchemeView.UpdateStateTime(info.state, (int)timeLeft / 60, (int)timeLeft % 60);
        }

        Zone.Zone GetZone(int index)
        {
            return new Zone.Zone { center = centers[index], radius = FirstRadius / (1 << index) };
        }
    }
}
