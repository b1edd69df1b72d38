/*
 * As Resources paths, each is relative to a Resources folder and has no file extension; if an
 * asset moves, Resources.Load returns null for the old path at run time, with no build error.
 */
namespace Client.UI
{
    /// <summary>
    /// Resources paths of the interface's prefabs.
    /// </summary>
    public static class ResourcesInfo
    {
        public const string weeklyEventInfoWindowPrefab = "Prefabs/UI/MainMenu/WeeklyEventInfoWindow";
        public const string skillDescriptionViewPrefab = "Prefabs/UI/MainMenu/SkillDescriptionWindow";
        public const string killsCounterLabelPrefab = "Prefabs/UI/HUD/KillsCounter";
        /// <summary>
        /// Names ending in Prefab, PrefabPath, or neither all hold the same kind of path.
        /// </summary>
        public const string playersLeftLabel = "Prefabs/UI/HUD/PlayersLeft";
        public const string playerDamagedImgPrefabPath = "Prefabs/UI/HUD/PlayerDamaged";
        public const string steerJoystickPrefabPath = "Prefabs/UI/HUD/SteerJoystick";
        public const string lootPickupViewPrefabPath = "Prefabs/UI/HUD/LootPickupView";
        public const string weaponSlotsViewPrefab = "Prefabs/UI/HUD/WeaponSlots";
        public const string matchFinishedScreenPrefab = "Prefabs/UI/HUD/MatchFinishedScreen";
        public const string respawnTimerPrefabPath = "Prefabs/UI/HUD/RespawnTimer";
        public const string roundPrefabPath = "Prefabs/Round";
        public const string playerZoneSchemePrefabPath = "Prefabs/UI/HUD/PlayerZoneScheme";
        public const string objNamePopupPrefabPath = "Prefabs/UI/HUD/ObjNamePopup";
    }
}
