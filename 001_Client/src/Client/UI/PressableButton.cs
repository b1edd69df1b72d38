using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// A button that fires when pressed, not when released.
    /// </summary>
    public class PressableButton : Button, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
