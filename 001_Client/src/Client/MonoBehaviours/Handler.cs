using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The stick of a consumable slot: the press callback may refuse a press; drags report the touch's position;
    /// letting go calls back, and so does holding it still for holdTime (to read what the slot does).
    /// </summary>
    public class Handler : Joystick
    {
        const float holdTime = 0.5f;

        Func<bool> press;
        Action<Vector2> drag;
        Action release, hold;
        float pressTime;
        bool held;

        public Vector2 Direction
        {
            get { return new Vector2(Horizontal, Vertical); }
        }

        public void SetPressCallback(Func<bool> callback)
        {
            press = callback;
        }

        public void SetDragCallback(Action<Vector2> callback)
        {
            drag = callback;
        }

        public void SetReleaseCallback(Action callback)
        {
            release = callback;
        }

        public void SetHoldCallback(Action callback)
        {
            hold = callback;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || press != null && !press())
                return;
            base.OnPointerDown(eventData);
            pressTime = Time.time;
            held = false;
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!Pressed)
                return;
            base.OnDrag(eventData);
            drag?.Invoke(eventData.position);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (!Pressed)
                return;
            base.OnPointerUp(eventData);
            release?.Invoke();
        }

        void Update()
        {
            if (Pressed && !held && Magnitude == 0 && Time.time - pressTime >= holdTime)
            {
                held = true;
                hold?.Invoke();
            }
        }
    }
}
