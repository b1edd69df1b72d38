using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The drone skill's companion: it hovers by its owner's shoulder and shows its effect while the drone buff lasts.
    /// </summary>
    internal class Drone : MonoBehaviour
    {
        public Vector3 offset = new Vector3(0.6f, 2.2f, -0.4f);
        public float speed = 4f;
        public GameObject activeEffect;

        internal Character owner;

        internal bool IsDroneActive
        {
            set { activeEffect.SetActive(value); }
        }

        void Update()
        {
            if (owner == null)
                return;
            Vector3 target = owner.transform.position + owner.transform.rotation * offset;
            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * speed);
            transform.rotation = owner.transform.rotation;
        }
    }
}
