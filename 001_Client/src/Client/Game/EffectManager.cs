/*
 * Effects are pooled by prefab name. Take pops a live pooled instance or instantiates the prefab
 * loaded from Prefabs/Effects/, and Show places, scales and plays it and adds it to shown. Update
 * returns each shown effect to its pool once its end time passes, and moves floating labels upward
 * at one unit a second. Buff effects stay out of shown: PopEffect hands the instance to the
 * caller, who gives it back with PushEffect under the same BuffType so it returns to the same
 * pool.
 */
using System.Collections.Generic;
using Client.Game.Buffs;
using TMPro;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Visual effects (prefabs Prefabs/Effects/{name}), pooled by name: impacts, tracers, explosions, floating
    /// damage and heal numbers, buffs' effects on avatars.
    /// </summary>
    internal class EffectManager
    {
        /// <summary>
        /// Each value's name is a prefab name under Prefabs/Effects/: Tracer loads
        /// Prefabs/Effects/Tracer.
        /// </summary>
        internal enum EffectType
        {
            Concrete,
            Dust,
            ShieldHit,
            ShieldHitGlow,
            Tracer,
            TracerGlow,
        }

        internal struct Effect
        {
            public Transform transform;
            public ParticleSystem[] particleSystems;
            public AudioSource audioSource;
        }

        /// <summary>
        /// An instance in play; name is its pool key, which Update uses to give it back, and
        /// velocity moves it each frame.
        /// </summary>
        class Shown
        {
            public Transform transform;
            public string name;
            public float endTime;
            public Vector3 velocity;
        }

        /// <summary>
        /// Seconds an effect stays out when nothing else sets its end time.
        /// </summary>
        const float Lifetime = 1f;
        const string Path = "Prefabs/Effects/";

        /// <summary>
        /// Inactive instances for each pool key; keys are prefab names, with Buffs/ in front for
        /// buff effects.
        /// </summary>
        readonly Dictionary<string, Stack<Transform>> pools = new Dictionary<string, Stack<Transform>>();
        readonly List<Shown> shown = new List<Shown>();

        internal void Emit(string name, Vector3 position, Quaternion rotation)
        {
            Show(name, position, rotation, Vector3.one, Vector3.zero);
        }

        /// <summary>
        /// A tracer: from start to end, stretched over distance.
        /// </summary>
        internal void Emit(string name, Vector3 start, Vector3 end, int count, float distance)
        {
            // LookRotation turns the forward axis from start to end, and the z scale of distance
            // stretches the prefab along that axis.
            Show(name, start, Quaternion.LookRotation(end - start), new Vector3(1f, 1f, distance), Vector3.zero);
        }

        internal void Emit(EffectType type, Vector3 position, Quaternion rotation, int count)
        {
            Emit(type.ToString(), position, rotation);
        }

        internal void Emit(EffectType type, Vector3 start, Vector3 end, int count, float distance)
        {
            Emit(type.ToString(), start, end, count, distance);
        }

        internal void EmitFromPool(string name, Vector3 position, Quaternion rotation)
        {
            Emit(name, position, rotation);
        }

        /// <summary>
        /// A blast of radius; an enemy's is coloured apart.
        /// </summary>
        internal void CreateExplosion(Vector3 position, float radius, bool enemy)
        {
            // The whole prefab scales with radius: a radius of 4 gives a scale of (4, 4, 4).
            Show(enemy ? "EnemyExplosion" : "Explosion", position, Quaternion.identity, Vector3.one * radius, Vector3.zero);
        }

        /// <summary>
        /// A number rising at the point hit, seen from the shooter's position.
        /// </summary>
        internal void CreateDamageLabel(Vector3 from, Vector3 at, int damage, bool critical)
        {
            // The label's forward axis runs from the shooter to the point hit; like every label it
            // rises at one unit a second for its one-second Lifetime.
            Label(critical ? "CriticalDamageLabel" : "DamageLabel", at, Quaternion.LookRotation(at - from), damage.ToString());
        }

        internal void CreateHealingLabel(Vector3 position, int amount)
        {
            // An amount of 25 shows as +25.
            Label("HealingLabel", position, Quaternion.identity, "+" + amount);
        }

        /// <summary>
        /// Damage over time (bleeding, burning).
        /// </summary>
        internal void CreateDotLabel(Vector3 position, int amount)
        {
            Label("DotLabel", position, Quaternion.identity, amount.ToString());
        }

        /// <summary>
        /// A buff's effect (Prefabs/Effects/Buffs/{type}) for an avatar to wear until it gives it back.
        /// </summary>
        internal void PopEffect(BuffType type, out Transform transform, out ParticleSystem[] particleSystems, out AudioSource audioSource)
        {
            // Uses the same pool key as PushEffect, so effects that were given back are reused
            // here; Update never returns these, so the caller owns the instance until it gives it
            // back.
            transform = Take("Buffs/" + type);
            particleSystems = transform.GetComponentsInChildren<ParticleSystem>(true);
            audioSource = transform.GetComponentInChildren<AudioSource>(true);
            audioSource?.Play();
        }

        internal void PushEffect(BuffType type, Transform transform, ParticleSystem[] particleSystems, AudioSource audioSource)
        {
            audioSource?.Stop();
            Give(transform, "Buffs/" + type);
        }

        /// <summary>
        /// The effect on parent for duration (its own lifetime when negative), when there is such an effect.
        /// </summary>
        internal void TryCreateEffect(string name, Transform parent, float duration)
        {
            // The prefab is checked first because Take instantiates whatever Resources.Load
            // returns, and Instantiate throws on null.
            if (Resources.Load<Transform>(Path + name) != null)
                CreateEffect(name, parent, duration);
        }

        internal void CreateEffect(string name, Transform parent, float duration)
        {
            var effect = Show(name, parent.position, parent.rotation, Vector3.one, Vector3.zero);
            // Keeping the world pose leaves it where Show put it, and from now on it follows the
            // parent; Give detaches it again before pooling.
            effect.transform.SetParent(parent, true);
            // A negative duration keeps Show's end time, Lifetime seconds from now.
            if (duration >= 0f)
                effect.endTime = Time.time + duration;
        }

        internal void Update()
        {
            // Walks backwards so that RemoveAt does not shift the next entry into an index already
            // passed.
            for (int i = shown.Count - 1; i >= 0; i--)
            {
                var effect = shown[i];
                // Unity's bool check is false for a destroyed object, for example one destroyed
                // along with its parent; such an entry is dropped and not pooled.
                if (!effect.transform)
                    shown.RemoveAt(i);
                else if (effect.endTime <= Time.time)
                {
                    Give(effect.transform, effect.name);
                    shown.RemoveAt(i);
                }
                else
                    effect.transform.position += effect.velocity * Time.deltaTime;
            }
        }

        void Label(string name, Vector3 position, Quaternion rotation, string text)
        {
            var label = Show(name, position, rotation, Vector3.one, Vector3.up);
            // The prefab's root must carry a TMP_Text, or GetComponent returns null and setting
            // text throws.
            label.transform.GetComponent<TMP_Text>().text = text;
        }

        Shown Show(string name, Vector3 position, Quaternion rotation, Vector3 scale, Vector3 velocity)
        {
            var transform = Take(name);
            transform.SetPositionAndRotation(position, rotation);
            transform.localScale = scale;
            // Pooled instances replay their particles from the start each time they are shown.
            foreach (var particleSystem in transform.GetComponentsInChildren<ParticleSystem>())
                particleSystem.Play();
            var effect = new Shown { transform = transform, name = name, endTime = Time.time + Lifetime, velocity = velocity };
            shown.Add(effect);
            return effect;
        }

        Transform Take(string name)
        {
            if (pools.TryGetValue(name, out var pool))
                while (pool.Count > 0)
                {
                    var pooled = pool.Pop();
                    // Skips pooled instances destroyed while inactive; once the pool is empty a
                    // new instance is made.
                    if (pooled)
                    {
                        pooled.gameObject.SetActive(true);
                        return pooled;
                    }
                }
            return Object.Instantiate(Resources.Load<Transform>(Path + name));
        }

        void Give(Transform transform, string name)
        {
            if (!pools.TryGetValue(name, out var pool))
                pools[name] = pool = new Stack<Transform>();
            // Detaches the instance from any parent so that it is not moved or destroyed along
            // with that parent while pooled.
            transform.SetParent(null, false);
            transform.gameObject.SetActive(false);
            pool.Push(transform);
        }
    }
}
