using UnityEngine;

namespace Client.Game
{
    // The world's effects: only what the avatar's parts name (the WORLD developer writes the rest).
    internal class EffectManager
    {
        internal enum EffectType
        {
            Concrete,
            Dust,
            ShieldHit,
            ShieldHitGlow,
            Tracer,
            TracerGlow,
        }

        internal struct Effect
        {
            public Transform transform;
            public ParticleSystem[] particleSystems;
            public AudioSource audioSource;
        }
    }
}
