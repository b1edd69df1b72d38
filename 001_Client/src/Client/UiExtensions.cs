/*
 * Extension methods that find a descendant by a slash-separated path and return its component of
 * type T; the GameObject overload and Find both hand off to the Transform overload.
 */
using UnityEngine;

namespace Client
{
    public static class UiExtensions
    {
        /// <summary>
        /// Компонент (или интерфейс компонента) дочернего объекта по пути.
        /// </summary>
        public static T FindChildComponent<T>(this Transform transform, string path)
        {
            var child = transform.Find(path);
            // A missing child gives default(T), which is null for reference types, instead of
            // calling GetComponent.
            return child == null ? default(T) : child.GetComponent<T>();
        }

        public static T FindChildComponent<T>(this GameObject gameObject, string path)
        {
            return FindChildComponent<T>(gameObject.transform, path);
        }

        public static T Find<T>(this Transform transform, string path)
        {
            return FindChildComponent<T>(transform, path);
        }
    }
}
