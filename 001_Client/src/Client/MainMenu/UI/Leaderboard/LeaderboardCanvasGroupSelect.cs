/*
 * Highlights one leaderboard icon by giving its CanvasGroup the selected alpha and dimming all the
 * others. The icons are the children of one parent, indexed by child order.
 */
using UnityEngine;

namespace Client.MainMenu.UI.Leaderboard
{
    class LeaderboardCanvasGroupSelect : ILeaderboardSelectView
    {
        UnityEngine.CanvasGroup[] icons = null;

        public float AlphaSelected
        {
            get
            {
                return alphaSelected;
            }
            set
            {
                alphaSelected = Mathf.Clamp01(value);
            }
        }
        public float AlphaNotSlected
        {
            get
            {
                return alphaNotSelected;
            }
            set
            {
                alphaNotSelected = Mathf.Clamp01(value);
            }
        }

        float alphaSelected = 1;
        float alphaNotSelected = 0.5f;

        public LeaderboardCanvasGroupSelect(Transform iconsParent)
        {
            // One slot per child, in child order; a child without a CanvasGroup leaves a null
            // slot, which Select skips.
            icons = new CanvasGroup[iconsParent.childCount];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = iconsParent.GetChild(i).GetComponent<CanvasGroup>();
            }
        }

        public void Select(int index)
        {
            for(int i = 0; i < icons.Length; i++)
            {
                var iconGroup = icons[i];
                if (iconGroup == null)
                {
                    continue;
                }
                // An index outside 0..Length-1 matches no icon, so every icon gets the
                // not-selected alpha (0.5 unless changed).
                iconGroup.alpha = (i == index)?alphaSelected:alphaNotSelected;
            }
        }
    }
}
