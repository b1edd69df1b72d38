// Stand-in for Unity's UI package (Selectable, Slider, Scrollbar, ScrollRect): controls hold their values only.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Slider : Selectable
    {
        float current;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class Scrollbar : Selectable
    {
        float current, handleSize = 0.2f;
        RectTransform handle;

        /// <summary>Whether the code last set the value (the handle's place) rather than the size (a progress bar's fill).</summary>
        public bool valueSet { get; private set; }

        /// <summary>The handle; under a placeholder, its child "Handle".</summary>
        public RectTransform handleRect
        {
            get { return handle ?? (gameObject.placeholder ? (RectTransform)transform.Find("Handle") : null); }
            set { handle = value; }
        }

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp01(value); valueSet = true; }
        }

        public float size
        {
            get { return handleSize; }
            set { handleSize = Mathf.Clamp01(value); valueSet = false; }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }
}
