/*
 * Plays match sounds by loading clips from Resources Audio/Game by the name built here, cycling in
 * turn through eight AudioSources made on first use, so up to eight sounds overlap and a ninth
 * call restarts the oldest source with its new clip. Calls with a position play in 3D at that
 * point; the rest play in 2D. Clip paths come from enum names and material names, so renaming a
 * CharacterType member changes which clip loads.
 */
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The match's sounds (clips Audio/Game/*), played by a few sources in turn (at a place, for the world's).
    /// </summary>
    internal class GameAudioManager
    {
        readonly AudioSource[] sources = new AudioSource[8];
        int next;

        internal void PlayWin()
        {
            Play("Win", null);
        }

        internal void PlayLose()
        {
            Play("Lose", null);
        }

        internal void PlayItemPickup(int itemId)
        {
            var item = Settings.Instance.itemSettings.GetItem(itemId);
            // An unknown item id plays nothing.
            if (item != null)
                Play("Pickup/" + item.slot, null);
        }

        /// <summary>
        /// A bullet's (or with bow, a skill's) impact on a surface of that physic material.
        /// </summary>
        internal void PlayHitSound(string materialName, Vector3 position, bool bow = false)
        {
            // A null material name falls back to the Default clip, as in Hit/Default.
            Play((bow ? "SkillHit/" : "Hit/") + (materialName ?? "Default"), position);
        }

        internal void PlayHealSound(Vector3 position, CharacterType characterType)
        {
            Play("Heal/" + characterType, position);
        }

        internal void PlayLocalPlayerDeathSound(CharacterType characterType)
        {
            Play("Death/" + characterType, null);
        }

        internal void PlayEnemyDeathSound(Vector3 position, CharacterType characterType)
        {
            Play("Death/" + characterType, position);
        }

        void Play(string clipName, Vector3? position)
        {
            var source = sources[next];
            // Unity's null check also recreates a source whose object was destroyed.
            if (!source)
                source = sources[next] = new GameObject("GameAudio").AddComponent<AudioSource>();
            // After index 7, next wraps back to 0.
            next = (next + 1) % sources.Length;
            if (position.HasValue)
                source.transform.position = position.Value;
            // A 2D call keeps the old position, which has no effect at blend 0.
            source.spatialBlend = position.HasValue ? 1f : 0f;
            source.clip = Resources.Load<AudioClip>("Audio/Game/" + clipName);
            source.Play();
        }
    }
}
