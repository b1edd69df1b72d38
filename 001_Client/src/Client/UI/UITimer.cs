/*
 * The updater drives Update, which subtracts Time.deltaTime only after Start.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Client.UI
{
    /// <summary>
    /// A one-shot timer that its updater updates: Start counts the interval down, then OnTimeElapsed is raised.
    /// </summary>
    class UITimer : IUpdatable
    {
        float interval, timeLeft;
        bool running;

        public UnityEvent OnTimeElapsed { get; } = new UnityEvent();

        public UITimer(IObservable<IUpdatable> updater)
        {
            SetUpdater(updater);
        }

        public void SetUpdater(IObservable<IUpdatable> updater)
        {
            updater.AddObserver(this);
        }

        public void SetInterval(float seconds)
        {
            interval = seconds;
        }

        public void Start()
        {
            // Restarts from the full interval, even in the middle of a count.
            timeLeft = interval;
            running = true;
        }

        public void Update()
        {
            if (!running)
                return;
            timeLeft -= Time.deltaTime;
            // An interval of zero or less fires on the first Update after Start; Time.deltaTime is
            // scaled, so a time scale of 0 halts the count.
            if (timeLeft > 0)
                return;
            // Cleared before the event, so a handler may call Start again to repeat.
            running = false;
            OnTimeElapsed.Invoke();
        }
    }
}
