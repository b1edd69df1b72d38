// Stand-in for Unity's engine (Animation, AnimationState, AnimationClip): clips hold state only, nothing is drawn.
// A clip is the JSON asset Resources/Animations/<name>: its length and the float values it leaves on the animated
// components ({"path", "type", "property", "value"}, or "text" for a string, "vector" for a Vector2/3; type "GameObject", property "active"
// sets an object active or not, property "layer" its layer). Playing sets those values at once; a clip with no data
// finishes at once. A prefab's values name its default clip ({"type": "Animation", "property": "clip", "text": NAME}).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueueMode
    {
        CompleteOthers,
    }

    public sealed class AnimationClip : Object
    {
        [Serializable]
        public class Curve
        {
            public string path;
            public string type;
            public string property;
            public float value;
            public string text;
            public float[] vector;
        }

        public float length;
        public Curve[] curves = new Curve[0];
    }

    public sealed class AnimationState
    {
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        float endTime;

        public bool isPlaying
        {
            get { return Time.time < endTime; }
        }

        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out var state))
                    states[name] = state = new AnimationState();
                return state;
            }
        }

        /// <summary>The default clip.</summary>
        public AnimationClip clip { get; set; }

        /// <summary>Plays the default clip: here, when there is none, the first one named so far.</summary>
        public bool Play()
        {
            if (clip != null)
                return Play(clip.name);
            return states.Count > 0 && Play(states.Keys.First());
        }

        public bool Play(string name)
        {
            endTime = Time.time;
            PlayQueued(name);
            return true;
        }

        public AnimationState PlayQueued(string name, QueueMode queue = QueueMode.CompleteOthers)
        {
            var clip = Resources.Load<AnimationClip>("Animations/" + name);
            endTime = Mathf.Max(endTime, Time.time) + clip.length;
            foreach (var curve in clip.curves) Apply(transform, curve);
            this[name].normalizedTime = 1;
            return this[name];
        }

        internal static void Apply(Transform root, AnimationClip.Curve curve)
        {
            var target = string.IsNullOrEmpty(curve.path) ? root : root.Find(curve.path);
            if (target != null && curve.type == "GameObject" && curve.property == "active")
            {
                target.gameObject.SetActive(curve.value != 0);
                return;
            }
            if (target != null && curve.type == "GameObject" && curve.property == "layer")
            {
                target.gameObject.layer = (int)curve.value;
                return;
            }
            var type = target == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(curve.type) ?? a.GetType("UnityEngine." + curve.type)).FirstOrDefault(t => t != null);
            var component = type == null ? null : target.GetComponent(type);
            if (component == null) return;
            var property = type.GetProperty(curve.property);
            var field = type.GetField(curve.property);
            var valueType = property?.PropertyType ?? field?.FieldType;
            object value = valueType == typeof(AnimationClip) ? Resources.Load<AnimationClip>("Animations/" + curve.text) : curve.text ?? (curve.vector.Length == 2 ? new Vector2(curve.vector[0], curve.vector[1])
                : curve.vector.Length == 3 ? (object)new Vector3(curve.vector[0], curve.vector[1], curve.vector[2])
                : Convert.ChangeType(curve.value, valueType ?? typeof(float)));
            if (property != null) property.SetValue(component, value);
            else field?.SetValue(component, value);
        }
    }
}
