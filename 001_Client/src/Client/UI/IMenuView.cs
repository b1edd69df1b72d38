namespace Client.UI
{
    /// <summary>
    /// Shared show and hide contract for menus that the caller toggles.
    /// </summary>
    public interface IMenuView
    {
        /// <summary>
        /// Показывает меню.
        /// </summary>
        void Show();

        /// <summary>
        /// Прячет меню.
        /// </summary>
        void Hide();
    }
}
