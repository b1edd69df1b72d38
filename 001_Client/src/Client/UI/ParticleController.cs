using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// Plays the particles of the object and its children.
    /// </summary>
    public class ParticleController : MonoBehaviour
    {
        public void Play()
        {
            foreach (var particles in GetComponentsInChildren<ParticleSystem>())
                particles.Play(false);
        }
    }
}
