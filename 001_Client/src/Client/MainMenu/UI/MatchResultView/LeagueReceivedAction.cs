/*
 * Callback signature that receives a rank number and a league number.
 */
namespace Client.MainMenu.UI.MatchResultView
{
    public delegate void LeagueReceivedAction(int rankNum, int leagueNum);
}
