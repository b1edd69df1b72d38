/*
 * Show and Hide only set a goal, and each Update moves the CanvasGroup's alpha toward 1 or 0 by
 * speed per second. At 4, a full fade takes 0.25 s.
 */
using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// Fades its object in (Show) and out (Hide) through a CanvasGroup.
    /// </summary>
    public class AlphaElement : MonoBehaviour
    {
        public float speed = 4f;

        CanvasGroup canvasGroup;
        bool shown;

        /// <summary>
        /// Finds the CanvasGroup on first use and adds one if the object has none.
        /// </summary>
        CanvasGroup Group
        {
            get
            {
                if (!canvasGroup)
                    canvasGroup = GetComponent<CanvasGroup>();
                if (!canvasGroup)
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                return canvasGroup;
            }
        }

        /// <summary>
        /// True only once hidden and fully faded; a fade-out still running reads false.
        /// </summary>
        public bool IsHidden
        {
            get { return !shown && Group.alpha <= 0; }
        }

        public void Show()
        {
            shown = true;
        }

        public void Hide()
        {
            shown = false;
        }

        void Update()
        {
            Group.alpha = Mathf.MoveTowards(Group.alpha, shown ? 1 : 0, Time.deltaTime * speed);
        }
    }
}
