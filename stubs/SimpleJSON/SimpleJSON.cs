// Stand-in for SimpleJSON: a JSON parser and writer with the node members that the game calls
// (JSON.Parse; indexers by key and position, Keys, Count, Value, AsInt, AsBool, AsArray,
// enumeration of key/value pairs, the implicit conversions, ToString). As in SimpleJSON, a
// missing key gives a placeholder that compares equal to null and, when assigned through, creates
// the object it stands for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        public virtual JSONNode this[string key] { get { return new JSONLazyCreator(this, key); } set { } }
        public virtual JSONNode this[int index] { get { return new JSONLazyCreator(this, null); } set { } }
        public virtual string Value { get { return ""; } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<string> Keys { get { yield break; } }
        internal virtual void Add(string key, JSONNode item) { }
        internal virtual IEnumerable<KeyValuePair<string, JSONNode>> Pairs() { yield break; }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return Pairs().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public virtual double AsDouble
        {
            get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0.0; }
        }
        public virtual int AsInt { get { return (int)AsDouble; } }
        public virtual long AsLong { get { return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (long)AsDouble; } }
        public virtual float AsFloat { get { return (float)AsDouble; } }
        public virtual bool AsBool
        {
            get { return bool.TryParse(Value, out var v) ? v : !string.IsNullOrEmpty(Value); }
        }
        public JSONArray AsArray { get { return this as JSONArray; } }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }
        internal abstract void Write(StringBuilder sb);

        static bool IsNull(object o) { return ReferenceEquals(o, null) || o is JSONNull || o is JSONLazyCreator; }
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (IsNull(a) && IsNull(b)) return true;
            return !ReferenceEquals(a, null) && a.Equals(b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static implicit operator JSONNode(string s) { return s == null ? JSONNull.Instance : new JSONString(s); }
        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
        public static implicit operator JSONNode(int n) { return new JSONNumber(n); }
        public static implicit operator int(JSONNode d) { return d == null ? 0 : d.AsInt; }
        public static implicit operator JSONNode(long n) { return new JSONNumber(n); }
        public static implicit operator long(JSONNode d) { return d == null ? 0L : d.AsLong; }
        public static implicit operator JSONNode(float n) { return new JSONNumber(n); }
        public static implicit operator float(JSONNode d) { return d == null ? 0f : d.AsFloat; }
        public static implicit operator JSONNode(double n) { return new JSONNumber(n); }
        public static implicit operator double(JSONNode d) { return d == null ? 0.0 : d.AsDouble; }
        public static implicit operator JSONNode(bool b) { return new JSONBool(b); }
        public static implicit operator bool(JSONNode d) { return d != null && d.AsBool; }

        internal static void WriteString(StringBuilder sb, string s) { sb.Append(Newtonsoft.Json.JsonConvert.ToString(s)); }
    }

    public class JSONObject : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        int IndexOf(string key) { return items.FindIndex(p => p.Key == key); }
        public override JSONNode this[string key]
        {
            get { int i = IndexOf(key); return i >= 0 ? items[i].Value : new JSONLazyCreator(this, key); }
            set { Add(key, value); }
        }
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index].Value : null; }
            set { if (index >= 0 && index < items.Count) items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value ?? JSONNull.Instance); }
        }
        public override int Count { get { return items.Count; } }
        public override IEnumerable<string> Keys { get { return items.Select(p => p.Key).ToList(); } }
        internal override void Add(string key, JSONNode item)
        {
            item = item ?? JSONNull.Instance;
            int i = key == null ? -1 : IndexOf(key);
            if (i >= 0) items[i] = new KeyValuePair<string, JSONNode>(key, item);
            else items.Add(new KeyValuePair<string, JSONNode>(key ?? Guid.NewGuid().ToString(), item));
        }
        internal override IEnumerable<KeyValuePair<string, JSONNode>> Pairs() { return items.ToList(); }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, items[i].Key);
                sb.Append(':');
                items[i].Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONLazyCreator(this, null); }
            set
            {
                value = value ?? JSONNull.Instance;
                if (index >= 0 && index < list.Count) list[index] = value; else list.Add(value);
            }
        }
        public override JSONNode this[string key] { get { return new JSONLazyCreator(this, null); } set { list.Add(value ?? JSONNull.Instance); } }
        public override int Count { get { return list.Count; } }
        internal override void Add(string key, JSONNode item) { list.Add(item ?? JSONNull.Instance); }
        internal override IEnumerable<KeyValuePair<string, JSONNode>> Pairs()
        {
            return list.Select(n => new KeyValuePair<string, JSONNode>(string.Empty, n)).ToList();
        }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                list[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        readonly string data;
        public JSONString(string data) { this.data = data; }
        public override string Value { get { return data; } }
        internal override void Write(StringBuilder sb) { WriteString(sb, data); }
        public override bool Equals(object obj)
        {
            if (obj is string s) return s == data;
            return obj is JSONString j ? j.data == data : false;
        }
        public override int GetHashCode() { return data.GetHashCode(); }
    }

    public class JSONNumber : JSONNode
    {
        readonly double data;
        readonly string text;
        public JSONNumber(double data) { this.data = data; }
        public JSONNumber(long data) { this.data = data; text = data.ToString(CultureInfo.InvariantCulture); }
        internal JSONNumber(double data, string text) { this.data = data; this.text = text; }
        /// <summary>
        /// A parsed number keeps its source text, so Value, ToString and AsLong give back the
        /// digits as written: 1.50 stays 1.50, and a long too large for a double stays exact.
        /// SimpleJSON keeps only the double, so it writes 1.5 and can round such a long.
        /// </summary>
        public override string Value { get { return text ?? data.ToString("R", CultureInfo.InvariantCulture); } }
        public override double AsDouble { get { return data; } }
        public override long AsLong { get { return text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (long)data; } }
        internal override void Write(StringBuilder sb) { sb.Append(Value); }
        public override bool Equals(object obj)
        {
            if (obj is JSONNumber n) return n.data == data;
            return obj is IConvertible c && !(obj is string) && !(obj is bool) && Convert.ToDouble(c, CultureInfo.InvariantCulture) == data;
        }
        public override int GetHashCode() { return data.GetHashCode(); }
    }

    public class JSONBool : JSONNode
    {
        readonly bool data;
        public JSONBool(bool data) { this.data = data; }
        public override string Value { get { return data ? "true" : "false"; } }
        public override bool AsBool { get { return data; } }
        internal override void Write(StringBuilder sb) { sb.Append(Value); }
        public override bool Equals(object obj) { return obj is bool b ? b == data : obj is JSONBool j && j.data == data; }
        public override int GetHashCode() { return data.GetHashCode(); }
    }

    public class JSONNull : JSONNode
    {
        internal static readonly JSONNull Instance = new JSONNull();
        public override string Value { get { return "null"; } }
        public override bool AsBool { get { return false; } }
        internal override void Write(StringBuilder sb) { sb.Append("null"); }
    }

    /// <summary>What a missing key gives: equal to null, and assigning through it creates the node.</summary>
    internal class JSONLazyCreator : JSONNode
    {
        JSONNode parent;
        readonly string key;
        public JSONLazyCreator(JSONNode parent, string key) { this.parent = parent; this.key = key; }

        void Set(JSONNode value)
        {
            parent?.Add(key, value);
            parent = null;
        }
        public override JSONNode this[string k]
        {
            get { return new JSONLazyCreator(this, k); }
            set { var o = new JSONObject(); o[k] = value; Set(o); }
        }
        public override JSONNode this[int index]
        {
            get { return new JSONLazyCreator(this, null); }
            set { var a = new JSONArray(); a[index] = value; Set(a); }
        }
        internal override void Add(string k, JSONNode item)
        {
            JSONNode made = k == null ? new JSONArray() : new JSONObject();
            made.Add(k, item);
            Set(made);
        }
        internal override void Write(StringBuilder sb) { sb.Append("null"); }
    }

    public static class JSON
    {
        /// <summary>Parses JSON text; null for empty text; throws on text that is not JSON.</summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var p = new Parser(text);
            var node = p.ReadValue();
            p.SkipSpace();
            if (!p.AtEnd) throw p.Error("trailing characters");
            return node;
        }

        sealed class Parser
        {
            readonly string s;
            int i;
            public Parser(string s) { this.s = s; }
            public bool AtEnd { get { return i >= s.Length; } }
            public Exception Error(string what) { return new FormatException("JSON Parse: " + what + " at " + i); }
            public void SkipSpace() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
            char Peek() { SkipSpace(); if (AtEnd) throw Error("unexpected end"); return s[i]; }
            void Expect(char c) { if (Peek() != c) throw Error("expected '" + c + "'"); i++; }

            public JSONNode ReadValue()
            {
                char c = Peek();
                switch (c)
                {
                    case '{':
                    {
                        i++;
                        var o = new JSONObject();
                        if (Peek() == '}') { i++; return o; }
                        while (true)
                        {
                            // In this stub every key must be quoted. SimpleJSON also takes an
                            // unquoted token before the ':' as the key.
                            if (Peek() != '"') throw Error("expected a key");
                            var key = ReadString();
                            Expect(':');
                            o[key] = ReadValue();
                            char n = Peek(); i++;
                            if (n == '}') return o;
                            if (n != ',') throw Error("expected ',' or '}'");
                        }
                    }
                    case '[':
                    {
                        i++;
                        var a = new JSONArray();
                        if (Peek() == ']') { i++; return a; }
                        while (true)
                        {
                            a.Add(null, ReadValue());
                            char n = Peek(); i++;
                            if (n == ']') return a;
                            if (n != ',') throw Error("expected ',' or ']'");
                        }
                    }
                    case '"': return new JSONString(ReadString());
                    default:
                        // Here true, false and null must be written in lower case, and any other
                        // unquoted word goes on to ReadNumber, which throws. SimpleJSON itself
                        // matches these three words in any case and reads an unquoted word that is
                        // not a number as a string.
                        if (Word("true")) return new JSONBool(true);
                        if (Word("false")) return new JSONBool(false);
                        if (Word("null")) return JSONNull.Instance;
                        return ReadNumber();
                }
            }

            bool Word(string w)
            {
                if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
                i += w.Length;
                return true;
            }

            JSONNode ReadNumber()
            {
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                var text = s.Substring(start, i - start);
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                    throw Error("bad value");
                return new JSONNumber(d, text);
            }

            string ReadString()
            {
                i++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (AtEnd) throw Error("unterminated string");
                    char c = s[i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (AtEnd) throw Error("unterminated string");
                    char e = s[i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (i + 4 > s.Length) throw Error("bad escape");
                            sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
                            i += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }
    }
}
