// Stand-in for Unity's UI package (UnityEngine.UI.Button): not the engine, only the members the game calls.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>A click on an active, interactable button raises onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unlike Unity, any mouse button clicks.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }
}
