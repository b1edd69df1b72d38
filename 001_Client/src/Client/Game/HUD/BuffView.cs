/*
 * Icons are this transform's children, reused by index: each Update fills one per active buff and
 * hides the remaining children. New children are instantiated only when there are more active
 * buffs than children.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// The local avatar's active buffs: an icon each (Sprites/Buffs/ and the buff type) with the seconds left.
    /// </summary>
    public class BuffView : MonoBehaviour
    {
        internal GameManager gameManager;

        void Update()
        {
            var avatar = gameManager == null ? null : gameManager.AvatarManager.LocalAvatar;
            var shown = 0;
            if (avatar != null)
            {
                foreach (var buff in avatar.buffs)
                {
                    if (!buff.isActive)
                        continue;
                    var icon = GetIcon(shown++);
                    icon.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Buffs/" + buff.buffType);
                    // Seconds left are remaining ticks times period, rounded up: 3 ticks of 0.5 s
                    // give 1.5, shown as 2.
                    icon.FindChildComponent<ITextMeshProUGUIAdapter>("Time").Text = Mathf.CeilToInt(buff.remainingTicks * buff.period).ToString();
                }
            }

            // Hides every child past the used ones, including all of them when there is no game
            // manager or avatar.
            for (var i = shown; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(false);
        }

        Transform GetIcon(int index)
        {
            while (transform.childCount <= index)
                Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/BuffIcon"), transform, false);
            var icon = transform.GetChild(index);
            icon.gameObject.SetActive(true);
            return icon;
        }
    }
}
