/*
 * Five news screen themes, numbered from zero in declaration order.
 */
namespace Client.MainMenu.UI.NewsWindow
{
    public enum NewsScreenTheme
    {
        RatingSystem,
        News,
        NewCharacters,
        NewSession,
        FastLoading,
    }
}
