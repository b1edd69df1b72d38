namespace Client.Lobby
{
    /// <summary>
    /// Отметка "новое" у предмета: прошлое и текущее количество.
    /// </summary>
    public interface IMarkerItemInfo
    {
        int Id { get; }
        float LastCount { get; }
        float CurrentCount { get; }
        bool IsNew { get; }
    }
}
