// Stand-in for Unity's engine (Resources, ScriptableObject): JSON assets from the Resources folder next to the
// build, and blank placeholders for the prefabs and art that are not here. A prefab's JSON asset, if any, lists
// the children its placeholder starts with ({"children": ["Path/To/Child", ...]}), for code that counts them, those
// that start inactive ({"inactive": [...]}) and the values its components start with ({"values": [{"path", "type",
// "property", "value"}]}, as animation clips hold).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        [Serializable]
        class PrefabChildren
        {
            public string[] children;
            public string[] inactive;
            public AnimationClip.Curve[] values;
        }

        /// <summary>Where the JSON assets are: the Resources folder next to the build.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            bool prefab = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface;
            if (!loaded.TryGetValue(path, out var asset) || !asset)
            {
                var file = Path.Combine(Root, path + ".json");
                if (prefab) // a RectTransform, which serves UI prefabs and 3D ones alike
                {
                    var placeholder = new GameObject(Path.GetFileName(path), true, true) { placeholder = true };
                    if (File.Exists(file))
                    {
                        var data = JsonUtility.FromJson<PrefabChildren>(File.ReadAllText(file));
                        foreach (var child in data.children)
                            placeholder.transform.Find(child);
                        foreach (var child in data.inactive)
                            placeholder.transform.Find(child).gameObject.SetActive(false);
                        foreach (var value in data.values)
                            Animation.Apply(placeholder.transform, value);
                    }
                    asset = placeholder;
                }
                else if (File.Exists(file))
                    asset = type == typeof(TextAsset) ? new TextAsset(File.ReadAllText(file)) : (Object)JsonUtility.FromJson(File.ReadAllText(file), type);
                else
                    asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
                loaded[path] = asset;
            }
            if (asset is GameObject go)
                return type == typeof(GameObject) ? go : prefab ? go.GetComponent(type) : null;
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
