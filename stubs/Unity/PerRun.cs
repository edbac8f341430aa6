// Helpers of the plug-in stand-ins: state that a new start of the player begins anew, as a new
// process would, and the record of what a stand-in was given (kept for tests, and logged).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class PerRun<T> where T : new()
    {
        T value;
        void Frame() { }
        public T Value { get { if (Engine.Hook(Frame)) value = new T(); return value; } }
    }

    public sealed class Recorder
    {
        readonly string name;
        readonly PerRun<List<string>> lines = new PerRun<List<string>>();
        public Recorder(string name) { this.name = name; }

        /// <summary>What the stand-in was given in this run, in order.</summary>
        public List<string> Lines { get { return lines.Value; } }

        internal void Add(string line)
        {
            Lines.Add(line);
            Debug.Log("[" + name + "] " + line);
        }

        /// <summary>Records a call with its named values, as "what {key: value, ...}".</summary>
        internal void Add(string what, IEnumerable<KeyValuePair<string, object>> values)
        {
            Add(what + " {" + string.Join(", ", values.Select(kv => kv.Key + ": " + kv.Value)) + "}");
        }
    }
}
