using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A weapon's model: where its bullets and shells come out, its effects and sounds, its pose on the back.
    /// </summary>
    internal class Weapon : MonoBehaviour
    {
        public Transform bulletSpawn;
        /// <summary>
        /// The second barrel, if any: shots alternate between the two.
        /// </summary>
        public Transform bulletSpawn2;
        public Transform shellSpawn;
        public EffectManager.EffectType muzzleEffect;
        public EffectManager.EffectType shellEffect;
        public EffectManager.EffectType tracerEffect;
        public AudioSource shotAudioSource;
        public AudioSource shotLoopAudioSource;
        public AudioSource reloadAudioSource;
        public Material[] materials;
        public Vector3 backBagPositionOffset;
        public Vector3 backBagRotation;

        bool isVisible = true;

        internal int ItemId { get; set; }

        internal bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                foreach (var renderer in GetComponentsInChildren<Renderer>(true))
                    renderer.enabled = value;
            }
        }

        internal void PlayShot()
        {
            if (shotAudioSource != null)
                shotAudioSource.Play();
        }
    }
}
