/*
 * Builds the main screen's side buttons from a prefab. It finds one child Button per ButtonTheme
 * value by the theme's name and routes each button's clicks to a delegate kept per theme. Each
 * click looks its delegate up again, so listeners added or removed later take effect. Every "new"
 * marker starts hidden.
 */
using System;
using System.Collections.Generic;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Боковые кнопки главного экрана (по ButtonTheme) с отметкой "новое".
    /// </summary>
    internal class ButtonsGroup : MenuView
    {
        private readonly Dictionary<ButtonTheme, Action> listeners = new Dictionary<ButtonTheme, Action>();

        public ButtonsGroup(Transform parent) : base(parent, "Prefabs/UI/MainMenu/ButtonsGroup")
        {
            foreach (ButtonTheme theme in Enum.GetValues(typeof(ButtonTheme)))
            {
                var buttonTheme = theme;
                Transform.FindChildComponent<Button>(theme.ToString()).onClick.AddListener(() =>
                {
                    if (listeners.TryGetValue(buttonTheme, out var listener)) listener?.Invoke();
                });
                SetMarker(theme, false);
            }
        }

        public void AddListener(ButtonTheme theme, Action listener)
        {
            // A theme with no entry leaves current null, and null plus a delegate gives that
            // delegate, so the first add needs no existing entry.
            listeners.TryGetValue(theme, out var current);
            listeners[theme] = current + listener;
        }

        public void RemoveListener(ButtonTheme theme, Action listener)
        {
            // Removing the last listener leaves a null entry, which the click handler skips
            // through its null-conditional invoke.
            if (listeners.TryGetValue(theme, out var current))
                listeners[theme] = current - listener;
        }

        public void SetMarker(ButtonTheme theme, bool enabled)
        {
            // The marker is the child at path "<theme>/Marker" under the group, e.g. "Shop/Marker"
            // for a theme named Shop.
            Transform.Find(theme + "/Marker").gameObject.SetActive(enabled);
        }
    }
}
