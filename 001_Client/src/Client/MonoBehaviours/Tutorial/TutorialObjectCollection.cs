using UnityEngine;

namespace Client.MonoBehaviours.Tutorial
{
    /// <summary>
    /// The tutorial scene's scripted objects, for the TutorialManager: the train and its crossing, the bus, the
    /// barrels to shoot, the grenade room, the markers and blocking colliders, the helicopter at the end.
    /// </summary>
    internal class TutorialObjectCollection : MonoBehaviour
    {
        public Animator trainAnimator;
        public Animator busAnimator;
        public Animator barrelsExplosionAnimator;
        public Animator[] railwayGateAnimators;

        public GameObject externalCollision;
        public GameObject marker;
        public GameObject truckCollision;
        public GameObject barrelsCollision;
        public GameObject grenadeRoomMarker;
        public GameObject finishHelicopter;

        public GameObject[] vehicleDust;
        public GameObject[] trainWagons;
        /// <summary>
        /// The cars' animations before the cars are driven (then the real vehicles take their places).
        /// </summary>
        public Behaviour[] animatedVehicles;

        public BulletReceiver barrelsBulletReceiver;
        /// <summary>
        /// On the bus's way: wagons there mean the bus hits the train.
        /// </summary>
        public WagonsChecker busCollisionChecker;
        /// <summary>
        /// On the crossing: no wagons there means the train has passed.
        /// </summary>
        public WagonsChecker trainChecker;
    }
}
