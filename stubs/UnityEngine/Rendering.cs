// Stand-in for Unity's engine (renderers, materials, shaders, particle systems): each holds the state set on it; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only Off and On exist here; Unity's enum also has TwoSided and ShadowsOnly.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}

namespace UnityEngine
{
    public partial class Material : Object
    {
        [NonSerialized] readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }

        public void SetColor(string name, Color value)
        {
            properties[name] = value;
        }

        public Color GetColor(string name)
        {
            // This stub has no shader, so a name never set, or set to a value that is not a Color,
            // gives default(Color) with no message. Unity reads the shader's default value, or
            // logs an error when the shader lacks the property.
            return Get<Color>(properties, name);
        }

        public void SetVector(string name, Vector4 value)
        {
            properties[name] = value;
        }

        internal static T Get<T>(Dictionary<string, object> values, string name)
        {
            return values.TryGetValue(name, out var value) && value is T t ? t : default(T);
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        public static void SetGlobalFloat(string name, float value)
        {
            globals[name] = value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            globals[name] = value;
        }

        public static void SetGlobalColor(string name, Color value)
        {
            globals[name] = value;
        }
    }

    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] bool instanced;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>As in Unity, the renderer's own copy of its material, made when first asked for (a blank one
        /// when it has none).</summary>
        public Material material
        {
            get
            {
                if (!instanced) shared = shared == null ? new Material() : new Material(shared);
                instanced = true;
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
    }

    public sealed class ParticleSystem : Component
    {
        MinMaxGradient startColor = new MinMaxGradient(Color.white);

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        /// <summary>
        /// The body is empty in this stub, so nothing plays; Unity starts the system here, and its
        /// children when withChildren is true.
        /// </summary>
        public void Play(bool withChildren = true)
        {
        }

        /// <summary>
        /// The body is empty in this stub; Unity stops emitting here and, with
        /// StopEmittingAndClear, also removes the live particles.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }
}
