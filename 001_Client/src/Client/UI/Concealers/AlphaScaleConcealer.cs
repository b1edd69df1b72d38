/*
 * Fades a target's CanvasGroup and shrinks it toward half its starting scale. Show and Hide only
 * set a goal. Update, driven by the updater given to SetUpdater, steps the shown fraction toward
 * that goal and fires OnShownUp or OnHiddenDown on arrival.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.Concealers
{
    /// <summary>
    /// Shows and hides an object by fading it (its CanvasGroup) and scaling it, a little each update.
    /// </summary>
    class AlphaScaleConcealer : IObjectConcealer
    {
        const float hiddenScale = 0.5f;

        readonly GameObject target;
        readonly CanvasGroup canvasGroup;
        /// <summary>
        /// Taken at construction; shown scales it by 0.5 to 1, so a target of scale 2 hidden sits
        /// at 1.
        /// </summary>
        readonly Vector3 scale;
        /// <summary>
        /// From 0 (hidden) to 1 (shown); it is also the alpha.
        /// </summary>
        float shown;
        bool visible;

        public float Speed { get; set; } = 5f;

        public Button.ButtonClickedEvent OnShownUp { get; } = new Button.ButtonClickedEvent();
        public Button.ButtonClickedEvent OnHiddenDown { get; } = new Button.ButtonClickedEvent();

        public bool IsVisible
        {
            get { return visible; }
        }

        public AlphaScaleConcealer(GameObject target, bool isVisibleAtStart)
        {
            this.target = target;
            canvasGroup = target.GetComponent<CanvasGroup>();
            if (!canvasGroup)
                canvasGroup = target.AddComponent<CanvasGroup>();
            scale = target.transform.localScale;
            visible = isVisibleAtStart;
            shown = visible ? 1 : 0;
            Apply();
        }

        public void Show()
        {
            visible = true;
        }

        public void Hide()
        {
            visible = false;
        }

        public void SetUpdater(IObservable<IUpdatable> updater)
        {
            updater.AddObserver(this);
        }

        public void Update()
        {
            var goal = visible ? 1 : 0;
            // Returns when already at the goal or once the target has been destroyed.
            if (shown == goal || target == null)
                return;
            shown = Mathf.MoveTowards(shown, goal, Time.deltaTime * Speed);
            Apply();
            // Fires once per transition, since later Updates stop at the goal check above.
            if (shown == goal)
                (visible ? OnShownUp : OnHiddenDown).Invoke();
        }

        void Apply()
        {
            canvasGroup.alpha = shown;
            // Input follows the goal at once, not the fade, so a hiding target stops taking
            // touches immediately.
            canvasGroup.interactable = canvasGroup.blocksRaycasts = visible;
            target.transform.localScale = scale * Mathf.Lerp(hiddenScale, 1, shown);
        }
    }
}
