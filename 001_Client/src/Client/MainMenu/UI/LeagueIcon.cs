/*
 * Loads a league icon, and optionally its rank background, from resource paths built from the rank
 * and league numbers. Both are hidden when either number is negative. For example, rank 2, league
 * 1 loads "UI/Leagues/Rank2League1" and the background "UI/Leagues/Rank2Bg".
 */
using GameClient.UI.MainMenu;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// A league's icon (and its background) by rank and league; hidden when unranked (-1).
    /// </summary>
    class LeagueIcon
    {
        readonly DownloadableIcon icon;
        readonly DownloadableIcon background;

        public LeagueIcon(DownloadableIcon icon, DownloadableIcon background = null)
        {
            this.icon = icon;
            this.background = background;
        }

        public void LoadIcon(int rankNum, int leagueNum, bool loadBackground = true)
        {
            var ranked = rankNum >= 0 && leagueNum >= 0;
            icon.Enabled = ranked;
            if (ranked)
                icon.DownloadIcon($"UI/Leagues/Rank{rankNum}League{leagueNum}");
            // When loadBackground is false, the background keeps whatever it showed before,
            // including its enabled state.
            if (background != null && loadBackground)
            {
                background.Enabled = ranked;
                if (ranked)
                    background.DownloadIcon($"UI/Leagues/Rank{rankNum}Bg");
            }
        }
    }
}
