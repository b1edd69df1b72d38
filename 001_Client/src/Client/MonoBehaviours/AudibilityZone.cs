using System;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A trigger zone where moving avatars are heard (noisy ground).
    /// </summary>
    internal class AudibilityZone : MonoBehaviour
    {
        [Flags]
        internal enum Kind
        {
            None = 0,
            Water = 1,
            Gravel = 2,
        }

        public Kind kind = Kind.Water;

        void OnTriggerEnter(Collider other)
        {
            var character = other.GetComponent<Character>();
            if (character != null && character.avatar != null)
                character.avatar.AddAudibilityZoneInfluence(kind);
        }

        void OnTriggerExit(Collider other)
        {
            var character = other.GetComponent<Character>();
            if (character != null && character.avatar != null)
                character.avatar.RemoveAudibilityZoneInfluence(kind);
        }
    }
}
