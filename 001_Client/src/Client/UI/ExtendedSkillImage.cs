/*
 * Extends SkillImage with input: after the base shows the icon, SetSkill shows the MarkerNew child
 * when the skill's possession info says it is new, and pointer click and drag events are passed on
 * with the current skill to onClick and dragProvider.
 */
using System;
using Client.Network.Lobby.Skills;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Client.UI
{
    /// <summary>
    /// A skill icon in the list: the "new" marker (MarkerNew), a click, and dragging into a slot.
    /// </summary>
    public class ExtendedSkillImage : SkillImage, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public Action<Skill> onClick;
        public ISkillImageDragProvider dragProvider;

        /// <summary>
        /// Looked up by child name on every access, so it is null when the prefab has no such
        /// child; each use checks for that.
        /// </summary>
        Transform MarkerNew
        {
            get { return transform.Find("MarkerNew"); }
        }

        public override void SetSkill(Skill skill, bool dragged = false)
        {
            base.SetSkill(skill, dragged);
            // A null skill gives null possession info, which hides the marker.
            var possession = skill?.GetPossessionInfo();
            MarkerNew?.gameObject.SetActive(possession != null && possession.IsNew);
        }

        public void DisableMarkerNew()
        {
            MarkerNew?.gameObject.SetActive(false);
        }

        /// <summary>
        /// Keeps the marker no lower than minPosObj, so that it stays in sight while scrolling.
        /// </summary>
        public void UpdateNewMarker(Transform minPosObj)
        {
            var marker = MarkerNew;
            if (marker == null || minPosObj == null)
                return;
            var position = transform.position;
            // Only y is clamped: with the icon at y 120 and minPosObj at y 200, the marker goes to
            // 200; with the icon at y 250, it stays at 250.
            marker.position = new Vector3(position.x, Mathf.Max(position.y, minPosObj.position.y), position.z);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick?.Invoke(skill);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Drags that start on an empty image are ignored.
            if (skill != null)
                dragProvider?.OnImageDragStart(eventData.position, skill);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (skill != null)
                dragProvider?.OnImageDrag(eventData.position, skill);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (skill != null)
                dragProvider?.OnImageDragStop(eventData.position, skill);
        }
    }
}
