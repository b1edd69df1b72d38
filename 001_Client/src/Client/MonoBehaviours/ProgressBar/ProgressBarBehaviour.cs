using UnityEngine;

namespace Client.MonoBehaviours.ProgressBar
{
    /// <summary>
    /// A bar whose child "Filler" stretches over the given share of its width.
    /// </summary>
    public class ProgressBarBehaviour : MonoBehaviour
    {
        public void SetFillerSizeAsPercentage(float percent)
        {
            var filler = (RectTransform)transform.Find("Filler");
            filler.anchorMin = new Vector2(0, filler.anchorMin.y);
            filler.anchorMax = new Vector2(Mathf.Clamp01(percent / 100f), filler.anchorMax.y);
        }
    }
}
