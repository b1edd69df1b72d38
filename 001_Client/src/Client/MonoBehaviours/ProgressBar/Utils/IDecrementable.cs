namespace Client.MonoBehaviours.ProgressBar.Utils
{
    /// <summary>
    /// Интерфейс для декрементации
    /// </summary>
    public interface IDecrementable
    {
        /// <summary>
        /// Receives the amount to take away; the interface sets no bounds on the result.
        /// </summary>
        void DecrementValue(float dec);
    }
}
