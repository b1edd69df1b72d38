using System;
using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A scene object that reacts when an avatar's bullet hits it.
    /// </summary>
    internal class BulletReceiver : MonoBehaviour
    {
        /// <summary>
        /// A plain delegate field: null until a handler is assigned, and any caller can invoke it.
        /// </summary>
        internal Action<AvatarController> OnAvatarBulletReceived;
    }
}
