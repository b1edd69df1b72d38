/*
 * Popups that show and hide, report whether they are visible, and accept a scale factor.
 */
namespace Client.UI.Popups
{
    interface IPopupObject
    {
        void Show();
        void Hide();
        bool IsVisible { get; }
        void SetScaleFactor(float scale);
    }
}
