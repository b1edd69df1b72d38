// Stand-in for Unity's engine (Sprite, AudioSource, ParticleSystem): art, sound and particles hold state only.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        /// <summary>Nothing is heard: the clip that was played is the state left.</summary>
        public void Play()
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true)
        {
            foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }) p.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) p.isPlaying = false;
        }
    }
}
