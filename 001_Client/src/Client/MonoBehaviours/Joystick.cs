using UnityEngine;
using UnityEngine.EventSystems;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// An on-screen stick: a touch pressed on it and dragged up to maxDistance pixels gives a direction (Horizontal,
    /// Vertical, each -1..1); its child "End" shows where the stick is. A toggled stick keeps its direction when let go.
    /// </summary>
    public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public float maxDistance;
        public float deadZone;
        public bool isToggled;

        Vector2 origin, lastPosition;

        public bool Pressed { get; private set; }
        public float Horizontal { get; private set; }
        public float Vertical { get; private set; }

        public float Magnitude
        {
            get { return new Vector2(Horizontal, Vertical).magnitude; }
        }

        /// <summary>How far the touch moved this frame, in pixels.</summary>
        public Vector2 DirectionDelta { get; private set; }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
                return;
            Pressed = true;
            origin = lastPosition = eventData.position;
            SetStick(Vector2.zero);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!Pressed)
                return;
            DirectionDelta += eventData.position - lastPosition;
            lastPosition = eventData.position;
            var offset = eventData.position - origin;
            var distance = offset.magnitude;
            SetStick(distance < deadZone ? Vector2.zero : offset / Mathf.Max(distance, Mathf.Max(maxDistance, 1f)));
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            Pressed = false;
            Reset(false);
        }

        /// <summary>
        /// Lets the stick go back to the middle; a toggled (sprinting) stick stays unless forced.
        /// </summary>
        public void Reset(bool force = false)
        {
            if (isToggled && !force)
                return;
            Pressed = false;
            SetStick(Vector2.zero);
        }

        void SetStick(Vector2 direction)
        {
            Horizontal = direction.x;
            Vertical = direction.y;
            var end = transform.Find("End") as RectTransform;
            if (end != null)
                end.anchoredPosition = direction * maxDistance;
        }

        void LateUpdate()
        {
            DirectionDelta = Vector2.zero;
        }
    }
}
