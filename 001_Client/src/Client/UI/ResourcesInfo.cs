namespace Client.UI
{
    /// <summary>
    /// Resources paths of the interface's prefabs.
    /// </summary>
    public static class ResourcesInfo
    {
        public const string weeklyEventInfoWindowPrefab = "Prefabs/UI/MainMenu/WeeklyEventInfoWindow";
        public const string skillDescriptionViewPrefab = "Prefabs/UI/MainMenu/SkillDescriptionWindow";
    }
}
