using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// On a renderer's object: whether a camera sees it.
    /// </summary>
    internal class VisibleBehaviour : MonoBehaviour
    {
        internal bool IsVisible { get; private set; } = true;

        void OnBecameVisible()
        {
            IsVisible = true;
        }

        void OnBecameInvisible()
        {
            IsVisible = false;
        }
    }
}
