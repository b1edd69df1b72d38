/*
 * Wraps a text element behind one interface: its text, color, font size, enabled state and size.
 * Alignment is set-only, and GameObject gives the owning Unity object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
    public interface ITextMeshProUGUIAdapter
    {
        bool Enabled { get; set; }

        GameObject GameObject { get; }

        string Text { get; set; }

        TextAlignment Alignment { set; }

        Color Color { get; set; }

        Vector2 GetSize();

        float FontSize { get; set; }
    }
}
