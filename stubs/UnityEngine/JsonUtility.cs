// Stand-in for Unity's engine (JsonUtility), with Unity's rules: public and [SerializeField] fields of
// [Serializable] types; missing nested objects, arrays and lists come back empty, not null; enums are numbers.
// A field that refers to another asset holds that asset's Resources path; an asset of a subclass names its
// class in "m_Script", as Unity's asset files do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            using (var doc = JsonDocument.Parse(json))
            {
                var root = doc.RootElement;
                // Unity's JsonUtility.FromJson always builds the requested type. This stub instead
                // builds the type named in a root "m_Script" string, looked up in every loaded
                // assembly by full name and then by short name, and keeps the requested type only
                // when no type matches.
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("m_Script", out var script))
                    type = FindType(script.GetString()) ?? type;
                var target = New(type);
                Fill(ref target, root);
                return target;
            }
        }

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                Write(writer, obj, obj.GetType());
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name) ?? a.GetTypes().FirstOrDefault(t => t.Name == name))
                .FirstOrDefault(t => t != null);
        }

        static object New(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType));
        }

        static bool Serializable(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 && Serializable(type.GetElementType());
            if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type);
        }

        static void Fill(ref object target, JsonElement element)
        {
            foreach (var field in Fields(target.GetType()))
            {
                object value = element.ValueKind == JsonValueKind.Object && element.TryGetProperty(field.Name, out var property)
                    ? Read(property, field.FieldType, field.GetValue(target))
                    : Empty(field.FieldType, field.GetValue(target));
                field.SetValue(target, value);
            }
        }

        static object Empty(Type type, object current)
        {
            if (current != null) return current;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType || type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type))
            {
                var value = New(type);
                if (!type.IsGenericType) Fill(ref value, default(JsonElement));
                return value;
            }
            return null;
        }

        static object Read(JsonElement e, Type type, object current)
        {
            if (e.ValueKind == JsonValueKind.Null) return Empty(type, null);
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble(), type, CultureInfo.InvariantCulture);
            // Unity stores a reference to another object as that object's instance ID. In this
            // stub, a string is loaded through Resources.Load as a path, and any other JSON value
            // gives null.
            if (typeof(Object).IsAssignableFrom(type)) return e.ValueKind == JsonValueKind.String ? Resources.Load(e.GetString(), type) : null;
            if (type.IsArray || type.IsGenericType)
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, elementType, null)).ToList() : new List<object>();
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)New(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var value = current ?? New(type);
            Fill(ref value, e);
            return value;
        }

        static void Write(Utf8JsonWriter w, object value, Type type)
        {
            switch (value)
            {
                case null when type == typeof(string):
                    w.WriteStringValue("");
                    return;
                case null when typeof(Object).IsAssignableFrom(type):
                    w.WriteNullValue();
                    return;
                case null:
                    Write(w, Empty(type, null), type);
                    return;
                case string s:
                    w.WriteStringValue(s);
                    return;
                case bool b:
                    w.WriteBooleanValue(b);
                    return;
                case Enum _:
                    w.WriteNumberValue(Convert.ToInt64(value));
                    return;
                case float f:
                    w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture));
                    return;
                case double d:
                    w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture));
                    return;
                // Unity writes a referenced object's instance ID here, but this stub writes the
                // object's name.
                case Object o:
                    w.WriteStringValue(o.name);
                    return;
                case IList list:
                    var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    w.WriteStartArray();
                    foreach (var item in list) Write(w, item, elementType);
                    w.WriteEndArray();
                    return;
            }
            if (type.IsPrimitive)
            {
                w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            w.WriteStartObject();
            foreach (var field in Fields(value.GetType()))
            {
                w.WritePropertyName(field.Name);
                Write(w, field.GetValue(value), field.FieldType);
            }
            w.WriteEndObject();
        }
    }
}
