using UnityEngine;

namespace Client
{
    public static class Utility
    {
        /// <summary>
        /// Путь объекта в иерархии от корня (или от root, не включая его), без skip верхних уровней.
        /// </summary>
        public static string GetFullPathFromTransform(Transform transform, bool includeSelf, int skip, Transform root)
        {
            var path = includeSelf ? transform.name : "";
            // The root itself is excluded. A null root walks up to the scene's top object.
            for (var t = transform.parent; t != null && t != root; t = t.parent)
            {
                // This avoids a leading or trailing slash when the path starts empty.
                path = t.name + (path.Length > 0 ? "/" + path : "");
            }
            // For example, "A/B/C" with skip 1 gives "B/C". The last name is never dropped,
            // because the loop stops once no slash remains.
            for (int i = 0; i < skip && path.Contains("/"); i++)
                path = path.Substring(path.IndexOf('/') + 1);
            return path;
        }

        public static float SqrDistance(this Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude;
        }

        /// <summary>
        /// The object a collider belongs to: that of its rigidbody, or its own.
        /// </summary>
        public static GameObject GetColliderParent(this Collider collider)
        {
            // GetComponentInParent also checks the collider's own object.
            var body = collider.GetComponentInParent<Rigidbody>();
            return body != null ? body.gameObject : collider.gameObject;
        }

        /// <summary>
        /// Distance along the ground.
        /// </summary>
        public static float DistanceXZ(Vector3 a, Vector3 b)
        {
            return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
        }

        public static void SetLayerRecursively(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            // Recursion depth equals the depth of the hierarchy below the object.
            foreach (Transform child in gameObject.transform)
                SetLayerRecursively(child.gameObject, layer);
        }
    }
}
