/*
 * Holds the references other code uses on an avatar's model: attachment points, the two back
 * weapon bags, audio sources and materials. It also keeps weapon fields that are set elsewhere.
 * Unity's visibility callbacks keep IsVisibleForCameras up to date.
 */
using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// An avatar's character model: its sockets, weapons, audio and the objects the game swaps.
    /// </summary>
    internal class Character : MonoBehaviour
    {
        internal AvatarController avatar;
        internal EffectManager EffectManager;

        public Transform center;
        public Transform head;
        public Transform effectTransform;
        /// <summary>
        /// The hand the weapon and consumables are held in.
        /// </summary>
        public Transform weapon;
        public Transform weaponBagOnBackLeft;
        public Transform weaponBagOnBackRight;
        public GameObject boundingSphere;
        public AudioSource changeWeaponAudioSource;
        public AudioSource useConsumableAudioSource;
        public Material[] materials;

        public bool isPrimaryOnLeft;
        internal Weapon currentWeapon;
        internal Weapon secondaryWeapon;

        /// <summary>
        /// Starts true. Unity sends OnBecameVisible and OnBecameInvisible only for a Renderer on
        /// this same GameObject, so without one the value stays true.
        /// </summary>
        public bool IsVisibleForCameras { get; private set; } = true;

        internal Weapon WeaponOnBackLeft
        {
            // Looks the weapon up on each read. It gives null when the bag holds none and the
            // first one found when it holds several.
            get { return weaponBagOnBackLeft.GetComponentInChildren<Weapon>(); }
        }

        internal Weapon WeaponOnBackRight
        {
            get { return weaponBagOnBackRight.GetComponentInChildren<Weapon>(); }
        }

        void OnBecameVisible()
        {
            IsVisibleForCameras = true;
        }

        void OnBecameInvisible()
        {
            IsVisibleForCameras = false;
        }
    }
}
