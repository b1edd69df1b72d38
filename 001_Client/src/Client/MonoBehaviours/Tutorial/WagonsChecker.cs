/*
 * Each frame, WagonsNotFound resets to true and turns false if any active train wagon lies inside
 * a box of the given size centered here.
 */
using UnityEngine;

namespace Client.MonoBehaviours.Tutorial
{
    /// <summary>
    /// Watches a box (its size, around it) for the train's active wagons.
    /// </summary>
    internal class WagonsChecker : MonoBehaviour
    {
        public Vector3 size = new Vector3(6f, 6f, 6f);

        TutorialObjectCollection collection;

        public bool WagonsNotFound { get; private set; } = true;

        void Update()
        {
            if (collection == null)
                collection = FindObjectOfType<TutorialObjectCollection>();
            WagonsNotFound = true;
            foreach (var wagon in collection.trainWagons)
            {
                var point = transform.InverseTransformPoint(wagon.transform.position);
                // Local space makes the box follow this object's rotation and scale; bounds are
                // strict, so with size 6 a wagon at local x 2.9 counts and one at 3.0 does not.
                if (wagon.activeInHierarchy && Mathf.Abs(point.x) < size.x / 2f && Mathf.Abs(point.y) < size.y / 2f && Mathf.Abs(point.z) < size.z / 2f)
                    WagonsNotFound = false;
            }
        }
    }
}
