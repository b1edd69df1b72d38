using UnityEngine;

namespace Client.UI.Concealers.Builders
{
    /// <summary>
    /// Makes concealers for the target object set on it.
    /// </summary>
    abstract class ConcealerBuilder
    {
        public bool IsVisibleAtStart { get; set; }
        public GameObject TargetObject { get; set; }

        public abstract IObjectConcealer BuildConcealer();
    }
}
