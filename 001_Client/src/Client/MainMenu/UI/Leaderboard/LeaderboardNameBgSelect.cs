/*
 * Moves a single highlight object to the vertical position of a chosen nickname row. Every child
 * of the parent except the last marks a row, and the last child is the highlight itself.
 */
using UnityEngine;

namespace Client.MainMenu.UI.Leaderboard
{
    class LeaderboardNameBgSelect : ILeaderboardSelectView
    {
        RectTransform selectObjTransform;
        float[] nicknamePositions;

        public LeaderboardNameBgSelect(Transform markupParent)
        {
            // The last child is left out because it is the highlight, so row i maps to child i.
            nicknamePositions = new float[markupParent.childCount - 1];
            for (int i = 0; i < nicknamePositions.Length; i++)
            {
                RectTransform tr = (RectTransform)markupParent.GetChild(i);
                nicknamePositions[i] = tr.anchoredPosition.y;
            }
            selectObjTransform = (RectTransform)markupParent.GetChild(markupParent.childCount-1);
        }

        public void Select(int index)
        {
            // Hidden first, so an out-of-range index such as -1 leaves nothing highlighted.
            selectObjTransform.gameObject.SetActive(false);
            if(index < 0 || index >= nicknamePositions.Length)
            {
                return;
            }
            selectObjTransform.anchoredPosition = new Vector2(selectObjTransform.anchoredPosition.x,
                                                    nicknamePositions[index]);
            selectObjTransform.gameObject.SetActive(true);
        }
    }
}
