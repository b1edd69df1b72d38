using System;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A trigger zone where moving avatars are heard (noisy ground).
    /// </summary>
    internal class AudibilityZone : MonoBehaviour
    {
        /// <summary>
        /// Flags enum with only None (0) defined, so no kind can be set.
        /// </summary>
        [Flags]
        internal enum Kind
        {
            None = 0,
        }
    }
}
