// Stand-in for Unity's engine (Animator): holds the parameters set on it and how long its state has played; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Unity's Animator is a Behaviour; the stand-in is a MonoBehaviour so that the frame loop advances it.</summary>
    public partial class Animator : MonoBehaviour
    {
        [NonSerialized] readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        float stateTime;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            parameters[id] = value;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            parameters[id] = value;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            parameters[id] = true;
        }

        /// <summary>The controller's states are not here: the state reported is one without motion, which Unity
        /// gives a length of one second, playing (at the Animator's speed) since the Animator was enabled.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = stateTime };
        }

        void OnEnable()
        {
            stateTime = 0;
        }

        void Update()
        {
            stateTime += Time.deltaTime * speed;
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }
}
