using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A button that is held while a touch is on it (IsPressed); with pressOnPointerEnter a finger sliding onto it holds it too.
    /// </summary>
    public class ExtendedButton : Button, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool pressOnPointerEnter;

        public bool IsPressed { get; private set; }

        public void OnPointerDown(PointerEventData eventData)
        {
            IsPressed = isActiveAndEnabled && interactable;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            IsPressed = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (pressOnPointerEnter)
                IsPressed = isActiveAndEnabled && interactable;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsPressed = false;
        }
    }
}
