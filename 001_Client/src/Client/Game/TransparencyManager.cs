/*
 * Switches materials between Unity's transparent queue and their shader's own queue, and sets the
 * alpha of their _Color. The array overloads apply the same change to each element. MakeOpaque
 * also restores full alpha. MakeTransparent leaves alpha unchanged, so the fade comes from a later
 * SetOpacity call.
 */
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Fades materials: a transparent material is drawn after the opaque ones, with its colour's alpha.
    /// </summary>
    internal static class TransparencyManager
    {
        /// <summary>
        /// 3000 is Unity's Transparent queue, drawn after the opaque geometry queue (2000).
        /// </summary>
        const int TransparentQueue = 3000;

        public static void MakeTransparent(Material material)
        {
            material.renderQueue = TransparentQueue;
        }

        public static void MakeOpaque(Material material)
        {
            // -1 makes the material use its shader's queue again.
            material.renderQueue = -1;
            SetOpacity(material, 1f);
        }

        public static void SetOpacity(Material material, float opacity)
        {
            // The shader must have a _Color property; only its alpha is changed.
            Color color = material.GetColor("_Color");
            color.a = opacity;
            material.SetColor("_Color", color);
        }

        public static void MakeTransparent(Material[] materials)
        {
            foreach (var material in materials)
                MakeTransparent(material);
        }

        public static void MakeOpaque(Material[] materials)
        {
            foreach (var material in materials)
                MakeOpaque(material);
        }

        public static void SetOpacity(Material[] materials, float opacity)
        {
            foreach (var material in materials)
                SetOpacity(material, opacity);
        }
    }
}
