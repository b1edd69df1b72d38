/*
 * Fills a leaderboard made of two blocks of three text columns: the first three participants go
 * into the "first places" labels and the rest into the "other places" labels, one line per
 * participant. While building the text it records the array index of the local player, read back
 * through GetLocalPlayerIndex.
 */
using UnityEngine;
using Client.UI;

namespace Client.MainMenu.UI.Leaderboard
{
    class LeaderboardTable
    {
        ITextMeshProUGUIAdapter firstPlacesRanks;
        ITextMeshProUGUIAdapter firstPlacesNames;
        ITextMeshProUGUIAdapter firstPlacesPoints;

        ITextMeshProUGUIAdapter otherPlacesRanks;
        ITextMeshProUGUIAdapter otherPlacesNames;
        ITextMeshProUGUIAdapter otherPlacesPoints;

        int localPlayerIndex = -1;

        public LeaderboardTable(Transform transform)
        {
            firstPlacesRanks = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "FirstPlacesRanks");
            firstPlacesNames = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "FirstPlacesNames");
            firstPlacesPoints = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "FirstPlacesPoints");

            otherPlacesRanks = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "OtherPlacesRanks");
            otherPlacesNames = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "OtherPlacesNames");
            otherPlacesPoints = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "OtherPlacesPoints");
        }

        public void Init(LeaderboardParticipant[] participants)
        {
            // Reset so that a list without a local player reports -1.
            localPlayerIndex = -1;
            string ranks, names, points;
            GetPartisipantsString(participants, 0, 3, out ranks, out names, out points);
            firstPlacesRanks.Text = ranks;
            firstPlacesNames.Text = names;
            firstPlacesPoints.Text = points;

            // Starts at index 3 and runs to the end, so a list of three or fewer entries leaves
            // the lower block empty.
            GetPartisipantsString(participants, 3, participants.Length, out ranks, out names, out points);
            otherPlacesRanks.Text = ranks;
            otherPlacesNames.Text = names;
            otherPlacesPoints.Text = points;
        }

        public int GetLocalPlayerIndex()
        {
            return localPlayerIndex;
        }

        /// <summary>
        /// Appends one newline-terminated line per participant in [startIdx, endIdx) to each of the
        /// three strings, so matching lines in the three labels form one row. Example: 10
        /// participants with the local player at index 5 put rows 3 to 9 in the lower block, tint
        /// row 5 white and set localPlayerIndex to 5.
        /// </summary>
        void GetPartisipantsString(LeaderboardParticipant[] participants, int startIdx, int endIdx, 
                                   out string ranks, out string names, out string points)
        {
            ranks = string.Empty;
            names = string.Empty;
            points = string.Empty;
            for (int i = startIdx; i < endIdx && i < participants.Length; i++)
            {
                // Rows 0 to 2 and the local player's row are wrapped in white rich-text color
                // tags; all other rows use the label's default color.
                if(!participants[i].isLocalPlayer && i > 2)
                {
                    ranks += string.Format("{0}.\n", participants[i].rank.ToString());
                    names += string.Format("{0}\n", participants[i].displayName);
                    points += string.Format("{0}\n", participants[i].score);
                }
                else
                {
                    ranks += string.Format("<color=white>{0}.</color>\n", participants[i].rank.ToString());
                    names += string.Format("<color=white>{0}</color>\n", participants[i].displayName);
                    points += string.Format("<color=white>{0}</color>\n", participants[i].score);
                }
                // If several entries are flagged, the last one wins.
                if (participants[i].isLocalPlayer)
                {
                    localPlayerIndex = i;
                }
            }
        }
    }
}
