// Stand-in for Unity's engine (UnityEngine.GameObject): not the engine, only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool placeholder;
        internal bool dontDestroyOnLoad;
        bool active = true;
        Transform ownTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false, components.Contains(typeof(RectTransform)))
        {
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type))
                    AddComponent(type);
        }

        internal GameObject(string name, bool asset, bool rect)
        {
            this.name = name;
            isAsset = asset;
            ownTransform = rect ? new RectTransform() : new Transform();
            ownTransform.Attach(this);
            components.Add(ownTransform);
            if (!asset) EngineLoop.Register(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = Behaviours().Where(b => b.isActiveAndEnabled).ToList();
            active = value;
            if (value)
                EngineLoop.Awaken(this);
            else
                foreach (var b in before)
                    EngineLoop.Disable(b, true);
        }

        internal IEnumerable<MonoBehaviour> Behaviours()
        {
            return ownTransform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToList();
        }

        internal void ReplaceTransform(Transform replacement)
        {
            ownTransform.MoveTo(replacement);
            components[components.IndexOf(ownTransform)] = replacement;
            ownTransform = replacement;
            replacement.Attach(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(ownTransform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return ownTransform;
            }

            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (required != null && FindComponent(required) == null)
                        AddComponent(required);

            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            Cloner.FillSerializedFields(component);
            if (!isAsset && !EngineLoop.Suspended && component is MonoBehaviour behaviour && activeInHierarchy)
                EngineLoop.Awaken(behaviour);
            return component;
        }

        internal Component FindComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            var found = FindComponent(type);
            // Only in this stub can GetComponent create a component: on a placeholder object, a
            // missing one is added using the type that Placeholders.ComponentType gives for it.
            // Unity's GetComponent never adds a component and returns null when none is found.
            if (found == null && placeholder)
            {
                var concrete = Placeholders.ComponentType(type);
                if (concrete != null) found = AddComponent(concrete);
            }
            return found;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return ownTransform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // Parents are searched whether they are active or not, unlike Unity, whose
            // GetComponentInParent skips inactive GameObjects by default.
            for (var t = ownTransform; t != null; t = t.parent)
            {
                var c = t.gameObject.FindComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split('/', 2);
                foreach (var root in EngineLoop.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
