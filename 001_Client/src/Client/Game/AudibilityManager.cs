/*
 * Builds two kinds of hearing cues for the local avatar. AddNoise turns a noise event within its
 * type's range into a direction marker, stored as a compass angle and an arc width, and spawns a
 * pooled shock-wave effect at the source. Markers of the same category that overlap are merged, so
 * only the widest one is kept. Update, called each frame, expires old markers and adds position
 * sounds for other avatars that are hidden but audible or were seen within the last second, using
 * CanBePlaced to keep those sounds spaced apart.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    class AudibilityManager
    {
        /// <summary>
        /// The high nibble is a category that AddNoise uses to decide which markers may merge:
        /// Explosion and Shot share category 0, and Crouch and Run share category 1.
        /// </summary>
        internal enum NoiseType : byte
        {
            Explosion = 0x00,
            Shot = 0x01,
            Crouch = 0x10|0x02,
            Run = 0x10|0x03
        }

        /// <summary>
        /// Direction marker around the local avatar. angle is in degrees clockwise from world +Z
        /// within [0, 360), arcLength is the marker width in degrees, and Update keeps the marker
        /// for a further noiseMarkerHideTime after endTime.
        /// </summary>
        internal struct Noise
        {
            public NoiseType type;
            public float angle;
            public float arcLength;
            public float endTime;
        }

        /// <summary>
        /// Position marker for a hidden avatar; Update removes it as soon as Time.time passes
        /// endTime.
        /// </summary>
        internal struct Sound
        {
            public Vector3 position;
            public float endTime;
        }

        public readonly List<Noise> noises = new List<Noise>();
        public readonly List<Sound> sounds;
        readonly AvatarManager avatarManager;
        readonly GameObject shockWavePrefab;
        /// <summary>
        /// Pool of shock-wave instances; an inactive one is reused before a new one is
        /// instantiated.
        /// </summary>
        readonly List<GameObject> shockWaves = new List<GameObject>();

        internal AudibilityManager(AvatarManager avatarManager)
        {
            this.avatarManager = avatarManager;
            sounds = new List<Sound>();
            shockWavePrefab = Resources.Load<GameObject>("Prefabs/Effects/ShockWave");
        }

        internal void AddNoise(NoiseType noiseType, Vector3 position)
        {
            // Without a local avatar there is no listener, so the noise is dropped.
            var avatar = avatarManager.LocalAvatar;
            if (avatar == null)
                return;

            var distance = 0f;
            var shockWaveSize = 1f;

            // A type that is not listed leaves distance at 0, so the range check below drops it
            // unless the source sits exactly on the avatar.
            switch (noiseType)
            {
                case NoiseType.Explosion:
                    distance = Settings.Instance.audibilitySettings.explosionNoiseDistance;
                    shockWaveSize = Settings.Instance.audibilitySettings.explosionShockWaveSize; 
                    break;
                case NoiseType.Shot:
                    distance = Settings.Instance.audibilitySettings.shotNoiseDistance;
                    shockWaveSize = Settings.Instance.audibilitySettings.shotShockWaveSize;
                    break;
                case NoiseType.Crouch:
                    distance = Settings.Instance.audibilitySettings.crouchNoiseDistance;
                    shockWaveSize = Settings.Instance.audibilitySettings.crouchShockWaveSize;
                    break;
                case NoiseType.Run:
                    distance = Settings.Instance.audibilitySettings.runNoiseDistance;
                    shockWaveSize = Settings.Instance.audibilitySettings.runShockWaveSize;
                    break;
            }
            
            // Comparing squared lengths avoids a square root for noises that are out of range; the
            // root is taken only once the noise is kept.
            var sqrDistance = (avatar.character.transform.position - position).sqrMagnitude;
            if(sqrDistance > distance * distance)
                return;

            var noiseDirection = (position - avatar.character.transform.position);
            // Flattening to the ground plane makes the angle a pure heading. A source directly
            // above or on the avatar normalizes to a zero vector and gives angle 0.
            noiseDirection.y = 0f;
            noiseDirection.Normalize();
            
            // Atan2(x, z) measures from +Z toward +X: a source due east gives 90, and one due west
            // gives -90, which the wrap below turns into 270.
            var angle = Mathf.Atan2(noiseDirection.x, noiseDirection.z) * Mathf.Rad2Deg;
            if(angle < 0f)
                angle += 360f;
            
            var realDistance = Mathf.Sqrt(sqrDistance);
            var arcLength = GetArcLengthByNoiseDistance(realDistance, distance);
           
            var noiseCategory = (byte)noiseType >> 4;
            for(var i = 0; i < noises.Count; i++)
            {
                var noise = noises[i];
                if ((byte)noise.type >> 4 == noiseCategory)
                {
                    // Two arcs touch when the angular gap between their centres is no more than
                    // the sum of their half widths. Centres at 10 and 350 are 20 apart, and widths
                    // 30 and 20 give 20 - 15 - 10 = -5, so the two merge.
                    if (Mathf.Abs(Mathf.DeltaAngle(noise.angle, angle)) - arcLength / 2f - noise.arcLength / 2f <= 0f)
                    {
                        // If an existing marker in the same category is wider, it wins, and the
                        // new noise is discarded together with its shock wave.
                        if (noise.arcLength > arcLength)
                            return;
                        else
                        {
                            noise.endTime = 0; //Will be deleted instantly on update.
                            noises[i] = noise;
                        }
                    }
                }
            }
            
            noises.Add(new Noise { angle = angle, arcLength = arcLength, endTime = Time.time + Settings.Instance.audibilitySettings.noiseMarkerVisibleTime, type = noiseType});

            var shockWavePosition = position + new Vector3(0f, 0.15f, 0f); 
            CreateShockWave(shockWavePosition, shockWaveSize);
        }

        void CreateShockWave(Vector3 position, float size)
        {
            // The pool grows only when every pooled instance is still active.
            foreach (var shockWave in shockWaves)
            {
                if (!shockWave.activeSelf)
                {
                    shockWave.transform.position = position;
                    shockWave.transform.localScale = new Vector3(size, size, size);
                    shockWave.SetActive(true);
                    return;
                }
            }

            var newShockWave = Object.Instantiate(shockWavePrefab);
            newShockWave.transform.position = position;
            newShockWave.transform.localScale = new Vector3(size, size, size);
            newShockWave.SetActive(true);

            shockWaves.Add(newShockWave);
        }
        
        /// <summary>
        /// Nearer noises get wider arcs. At distance 0 the result is maxArcLength, at full range it
        /// is minArcLength, and halfway it is the average of the two; Mathf.Lerp clamps t to [0,
        /// 1].
        /// </summary>
        static float GetArcLengthByNoiseDistance(float noiseDistance, float maxDistance)
        {
            return Mathf.Lerp(Settings.Instance.audibilitySettings.minArcLength, 
                Settings.Instance.audibilitySettings.maxArcLength, 
                1f - noiseDistance / maxDistance);
        }

        internal void Update()
        {
            // A marker lingers for noiseMarkerHideTime after its endTime. One zeroed in AddNoise
            // goes once Time.time passes that hide time.
            noises.RemoveAll(s => s.endTime + Settings.Instance.audibilitySettings.noiseMarkerHideTime < Time.time);
            sounds.RemoveAll(s => s.endTime < Time.time);

            foreach (var playerController in avatarManager.avatars)
            {
                if (playerController.isLocalAvatar)
                    continue;
                if(playerController.CurrentState == AvatarController.State.Dead)
                    continue;
                if(playerController.Health <= 0)
                    continue;
                if (playerController.buffs[(int)AvatarController.BuffIndex.Invisibility].isActive)
                    continue;
                if(playerController.Visible)
                    continue;
                // An avatar passes this check if it is audible, or if it is silent but was seen
                // less than one second ago.
                if(!playerController.Audible && Time.time - playerController.LastVisibleTime >= 1f)
                    continue;
                if(playerController.VisibleOnMap)
                    continue;

                var soundPos = playerController.character.transform.position;
                var endTime = Time.time + Settings.Instance.audibilitySettings.soundTime;
                
                // A sound is taken at the avatar's current position every frame, so CanBePlaced is
                // what stops the list from gaining one sound per frame.
                if (!CanBePlaced(soundPos, endTime))
                    continue;
                
                sounds.Add(new Sound {position = soundPos, endTime = endTime});
            }
        }

        bool CanBePlaced(Vector3 position, float time)
        {
            foreach (var sound in sounds)
            {
                var diff = new Vector2(position.x - sound.position.x, position.z - sound.position.z);
                // A sound is rejected only when it is both near an existing one on the ground
                // plane and too soon after it. Every endTime is the placement time plus soundTime,
                // so time minus sound.endTime is the gap between placements: with one sound placed
                // at 5 and the next at 6, the gap is 1.
                if(Vector2.Dot(diff, diff) < Settings.Instance.audibilitySettings.minDistanceBetweenSounds *
                   Settings.Instance.audibilitySettings.minDistanceBetweenSounds &&
                   time - sound.endTime < Settings.Instance.audibilitySettings.minTimeBetweenSounds)
                    return false;
            }
            return true;
        }
    }
}
