/*
 * Six button themes, numbered from zero in declaration order.
 */
namespace Client.MainMenu.UI
{
    public enum ButtonTheme
    {
        Messages,
        Shop,
        Characters,
        Friends,
        Inventory,
        Tasks,
    }
}
