/*
 * Keeps a UI element over a world-space target by projecting the target's position through a
 * camera every Update. It can also place a ring marker, created once from a prefab, at the
 * target's feet. SetUITarget must be called before Update has anything to move. Changing Target
 * hides the marker.
 */
using UnityEngine;

namespace Client.Game.HUD
{
    internal class ObjectTrackerForUI
    {
        private Canvas canvas;
        private Camera camera;

        private GameObject round;
        private Transform roundPrefab;

        private RectTransform uiObjTransform;
        private Transform target;

        public Vector2 Offset { get; set; }

        public ObjectTrackerForUI(Canvas canvas, Camera camera)
        {
            this.canvas = canvas;
            this.camera = camera;
            roundPrefab = Resources.Load<Transform>(UI.ResourcesInfo.roundPrefabPath);
        }

        public void Update()
        {
            if (uiObjTransform == null || target == null)
            {
                return;
            }

            // WorldToScreenPoint gives pixels; dividing by the canvas scale factor turns them into
            // canvas units. For example, (800, 400) at scale 2 becomes (400, 200).
            Vector3 uiPos = camera.WorldToScreenPoint(target.position) / canvas.scaleFactor;
            uiObjTransform.anchoredPosition = new Vector2(uiPos.x, uiPos.y) + Offset;
        }

        public void SetUITarget(RectTransform uiObjectTransform)
        {
            this.uiObjTransform = uiObjectTransform;
            uiObjectTransform.SetParent(canvas.transform, false);
            // With both anchors at the bottom-left corner, anchoredPosition equals the projected
            // canvas position computed in Update.
            uiObjectTransform.anchorMin = uiObjectTransform.anchorMax = Vector2.zero;
        }

        public Transform Target
        {
            get
            {
                return target;
            }
            set
            {
                // Assigning the same target again keeps the marker as it is; only a different
                // transform, including null, hides it.
                if (value != target)
                {
                    HideRound();
                }

                this.target = value;
            }
        }

        public void ShowRound()
        {
            if (target == null)
            {
                return;
            }

            if (round == null)
            {
                // The marker is instantiated on first use only and then reused for later targets.
                round = Object.Instantiate(roundPrefab).gameObject;
            }
            round.gameObject.SetActive(false);
            // Parenting the marker to the target makes it follow the target; the 0.05 upward
            // offset lifts it just above the target's origin.
            round.transform.SetParent(target);
            round.transform.position = target.transform.position + Vector3.up * 0.05f;
            round.SetActive(true);
        }

        public void HideRound()
        {
            if (round == null)
            {
                return;
            }

            round.SetActive(false);
        }
    }
}
