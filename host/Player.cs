// The host's player: turns typed commands into touches and keys, and reads what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Player
    {
        static readonly System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>The shown object at a path of names from a scene root, or null; nothing is made on the way.</summary>
        public static GameObject Find(string path)
        {
            var names = path.Trim('/').Split('/');
            foreach (var root in Roots().Where(r => r.name == names[0]))
            {
                var t = root.transform;
                for (int i = 1; i < names.Length && t != null; i++)
                    t = Children(t).Where(Shown).Select((c, n) => (c, Name(t, c))).FirstOrDefault(p => p.Item2 == names[i]).c;
                if (t != null && Shown(t)) return t.gameObject;
            }
            return null;
        }

        /// <summary>A tap on the object at the path: pointer down, then click.</summary>
        public static bool Click(string path)
        {
            var target = Find(path);
            if (target == null) return false;
            var data = new PointerEventData { position = target.transform.position };
            try
            {
                foreach (var handler in target.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(data);
                foreach (var handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        /// <summary>A finger pressed on one object, moved to another and lifted there (screen points are world points).</summary>
        public static bool Drag(string from, string to)
        {
            var source = Find(from);
            var target = Find(to);
            if (source == null || target == null) return false;
            var data = new PointerEventData { position = source.transform.position };
            Input.mousePosition = source.transform.position;
            foreach (var handler in source.GetComponents<IBeginDragHandler>()) handler.OnBeginDrag(data);
            data.position = Input.mousePosition = target.transform.position;
            foreach (var handler in source.GetComponents<IDragHandler>()) handler.OnDrag(data);
            foreach (var handler in source.GetComponents<IEndDragHandler>()) handler.OnEndDrag(data);
            return true;
        }

        /// <summary>A finger pressed on the object and moved by the offset, if any (a finger that does not move drags
        /// nothing); it stays down until lifted.</summary>
        public static bool Touch(string path, Vector2? offset)
        {
            var target = Find(path);
            if (target == null) return false;
            var data = new PointerEventData { position = target.transform.position };
            foreach (var handler in target.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(data);
            if (offset == null || offset == Vector2.zero) return true;
            data.position += offset.Value;
            foreach (var handler in target.GetComponents<IDragHandler>()) handler.OnDrag(data);
            return true;
        }

        /// <summary>The finger on the object lifted where it is.</summary>
        public static bool Lift(string path)
        {
            var target = Find(path);
            if (target == null) return false;
            var data = new PointerEventData { position = target.transform.position };
            foreach (var handler in target.GetComponents<IPointerUpHandler>()) handler.OnPointerUp(data);
            return true;
        }

        /// <summary>A key held down or let go.</summary>
        public static bool Hold(string name, bool down)
        {
            if (!Enum.TryParse(name, out KeyCode key)) return false;
            Input.SetKey(key, down);
            return true;
        }

        /// <summary>As Unity's default axes in the editor: Horizontal holds D (1) or A (-1), Vertical W or S; the
        /// cross-platform axis of that name (the camera's turn) reads the same value.</summary>
        public static bool Axis(string name, float value)
        {
            var keys = name == "Horizontal" ? (KeyCode.D, KeyCode.A) : name == "Vertical" ? (KeyCode.W, KeyCode.S) : default;
            if (keys == default) return false;
            Input.SetKey(keys.Item1, value > 0);
            Input.SetKey(keys.Item2, value < 0);
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetAxis(name, value);
            return true;
        }

        public static bool Key(string name)
        {
            if (!Enum.TryParse(name, out KeyCode key)) return false;
            Input.PressKey(key);
            return true;
        }

        /// <summary>The texts and buttons shown, with their paths.</summary>
        public static IEnumerable<string> Screen()
        {
            foreach (var root in Roots())
                foreach (var line in Lines(root.transform, root.name))
                    yield return line;
        }

        /// <summary>A faded object's children may still be shown (a canvas group that ignores the groups above).</summary>
        static IEnumerable<string> Lines(Transform t, string path)
        {
            if (!t.gameObject.activeInHierarchy) yield break;
            if (Shown(t))
            {
                var text = t.GetComponents<TMP_Text>().Select(l => l.enabled ? l.text : null)
                    .Concat(t.GetComponents<Text>().Select(l => l.enabled ? l.text : null)).FirstOrDefault(s => !string.IsNullOrEmpty(s));
                var button = t.GetComponents<Selectable>().FirstOrDefault(s => s is IPointerClickHandler);
                if (button != null) yield return (button.interactable ? "[button] " : "[button, off] ") + path;
                if (button == null && t.GetComponents<IPointerDownHandler>().Any(h => h is IDragHandler)) yield return "[stick] " + path;
                var image = t.GetComponents<Image>().FirstOrDefault(i => i.enabled && i.sprite != null);
                if (image != null) yield return path + ": [image " + image.sprite.name + "]";
                // What moves in the world (characters, vehicles): where it is and where it faces.
                if (t.parent == null && (t.GetComponents<CharacterController>().Any(c => c.enabled) || t.GetComponents<Rigidbody>().Any() || t.GetComponents<Collider>().Any() || t.GetComponents<Client.MonoBehaviours.Item>().Any()))
                {
                    var at = t.position;
                    yield return path + ": at " + at.x.ToString("0.0", Culture) + " " + at.y.ToString("0.0", Culture) + " " + at.z.ToString("0.0", Culture) + " facing " + t.eulerAngles.y.ToString("0", Culture);
                }
                var bar = t.GetComponents<Scrollbar>().FirstOrDefault();
                if (bar != null) yield return path + ": [bar " + (bar.valueSet ? bar.value : bar.size).ToString("0.00", Culture) + "]";
                if (text != null) yield return path + ": " + System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", "").Replace("\n", " | ");
            }
            foreach (var child in Children(t))
                foreach (var line in Lines(child, path + "/" + Name(t, child)))
                    yield return line;
        }

        /// <summary>A child's name in a path; shown children of the same name get "#2", "#3"... after the first.</summary>
        static string Name(Transform parent, Transform child)
        {
            int index = Children(parent).Where(c => c.name == child.name && Shown(c)).ToList().IndexOf(child);
            return index > 0 ? child.name + "#" + (index + 1) : child.name;
        }

        static IEnumerable<GameObject> Roots()
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
        }

        static IEnumerable<Transform> Children(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
        }

        /// <summary>Active, not under a fully transparent canvas group (up to one that ignores the groups above), and not moved off the screen.</summary>
        static bool Shown(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return false;
            bool faded = true;
            for (var p = t; p != null; p = p.parent)
            {
                var groups = p.GetComponents<CanvasGroup>();
                if (faded && groups.Any(g => g.alpha <= 0) || p is RectTransform r && (Mathf.Abs(r.anchoredPosition.x) >= 5000 || Mathf.Abs(r.anchoredPosition.y) >= 5000))
                    return false;
                faded &= !groups.Any(g => g.ignoreParentGroups);
            }
            return true;
        }
    }
}
