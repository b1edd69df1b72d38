namespace Client.MonoBehaviours.ProgressBar.Utils
{
    /// <summary>
    /// Интерфейс для инкремента
    /// </summary>
    public interface IIncrementable
    {
        /// <summary>
        /// Receives the amount to add; the interface sets no bounds on the result.
        /// </summary>
        void IncrementValue(float inc);
    }
}
