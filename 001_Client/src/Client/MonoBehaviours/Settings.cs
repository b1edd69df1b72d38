/*
 * Game tuning values live in one ScriptableObject asset named Settings, loaded from a Resources
 * folder on first use of Instance and then cached in a static field. Nested serializable classes
 * group the values by system, and each group is a field of the asset. A few helpers turn ids or
 * enum values into entries: GetItem by item index, GetCharacterSettings by CharacterType, and
 * FinishingAnimSettings.GetParams by character type and weapon. FinishingAnimParams also works out
 * where a finishing killer stands and which way it faces, relative to the victim.
 */
using System;
using Client.Game;
using Client.Game.Items;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Настройки игры, из данных игры (Resources/Settings).
    /// </summary>
    public class Settings : ScriptableObject
    {
        /// <summary>
        /// [Serializable] lets Unity store these nested classes inside the asset and show them in
        /// the inspector; without it, the fields that hold them would not be saved.
        /// </summary>
        [Serializable]
        public class SpawnChanceSettings
        {
            public ItemData data;
            /// <summary>
            /// The item this one is a variant of (a weapon's lowest rarity, a skill's first level); its own index if none.
            /// </summary>
            public int baseItem;
            /// <summary>
            /// Weight of the item on a loot point.
            /// </summary>
            public float chance;
        }

        [Serializable]
        public class ItemSettings
        {
            /// <summary>
            /// Every item; an item's id is its index.
            /// </summary>
            public SpawnChanceSettings[] Items;
            /// <summary>
            /// Share of the loot points that get an item.
            /// </summary>
            public float pointsAmount;

            /// <summary>
            /// Out-of-range ids return null instead of throwing, so callers must check the result:
            /// with 10 items, ids 0 to 9 return data, while -1 or 10 return null.
            /// </summary>
            public ItemData GetItem(int id)
            {
                return id >= 0 && id < Items.Length ? Items[id].data : null;
            }
        }

        [Serializable]
        public class CharacterSettings
        {
            public bool comingSoon;
            public ItemData passiveAbilities;
        }

        [Serializable]
        public class PlayerSettings
        {
            public float turnSpeed;
            public float autoAimSpeed;
            public float maxAimAngle;
            public float maxKnifeDistance;
            public float maxKnifeAngle;
            public float timeForItemPickUp;
            /// <summary>
            /// How fast crouching and hiding in a stealth zone take effect (1/s).
            /// </summary>
            public float stealthZoneVelocityApplySpeed;
            public float stealMovementSpeedAdd;
            public float transparencyInStealthZone;
        }

        [Serializable]
        public class KneeStateSettings
        {
            /// <summary>
            /// Negative: the health below 0 at which a kneeling avatar dies.
            /// </summary>
            public int deathHealth;
            public int kneeStateMaxHealth;
            public float setKneeStateTime;
            public float riseFromKneeTime;
            public float kneeStateMovementSpeed;
            public float dangerCheckRadius;
            public float finishingSpeedOnDanger;
            public float adrenalineBuffTime;
            public float adrenalineBuffAmount;
        }

        [Serializable]
        public class MineSettings
        {
            public float warningRange;
            public float detonationRange;
        }

        [Serializable]
        public class AudibilitySettings
        {
            public float explosionNoiseDistance;
            public float explosionShockWaveSize;
            public float shotNoiseDistance;
            public float shotShockWaveSize;
            public float crouchNoiseDistance;
            public float crouchShockWaveSize;
            public float runNoiseDistance;
            public float runShockWaveSize;
            public float noiseMarkerVisibleTime;
            public float noiseMarkerHideTime;
            public float minArcLength;
            public float maxArcLength;
            public float soundTime;
            public float minDistanceBetweenSounds;
            public float minTimeBetweenSounds;
            public float runNoiseRecheckTime;
            public float crouchNoiseRecheckTime;
            /// <summary>
            /// In percent.
            /// </summary>
            public float runNoiseChance;
            public float crouchNoiseChance;
        }

        [Serializable]
        public class VehicleSettings
        {
            public int maxHealth;
        }

        [Serializable]
        public class GrenadeSettings
        {
            public float maxHeight;
        }

        [Serializable]
        public class FogOfWarSettings
        {
            public float minInvisibleDelayTime;
            public float maxInvisibleDelayTime;
        }

        [Serializable]
        public class FinishingAnimParams
        {
            public float cameraAngle;
            public float animLength;
            public bool collisionEnabled;
            /// <summary>
            /// How far in front of the victim the killer starts.
            /// </summary>
            public float distance;

            /// <summary>
            /// Places the killer distance units along the victim's forward direction and turns it
            /// to face the victim: a victim at the origin facing +z with distance 1.5 gives
            /// position (0, 0, 1.5) and a rotation facing -z.
            /// </summary>
            public void GetStartPosition(Transform killer, Transform victim, out Vector3 position, out Quaternion rotation)
            {
                position = victim.position + victim.forward * distance;
                rotation = Quaternion.LookRotation(victim.position - position);
            }
        }

        [Serializable]
        public class FinishingAnimSettings
        {
            /// <summary>
            /// Indexed by CharacterType * 2 + FinishingAnimWeapon.
            /// </summary>
            public FinishingAnimParams[] animParams;
            public FinishingAnimParams universalAnimParams;

            /// <summary>
            /// Two slots per character type: character type value 1 with weapon value 1 reads
            /// animParams[3]. There is no range check, so a pair past the array's end throws
            /// IndexOutOfRangeException.
            /// </summary>
            public FinishingAnimParams GetParams(CharacterType type, FinishingAnimWeapon weapon)
            {
                return animParams[(int)type * 2 + (int)weapon];
            }

            public FinishingAnimParams GetUniversalAnimParams()
            {
                return universalAnimParams;
            }
        }

        /// <summary>
        /// Cache for Instance; it stays empty until the first access.
        /// </summary>
        static Settings instance;

        public static Settings Instance
        {
            // Unity's bool conversion treats a destroyed or never-loaded asset as false, so the
            // asset is loaded again in that case; if Resources holds no asset named Settings, Load
            // returns null and every access retries and yields null.
            get { return instance ? instance : instance = Resources.Load<Settings>("Settings"); }
        }

        /// <summary>
        /// Unity binds each serialized field to the asset's data by its name, so renaming this or
        /// any other field here loses the stored values unless FormerlySerializedAs keeps the old
        /// name.
        /// </summary>
        public ItemSettings itemSettings;
        /// <summary>
        /// Indexed by CharacterType.
        /// </summary>
        public CharacterSettings[] characterSettings;
        public PlayerSettings playerSettings;
        public KneeStateSettings kneeStateSettings;
        public MineSettings mineSettings;
        public AudibilitySettings audibilitySettings;
        public VehicleSettings vehicleSettings;
        public GrenadeSettings grenadeSettings;
        public FogOfWarSettings fagOfWarSettings;
        public FinishingAnimSettings finishingAnimParams;
        public float matchMakingTime;
        public int totalPlayerCount;
        public Vector2 playerHpProgressbarOffset;
        public Vector2 deathMarkerOffset;

        /// <summary>
        /// Indexes characterSettings directly by the enum's integer value, with no range check; a
        /// type beyond the array's end throws IndexOutOfRangeException.
        /// </summary>
        public CharacterSettings GetCharacterSettings(CharacterType type)
        {
            return characterSettings[(int)type];
        }
    }
}
