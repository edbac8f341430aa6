// Stand-in for Unity's Java bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaProxy): there is
// no Java VM here. On Android the few Java classes that the stand-in knows answer (the player's
// activity, Naver's login plugin); any other call reaches nothing and gives the type's default value.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A Java class that the bridge knows: its static fields and static methods by name.</summary>
    public abstract class JavaClass
    {
        public virtual object GetStatic(string field) { return null; }
        public virtual object CallStatic(string method, object[] args) { return null; }
    }

    /// <summary>Unity's player class: its current activity.</summary>
    sealed class UnityPlayerClass : JavaClass
    {
        public override object GetStatic(string field) { return field == "currentActivity" ? new AndroidJavaObject("android.app.Activity") : null; }
    }

    public class AndroidJavaObject
    {
        /// <summary>The known classes by their simple name.</summary>
        static readonly Dictionary<string, Func<JavaClass>> known = new Dictionary<string, Func<JavaClass>>
        {
            ["UnityPlayer"] = () => new UnityPlayerClass(),
            ["NaverLogin"] = () => NaverLoginPlugin.Class,
        };

        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            if (Application.platform == RuntimePlatform.Android) this.className = className.Substring(className.LastIndexOf('.') + 1);
        }

        /// <summary>The class's answers in this run, or null for a class unknown here.</summary>
        JavaClass java { get { return className != null && known.TryGetValue(className, out var make) ? make() : null; } }

        static T As<T>(object value) { return value is T t ? t : default(T); }

        public T Get<T>(string fieldName) { return default(T); }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return As<T>(java?.GetStatic(fieldName)); }
        public T CallStatic<T>(string methodName, params object[] args) { return As<T>(java?.CallStatic(methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { java?.CallStatic(methodName, args); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }

        /// <summary>Java calls the interface's method: the proxy's C# method of that name runs.</summary>
        internal void Invoke(string methodName, params object[] args)
        {
            GetType().GetMethod(methodName).Invoke(this, args);
        }
    }
}
