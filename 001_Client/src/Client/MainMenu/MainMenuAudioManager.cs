/*
 * Plays menu sound clips by name through one AudioSource that is shared by instance and static
 * callers. Each call loads the clip from Resources under "Audio/MainMenu/".
 */
using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// The menu's sounds (clips Audio/MainMenu/*), through one audio source.
    /// </summary>
    internal class MainMenuAudioManager
    {
        /// <summary>
        /// Static so that the instance and static play methods share one source. It is created
        /// lazily by the first Play.
        /// </summary>
        static AudioSource source;

        internal void PlayCharacterUnlocked()
        {
            Play("CharacterUnlocked");
        }

        internal void PlayMatchFound()
        {
            Play("MatchFound");
        }

        internal static void PlayNewLeague()
        {
            Play("NewLeague");
        }

        internal static void PlayRatingChange()
        {
            Play("RatingChange");
        }

        static void Play(string clipName)
        {
            // Unity's object check also tests false for a source whose GameObject was destroyed,
            // so a new one is made then too.
            if (!source)
                source = new GameObject("MainMenuAudio").AddComponent<AudioSource>();
            // Setting the clip replaces any clip playing, so a new sound cuts off the previous
            // one.
            source.clip = Resources.Load<AudioClip>("Audio/MainMenu/" + clipName);
            source.Play();
        }
    }
}
