// 替身：Unity 的 JsonUtility（stand-in for UnityEngine.JsonUtility: public and [SerializeField] fields, parsing by System.Text.Json）
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            // Any type is constructed here, where Unity throws an ArgumentException for
            // MonoBehaviour and ScriptableObject types and asks for FromJsonOverwrite instead.
            object obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using JsonDocument doc = Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            Fill(objectToOverwrite, doc.RootElement);
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var o = new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using var ms = new System.IO.MemoryStream();
            using (var w = new Utf8JsonWriter(ms, o)) WriteObject(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            // Fields of custom class and struct types are taken without checking for
            // [Serializable], unlike Unity, which skips fields whose type lacks that attribute.
            for (Type c = t; c != null && c != typeof(object) && c != typeof(Object); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(Inst | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.Name.Contains("<") && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        static void Fill(object obj, JsonElement e)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
        }

        static object Read(JsonElement v, Type t, object current)
        {
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (t.IsEnum) return Enum.ToObject(t, v.ValueKind == JsonValueKind.Number ? v.GetInt64() : 0);
            if (t.IsPrimitive || t == typeof(decimal))
                return v.ValueKind == JsonValueKind.Number ? Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture) : Activator.CreateInstance(t);
            // Nested lists and jagged arrays are read here, and WriteValue writes them. Unity does
            // not serialize such nested containers.
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                if (v.ValueKind == JsonValueKind.Array) foreach (JsonElement x in v.EnumerateArray()) list.Add(Read(x, et, null));
                if (!t.IsArray) return list;
                Array a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (typeof(Object).IsAssignableFrom(t)) return current;
            if (v.ValueKind != JsonValueKind.Object) return current;
            object o = current ?? Activator.CreateInstance(t, true);
            Fill(o, v);
            return o;
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType())) { w.WritePropertyName(f.Name); WriteValue(w, f.GetValue(obj), f.FieldType); }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t.IsPrimitive || t == typeof(decimal)) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (v is IList l && (t.IsArray || t.IsGenericType))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (object x in l) WriteValue(w, x, et);
                w.WriteEndArray();
            }
            else if (v == null && (t.IsArray || t.IsGenericType)) { w.WriteStartArray(); w.WriteEndArray(); }
            else if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object uo && uo != null ? uo.GetInstanceID() : 0); w.WriteEndObject(); }
            else WriteObject(w, v ?? Activator.CreateInstance(t, true));
        }
    }
}
