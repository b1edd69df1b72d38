namespace Client.Lobby
{
    /// <summary>
    /// Отметка "новое" у предмета: прошлое и текущее количество.
    /// </summary>
    public interface IMarkerItemInfo
    {
        float LastCount { get; }
        float CurrentCount { get; }
        bool IsNew { get; }
    }
}
