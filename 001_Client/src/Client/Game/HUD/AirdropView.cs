/*
 * Each Update places one pooled text mark per entry in the airdrop list at the airdrop's screen
 * point, and writes the rounded distance from the local avatar. Leftover marks are hidden. Marks
 * are created on demand and never destroyed.
 */
using System.Collections.Generic;
using Client.UI;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// A mark over each airdrop not opened yet, with how far it is.
    /// </summary>
    internal class AirdropView
    {
        private readonly HUDView hud;
        private readonly List<ITextMeshProUGUIAdapter> marks = new List<ITextMeshProUGUIAdapter>();

        // Made before the HUD knows its game manager: read it on update only.
        public AirdropView(HUDView hud)
        {
            this.hud = hud;
        }

        public void Update()
        {
            var avatar = hud.gameManager.AvatarManager.LocalAvatar;
            var shown = 0;
            if (avatar != null)
            {
                foreach (var airdrop in hud.gameManager.AirdropManager.airdrops)
                {
                    var mark = GetMark(shown++);
                    // Dividing by the canvas scale factor turns screen pixels into canvas units,
                    // matching the bottom-left anchors set in GetMark.
                    var screenPoint = Camera.main.WorldToScreenPoint(airdrop.position) / hud.canvas.scaleFactor;
                    ((RectTransform)mark.GameObject.transform).anchoredPosition = new Vector2(screenPoint.x, screenPoint.y);
                    mark.Text = Mathf.RoundToInt(Vector3.Distance(airdrop.position, avatar.character.transform.position)) + " m";
                }
            }

            // With no local avatar, shown stays 0 and every mark is hidden.
            for (var i = shown; i < marks.Count; i++)
                marks[i].GameObject.SetActive(false);
        }

        private ITextMeshProUGUIAdapter GetMark(int index)
        {
            // Grows the pool until index exists, anchoring each new mark to the canvas's
            // bottom-left corner.
            while (marks.Count <= index)
            {
                var mark = Object.Instantiate(Resources.Load<RectTransform>("Prefabs/UI/HUD/AirdropMark"), hud.canvas.transform, false);
                mark.anchorMin = mark.anchorMax = Vector2.zero;
                marks.Add(mark.GetComponent<ITextMeshProUGUIAdapter>());
            }

            marks[index].GameObject.SetActive(true);
            return marks[index];
        }
    }
}
