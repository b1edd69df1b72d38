using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A loot item on the ground: its model, its glow and its pick-up progress ring.
    /// </summary>
    internal class Item : MonoBehaviour
    {
        public VisibleBehaviour visibleBehaviour;
        public Renderer itemRenderer;
        public Renderer particlesRenderer;
        public Renderer progressRenderer;

        internal Material itemMaterial;
        internal Material psMaterial;
        /// <summary>
        /// The glow's alpha when the item is fully shown.
        /// </summary>
        internal float defaultParticleColor;

        void Awake()
        {
            itemMaterial = itemRenderer.material;
            psMaterial = particlesRenderer.material;
            defaultParticleColor = psMaterial.GetColor("_Color").a;
        }

        internal void SetProgress(float progress)
        {
            progressRenderer.enabled = progress > 0f;
            progressRenderer.material.SetVector("_Progress", new Vector4(progress, 0f));
        }
    }
}
