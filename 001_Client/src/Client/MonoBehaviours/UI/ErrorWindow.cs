namespace Client.MonoBehaviours.UI
{
    /// <summary>
    /// Окно фатальной ошибки: пока оно открыто, пакеты матча не обрабатываются.
    /// </summary>
    public static class ErrorWindow
    {
        public static bool Enabled;
    }
}
