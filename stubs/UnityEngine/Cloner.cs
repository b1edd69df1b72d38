// Stand-in for Unity's engine: Instantiate's copying and the serializer's field rules. Not Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            EngineLoop.Suspend(true);
            GameObject copy;
            try
            {
                copy = CloneTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            }
            finally
            {
                EngineLoop.Suspend(false);
            }
            EngineLoop.Awaken(copy);
            return original is GameObject ? copy : map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false, source.transform is RectTransform);
            copy.placeholder = source.placeholder;
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            CopyFields(source.transform, copy.transform, map);
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        /// <summary>The fields Unity's serializer keeps: public or [SerializeField], not [NonSerialized] or readonly.
        /// The stand-in's own components keep all their state.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Unlike Unity, whose serializer keeps UnityEvent fields so that Instantiate copies
            // their persistent listeners, these fields are skipped here, so a clone's event field
            // keeps whatever its own initializer gave it.
            return Fields(type).Where(f => !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)
                && (f.DeclaringType.Assembly == engine && f.DeclaringType != typeof(MonoBehaviour) && f.DeclaringType != typeof(Behaviour)
                    || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))));
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                    return copy;
                // Any generic list is copied item by item here, while Unity's serializer keeps
                // only arrays and List<T>.
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CloneValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            // A class not marked [Serializable] is shared by reference between the original and
            // the clone here, whereas Unity's serializer does not keep such a field, so Unity's
            // clone would not receive that object.
            if (type.IsPrimitive || type.IsEnum || !type.IsSerializable || type.Assembly == engine && type.IsValueType) return value;
            var clone = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, clone, map);
            return clone;
        }

        /// <summary>As Unity's serializer does for a new component: empty arrays, lists and serializable
        /// objects; on a placeholder, object fields get placeholder children named after the field.</summary>
        internal static void FillSerializedFields(Component component)
        {
            foreach (var f in SerializedFields(component.GetType()))
            {
                if (f.DeclaringType.Assembly == engine || f.GetValue(component) != null) continue;
                var type = f.FieldType;
                if (type.IsArray)
                    f.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
                    f.SetValue(component, Activator.CreateInstance(type));
                else if (type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(component, Activator.CreateInstance(type));
                else if (component.gameObject.placeholder && Placeholders.Depth(component.transform) < 4
                    && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                {
                    var child = component.transform.Find(f.Name);
                    f.SetValue(component, type == typeof(GameObject) ? (object)child.gameObject : child.GetComponent(type));
                }
            }
        }
    }

    /// <summary>Blank placeholders for the prefabs and art that are not here (see DESIGN.md).</summary>
    static class Placeholders
    {
        static readonly Dictionary<Type, Type> implementors = new Dictionary<Type, Type>();

        internal static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name, parent.gameObject.isAsset, parent is RectTransform);
            child.placeholder = true;
            child.transform.SetParent(parent, false);
            return child.transform;
        }

        internal static int Depth(Transform t)
        {
            int depth = 0;
            for (var p = t; p.parent != null && p.parent.gameObject.placeholder; p = p.parent) depth++;
            return depth;
        }

        /// <summary>The component type to add for a requested type: the type itself, or for an interface
        /// the game's one component that implements it.</summary>
        internal static Type ComponentType(Type requested)
        {
            if (!requested.IsInterface)
                return typeof(Component).IsAssignableFrom(requested) && !requested.IsAbstract ? requested : null;
            if (!implementors.TryGetValue(requested, out var found))
            {
                found = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => !t.IsAbstract && typeof(Component).IsAssignableFrom(t) && requested.IsAssignableFrom(t));
                implementors[requested] = found;
            }
            return found;
        }
    }
}
