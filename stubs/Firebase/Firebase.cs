// Stand-in for Firebase (the app's dependency check) and Firebase Analytics: the check finds what it
// needs on another thread, as the SDK's does; the user and the events logged are recorded and logged.
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() { return Task.Run(() => DependencyStatus.Available); }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string name;
        internal readonly object value;
        public Parameter(string name, string value) { this.name = name; this.value = value; }
        public Parameter(string name, long value) { this.name = name; this.value = value; }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>Every call that the SDK was given in this run.</summary>
        public static readonly Recorder record = new Recorder("Firebase");

        public static void SetUserId(string userId) { record.Add("user " + userId); }
        public static void LogEvent(string name) { record.Add("event " + name); }
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            record.Add("event " + name, parameters.Select(p => new System.Collections.Generic.KeyValuePair<string, object>(p.name, p.value)));
        }
    }
}
