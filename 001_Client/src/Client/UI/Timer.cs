/*
 * Init sets the end time and reports at once; callers then call Update repeatedly.
 */
using System;

namespace Client.UI
{
    /// <summary>
    /// Countdown to a UTC time: OnTimeChanged on each whole second, once at zero.
    /// </summary>
    public class Timer
    {
        DateTime endTime;
        int lastSeconds;

        public event Action OnTimeChanged;

        public void Init(DateTime endTime)
        {
            this.endTime = endTime;
            // -1 never equals a rounded-up count of a span clamped at zero, so the Update in Init
            // always fires.
            lastSeconds = -1;
            Update();
        }

        public void Update()
        {
            // Rounding up means 4.2 s left counts as 5, and 0 is reached only at the end.
            var seconds = (int)Math.Ceiling(GetTimeLeft().TotalSeconds);
            if (seconds == lastSeconds)
                return;
            lastSeconds = seconds;
            OnTimeChanged?.Invoke();
        }

        public TimeSpan GetTimeLeft()
        {
            var left = endTime - DateTime.UtcNow;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }
}
