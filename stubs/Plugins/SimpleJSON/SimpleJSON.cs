// 替身：SimpleJSON 插件（stand-in for the SimpleJSON plug-in: JSONNode and its kin; parsing is handed to System.Text.Json）
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public enum JSONNodeType { Array = 1, Object = 2, String = 3, Number = 4, NullValue = 5, Boolean = 6, None = 7 }

    public abstract class JSONNode
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public abstract JSONNodeType Tag { get; }
        public virtual string Value { get => ""; set { } }
        public virtual int Count => 0;
        public virtual JSONNode this[int index] { get => JSONNull.Instance; set { } }
        public virtual JSONNode this[string key] { get => JSONNull.Instance; set { } }
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }
        public virtual IEnumerable<string> Keys { get { yield break; } }
        public virtual bool HasKey(string key) => false;
        public virtual void Add(string key, JSONNode item) { }
        public void Add(JSONNode item) => Add(null, item);
        public virtual JSONNode Remove(string key) => null;

        public bool IsNull => Tag == JSONNodeType.NullValue || Tag == JSONNodeType.None;
        public bool IsArray => Tag == JSONNodeType.Array;
        public JSONArray AsArray => this as JSONArray;
        public virtual double AsDouble { get => double.TryParse(Value, NumberStyles.Float, Inv, out double d) ? d : 0; set => Value = value.ToString("R", Inv); }
        public int AsInt { get => (int)AsDouble; set => AsDouble = value; }
        public virtual bool AsBool { get => bool.TryParse(Value, out bool b) ? b : !string.IsNullOrEmpty(Value); set => Value = value ? "true" : "false"; }

        public static JSONNode Parse(string aJSON)
        {
            using JsonDocument doc = JsonDocument.Parse(aJSON, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            return From(doc.RootElement);
        }
        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: var o = new JSONObject(); foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = From(p.Value); return o;
                case JsonValueKind.Array: var a = new JSONArray(); foreach (JsonElement x in e.EnumerateArray()) a.Add(From(x)); return a;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
                case JsonValueKind.True: case JsonValueKind.False: return new JSONBool(e.GetBoolean());
                default: return JSONNull.Instance;
            }
        }

        internal abstract void Write(StringBuilder sb);
        public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }
        internal static string Quote(string s) => JsonSerializer.Serialize(s ?? "", new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        public static implicit operator JSONNode(string s) => s == null ? JSONNull.Instance : new JSONString(s);
        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
        public static implicit operator JSONNode(double n) => new JSONNumber(n);
        public static implicit operator double(JSONNode d) => d == null ? 0 : d.AsDouble;
        public static implicit operator JSONNode(int n) => new JSONNumber(n);
        public static implicit operator int(JSONNode d) => d == null ? 0 : d.AsInt;
        public static implicit operator JSONNode(bool b) => new JSONBool(b);
        public static implicit operator bool(JSONNode d) => d != null && d.AsBool;
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = a is null || a.IsNull, bNull = b is null || (b is JSONNode n && n.IsNull);
            return aNull && bNull;
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();
        public override JSONNodeType Tag => JSONNodeType.Array;
        public override int Count => m_List.Count;
        public override JSONNode this[int index]
        {
            // An index out of range reads as JSONNull.Instance here. SimpleJSON gives a lazy
            // creator, so arr[arr.Count]["k"] = v appends a new object there but does nothing in
            // this stub.
            get => index >= 0 && index < m_List.Count ? m_List[index] : JSONNull.Instance;
            set { if (index < 0 || index >= m_List.Count) m_List.Add(value); else m_List[index] = value; }
        }
        public override JSONNode this[string key] { get => JSONNull.Instance; set => m_List.Add(value); }
        public override IEnumerable<JSONNode> Children => m_List;
        public override void Add(string key, JSONNode item) => m_List.Add(item ?? JSONNull.Instance);
        internal override void Write(StringBuilder sb) { sb.Append('['); for (int i = 0; i < m_List.Count; i++) { if (i > 0) sb.Append(','); m_List[i].Write(sb); } sb.Append(']'); }
    }

    public class JSONObject : JSONNode
    {
        readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        readonly List<string> m_Order = new List<string>();
        public override JSONNodeType Tag => JSONNodeType.Object;
        public override int Count => m_Dict.Count;
        public override JSONNode this[string key]
        {
            // A missing key reads as JSONNull.Instance in this stub. SimpleJSON returns a lazy
            // creator instead, so node["a"]["b"] = 1 builds the object "a" there. Here the
            // assignment is lost and "a" stays absent.
            get => m_Dict.TryGetValue(key, out JSONNode n) ? n : JSONNull.Instance;
            set => Add(key, value);
        }
        public override JSONNode this[int index]
        {
            get => index >= 0 && index < m_Order.Count ? m_Dict[m_Order[index]] : JSONNull.Instance;
            set { if (index >= 0 && index < m_Order.Count) m_Dict[m_Order[index]] = value; }
        }
        public override IEnumerable<JSONNode> Children => m_Order.Select(k => m_Dict[k]);
        public override IEnumerable<string> Keys => m_Order;
        public override bool HasKey(string key) => m_Dict.ContainsKey(key);
        public override void Add(string key, JSONNode item)
        {
            key ??= Guid.NewGuid().ToString();
            if (!m_Dict.ContainsKey(key)) m_Order.Add(key);
            m_Dict[key] = item ?? JSONNull.Instance;
        }
        public override JSONNode Remove(string key)
        {
            if (!m_Dict.TryGetValue(key, out JSONNode n)) return null;
            m_Dict.Remove(key); m_Order.Remove(key);
            return n;
        }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_Order.Count; i++) { if (i > 0) sb.Append(','); sb.Append(Quote(m_Order[i])).Append(':'); m_Dict[m_Order[i]].Write(sb); }
            sb.Append('}');
        }
    }

    public class JSONString : JSONNode
    {
        string m_Data;
        public JSONString(string aData) { m_Data = aData; }
        public override JSONNodeType Tag => JSONNodeType.String;
        public override string Value { get => m_Data; set => m_Data = value; }
        internal override void Write(StringBuilder sb) => sb.Append(Quote(m_Data));
    }

    public class JSONNumber : JSONNode
    {
        double m_Data;
        public JSONNumber(double aData) { m_Data = aData; }
        public override JSONNodeType Tag => JSONNodeType.Number;
        public override string Value { get => m_Data.ToString("R", CultureInfo.InvariantCulture); set { double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out m_Data); } }
        public override double AsDouble { get => m_Data; set => m_Data = value; }
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    public class JSONBool : JSONNode
    {
        bool m_Data;
        public JSONBool(bool aData) { m_Data = aData; }
        public override JSONNodeType Tag => JSONNodeType.Boolean;
        public override string Value { get => m_Data ? "true" : "false"; set { bool.TryParse(value, out m_Data); } }
        public override bool AsBool { get => m_Data; set => m_Data = value; }
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    public class JSONNull : JSONNode
    {
        /// <summary>
        /// JSONNull keeps the base Value of "" in this stub. SimpleJSON's JSONNull reports "null"
        /// as its Value, so code that reads .Value from a null node sees an empty string here.
        /// </summary>
        public static readonly JSONNull Instance = new JSONNull();
        public override JSONNodeType Tag => JSONNodeType.NullValue;
        internal override void Write(StringBuilder sb) => sb.Append("null");
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }
}
