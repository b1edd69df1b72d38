/*
 * Views implementing this switch their selection to an integer index.
 */
namespace Client.MainMenu.UI
{
    interface ILeaderboardSelectView
    {
        void Select(int index);
    }
}
