/*
 * Looks up interface texts by key in a JSON table under Resources and formats them with arguments.
 * The table is read into a dictionary on the first lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Тексты интерфейса по ключу, из данных игры (Resources/Data/Localization).
/// </summary>
public static class LocalizationManager
{
    [Serializable]
    class Item
    {
        public string key;
        public string value;
    }

    [Serializable]
    class Data
    {
        public Item[] items;
    }

    static Dictionary<string, string> values;

    public static string GetLocalizedValue(string key)
    {
        if (values == null)
        {
            values = new Dictionary<string, string>();
            // A repeated key keeps its last value. If the asset or its items are missing this
            // throws, and values stays an empty dictionary, so later calls return their keys.
            foreach (var item in JsonUtility.FromJson<Data>(Resources.Load<TextAsset>("Data/Localization").text).items)
                values[item.key] = item.value;
        }
        // A null key gives null. An unknown key such as "menu.play" comes back as "menu.play".
        return key != null && values.TryGetValue(key, out var value) ? value : key;
    }

    public static string GetFormat(string key, params object[] args)
    {
        // For an unknown key the key itself becomes the format string.
        return string.Format(GetLocalizedValue(key), args);
    }
}
