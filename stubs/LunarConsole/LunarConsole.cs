// Stand-in for Lunar Mobile Console (LunarConsolePlugin): the console's switches (CVar) keep their
// values and the player may set them by name, and the actions that the game registers are kept;
// while the game has the console switched off, both are refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LunarConsolePlugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CVarContainerAttribute : Attribute { }

    /// <summary>A named switch, number or text that the console shows and the player can change.</summary>
    public class CVar
    {
        string value;
        public CVar(string name, bool defaultValue) : this(name, defaultValue ? "1" : "0") { }
        public CVar(string name, int defaultValue) : this(name, defaultValue.ToString(CultureInfo.InvariantCulture)) { }
        public CVar(string name, string defaultValue) { Name = name; value = defaultValue; }

        public string Name { get; }
        public string Value { get { return value; } set { this.value = value; } }
        public int IntValue
        {
            get { return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0; }
            set { this.value = value.ToString(CultureInfo.InvariantCulture); }
        }
        public bool BoolValue { get { return IntValue != 0; } set { IntValue = value ? 1 : 0; } }

        public static implicit operator bool(CVar cvar) { return cvar.BoolValue; }
    }

    /// <summary>The console, present as in a build that ships it; its actions are kept in order of registration.</summary>
    public sealed class LunarConsole : MonoBehaviour
    {
        /// <summary>A new run of the engine starts with a new console.</summary>
        class State
        {
            public LunarConsole current;
            public readonly List<(string name, Action action)> actions = new List<(string, Action)>();
            public bool consoleEnabled = true;
        }
        static readonly PerRun<State> run = new PerRun<State>();
        static List<(string name, Action action)> Actions { get { return run.Value.actions; } }

        public static LunarConsole instance
        {
            get
            {
                var s = run.Value;
                if (s.current == null)
                {
                    var go = new GameObject("LunarConsole");
                    DontDestroyOnLoad(go);
                    s.current = go.AddComponent<LunarConsole>();
                }
                return s.current;
            }
        }

        public static void SetConsoleEnabled(bool enabled) { run.Value.consoleEnabled = enabled; }
        static void Refuse() { if (!run.Value.consoleEnabled) throw new InvalidOperationException("the console is switched off by the server profile (USE_LOG_CONSOLE): pick the dev server while the intro plays, console:서버=dev"); }

        public static void RegisterAction(string name, Action action) { Actions.Add((name, action)); }
        public static void UnregisterAction(Action action) { Actions.RemoveAll(a => a.action == action); }
        /// <summary>The player taps the console's action whose name starts with name; false if there is none.</summary>
        public static bool RunAction(string name)
        {
            Refuse();
            var found = Actions.FirstOrDefault(a => a.name.StartsWith(name, StringComparison.Ordinal));
            if (found.action == null) return false;
            Debug.Log("[LunarConsole] " + found.name);
            found.action();
            return true;
        }
        /// <summary>The player sets the switch whose name starts with name, among those of the [CVarContainer] classes
        /// that the console lists; false if there is none.</summary>
        public static bool SetVariable(string name, string value)
        {
            Refuse();
            var cvar = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Game").SelectMany(a => a.GetTypes())
                .Where(t => t.IsDefined(typeof(CVarContainerAttribute))).SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Select(f => f.GetValue(null)).OfType<CVar>().FirstOrDefault(v => v.Name.StartsWith(name, StringComparison.Ordinal));
            if (cvar == null) return false;
            Debug.Log("[LunarConsole] " + cvar.Name + " = " + value);
            cvar.Value = value;
            return true;
        }
        /// <summary>Removes the actions whose method belongs to target.</summary>
        public static void UnregisterAllActions(object target) { Actions.RemoveAll(a => ReferenceEquals(a.action.Target, target)); }
    }
}
