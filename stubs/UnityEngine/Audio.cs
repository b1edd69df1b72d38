// Stand-in for Unity's engine (AudioSource, AudioClip): a source holds what it was told to play; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        /// <summary>
        /// Unlike Unity, this stays true past the clip's end, until Stop.
        /// </summary>
        public bool isPlaying { get; private set; }

        /// <summary>0 plays the same everywhere (2D), 1 from the source's position (3D).</summary>
        public float spatialBlend { get; set; }

        /// <summary>Plays until stopped; as in Unity, a disabled source does not play.</summary>
        public void Play()
        {
            isPlaying = isActiveAndEnabled;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
