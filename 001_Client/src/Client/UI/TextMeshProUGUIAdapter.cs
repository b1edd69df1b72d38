/*
 * Implements ITextMeshProUGUIAdapter by forwarding each property to the TextMeshProUGUI found
 * lazily on the same object, so callers can use the label through the interface.
 */
using TMPro;
using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// An interface label over the TextMeshPro text of the same object.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextMeshProUGUIAdapter : MonoBehaviour, ITextMeshProUGUIAdapter
    {
        TextMeshProUGUI label;

        TextMeshProUGUI Label
        {
            // Unity's bool conversion treats a destroyed component as false, so the lookup runs
            // again in that case.
            get { return label ? label : label = GetComponent<TextMeshProUGUI>(); }
        }

        public bool Enabled
        {
            get { return Label.enabled; }
            set { Label.enabled = value; }
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        public string Text
        {
            get { return Label.text; }
            set { Label.text = value; }
        }

        public TextAlignment Alignment
        {
            // Left and Center map to their TextMeshPro options; every other value, Right included,
            // becomes Right.
            set { Label.alignment = value == TextAlignment.Left ? TextAlignmentOptions.Left : value == TextAlignment.Center ? TextAlignmentOptions.Center : TextAlignmentOptions.Right; }
        }

        public Color Color
        {
            get { return Label.color; }
            set { Label.color = value; }
        }

        public Vector2 GetSize()
        {
            // Returns the size the current text needs at the current font settings, not the rect's
            // size.
            return Label.GetPreferredValues();
        }

        public float FontSize
        {
            get { return Label.fontSize; }
            set { Label.fontSize = value; }
        }
    }
}
