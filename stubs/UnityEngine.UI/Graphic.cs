// Stand-in for Unity's UI package (Graphic, Image): what a graphic shows is state only, nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }
    }

    public class Image : Graphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }
}
