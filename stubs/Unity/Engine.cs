// Stand-in for the Unity engine's player loop: one thread, a simulated clock, the message calls
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, scenes
// loaded by name, Instantiate's deep copy, and the blank placeholders for what scenes would hold.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal const int PlaceholderDepth = 3;
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        static readonly List<(Func<bool> done, Action then)> waits = new List<(Func<bool>, Action)>();
        static readonly LoopContext context = new LoopContext();

        static int busy;
        /// <summary>Work out on other threads (HTTP) that the host lets come back before the next frame.</summary>
        public static int Busy { get { return busy; } }
        public static void BeginWork() { Interlocked.Increment(ref busy); }
        public static void EndWork() { Interlocked.Decrement(ref busy); }

        /// <summary>Called once per frame for engine-side components (video, audio, animators).</summary>
        public static event Action Ticked;

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { posted.Enqueue((d, state)); }
            /// <summary>
            /// Runs the callback at once on whichever thread calls it, even off the main thread.
            /// Unity's own context instead queues the callback for the main thread and blocks the
            /// caller until the frame loop has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() { return this; }
        }

        /// <summary>Makes the calling thread the main thread, whose awaits continue on the frame loop.</summary>
        public static void EnterMainThread() { SynchronizationContext.SetSynchronizationContext(context); }

        /// <summary>Frames a second on the simulated clock: the target frame rate, else 30.</summary>
        public static int FrameRate { get { return Application.targetFrameRate > 0 ? Application.targetFrameRate : 30; } }

        /// <summary>Clears every object and the clock, as a fresh start of the player would.</summary>
        public static void Reset()
        {
            Ticked = null;
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); parts.Clear(); started.Clear(); awoken.Clear(); methods.Clear(); routines.Clear(); invocations.Clear(); doomed.Clear(); waits.Clear();
            while (posted.TryDequeue(out _)) { }
            Time.Reset();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Reload();
            SceneManager.Reset();
            EnterMainThread();
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed && !g.asset).ToList(); }
        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (var c in root.transform.children.ToList())
                foreach (var g in Tree(c.gameObject)) yield return g;
        }

        /// <summary>The component type of that name in the loaded assemblies (a scene's, a host step's target); null if none.</summary>
        public static Type ComponentType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        }

        /// <summary>Runs the continuation once the condition holds, checked each frame (UniTask and AsyncOperation waits).</summary>
        public static void WaitFor(Func<bool> done, Action then) { waits.Add((done, then)); }
        public static void Post(Action action) { posted.Enqueue((_ => action(), null)); }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var found)) methods[(type, name)] = found = LookUp(type, name);
            return found;
        }
        static MethodInfo LookUp(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var m = t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) return m;
            }
            return null;
        }

        internal static bool Invoke(object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(target, ps.Length == 0 ? null : new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null });
                // Any message that returns an enumerator becomes a coroutine here, including Awake
                // and Update. Unity runs Start this way, but it rejects an Awake or Update written
                // as a coroutine with an error.
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, name);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            return true;
        }

        /// <summary>A message of the loop (Awake, Start, Update, ...): only a method without parameters hears it.</summary>
        static void Call(Component c, string name)
        {
            if (FindMethod(c.GetType(), name)?.GetParameters().Length == 0) Invoke(c, name);
        }

        internal static List<Behaviour> ActiveBehaviours(GameObject go)
        {
            return Tree(go).SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.isActiveAndEnabled).ToList();
        }

        static readonly HashSet<Component> awoken = new HashSet<Component>();

        internal static void ActivationChanged(GameObject go, List<Behaviour> before)
        {
            if (go.asset) return;
            var now = ActiveBehaviours(go);
            foreach (var b in before.Except(now).ToList()) { Call(b, "OnDisable"); StopRoutinesOf(b); }
            foreach (var b in now.Except(before).ToList())
            {
                if (awoken.Add(b)) Call(b, "Awake");
                if (b.isActiveAndEnabled) Call(b, "OnEnable");
            }
            // Awake runs on activation for every component, enabled or not.
            foreach (var g in Tree(go).Where(g => g.activeInHierarchy).ToList())
                foreach (var c in g.components.OfType<MonoBehaviour>().ToList())
                    if (awoken.Add(c)) Call(c, "Awake");
        }

        internal static void EnabledChanged(Behaviour b, bool wasActive)
        {
            if (wasActive == b.isActiveAndEnabled) return;
            if (b.isActiveAndEnabled) { if (awoken.Add(b)) Call(b, "Awake"); Call(b, "OnEnable"); }
            else Call(b, "OnDisable");
        }

        internal static Component AddComponent(GameObject go, Type type, int depth)
        {
            if (type == typeof(Transform)) return go.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (!go.asset && parts.TryGetValue(type, out var part) && (part == null || part.destroyed)) parts[type] = c;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.components.All(x => !req.m_Type0.IsInstanceOfType(x))) AddComponent(go, req.m_Type0, depth);
            FillPlaceholders(c, depth);
            if (!go.asset && go.activeInHierarchy)
            {
                if (c is MonoBehaviour && awoken.Add(c)) Call(c, "Awake");
                if (c is Behaviour b && b.isActiveAndEnabled && !c.destroyed) Call(c, "OnEnable");
            }
            return c;
        }

        // ---- placeholders ----

        /// <summary>The scene's parts: its component and the game's components that its fields name, by type. A placeholder
        /// of a part's type is that part, as a scene file wires its parts to each other.</summary>
        internal static readonly Dictionary<Type, Component> parts = new Dictionary<Type, Component>();

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                    if (!f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        /// <summary>Gives each null serialized reference of c a blank of its type, as a scene or prefab would.</summary>
        internal static void FillPlaceholders(Component c, int depth)
        {
            if (depth <= 0) return;
            foreach (var f in SerializedFields(c.GetType()))
            {
                // What the inspector hides, a prefab holds as null: the code sets it.
                if (f.IsDefined(typeof(HideInInspector), true)) continue;
                var type = f.FieldType;
                if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
                {
                    var current = (Array)f.GetValue(c);
                    if (current != null && current.Length > 0) continue;
                    var array = Array.CreateInstance(type.GetElementType(), SceneManager.arrays.TryGetValue(f.Name, out var length) ? length : 4);
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(MakeBlank(type.GetElementType(), f.Name + i, c.transform, depth - 1), i);
                    f.SetValue(c, array);
                }
                // Unity's serializer leaves no array null: one of values (colours, numbers) is empty.
                else if (type.IsArray && f.GetValue(c) == null)
                    f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
                else if (typeof(Object).IsAssignableFrom(type) && (Object)f.GetValue(c) == null)
                    f.SetValue(c, SceneManager.prefabs.TryGetValue(f.Name, out var prefab) ? BlankPrefab(prefab) : Wired(c, f) ?? Beside(c, type, depth - 1) ?? MakeBlank(type, f.Name, c.transform, depth - 1));
            }
        }

        /// <summary>The owner's field that a scene file points a placeholder's field at, by that field: an input's label is its owner's input label.</summary>
        static readonly Dictionary<string, string> wired = new Dictionary<string, string> { { "label", "_inputLabel" } };

        static Object Wired(Component c, FieldInfo f)
        {
            var owner = c.transform.parent;
            if (owner == null || !wired.TryGetValue(f.Name, out var name)) return null;
            return owner.gameObject.components.Select(o => o.GetType().GetField(name, All)?.GetValue(o)).OfType<Object>().FirstOrDefault();
        }

        /// <summary>A component that needs another goes on the owner's first placeholder of that other kind, as a prefab puts
        /// a typewriter on the label that it types.</summary>
        static Object Beside(Component c, Type type, int depth)
        {
            var needs = type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>().Select(r => r.m_Type0).ToList();
            var other = needs.Count == 0 ? null : SerializedFields(c.GetType()).Select(f => f.GetValue(c)).OfType<Component>()
                .FirstOrDefault(o => o.gameObject.blank && o.transform.parent == c.transform && needs.Any(n => n.IsInstanceOfType(o)));
            return other == null || other.gameObject.components.Any(type.IsInstanceOfType) ? null : AddComponent(other.gameObject, type, depth);
        }

        static Object MakeBlank(Type type, string name, Transform parent, int depth)
        {
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters) return null;
            if (type == typeof(GameObject)) return Blank(name, parent);
            if (type == typeof(Transform)) return Blank(name, parent).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (parts.TryGetValue(type, out var part) && part != null && !part.destroyed && !parent.gameObject.asset) return part;
                var go = Blank(name, parent);
                return AddComponent(go, type, parts.ContainsKey(type) ? PlaceholderDepth : depth);
            }
            return BlankAsset(type, name);
        }

        /// <summary>A blank object standing for one that a scene or prefab would hold.</summary>
        public static GameObject Blank(string name, Transform parent)
        {
            var go = new GameObject(name) { blank = true };
            if (parent != null)
            {
                go.transform.parentValue = parent;
                parent.children.Add(go.transform);
                go.asset = parent.gameObject.asset;
            }
            return go;
        }

        /// <summary>A blank asset (texture, clip, material, prefab, ...) of the asked type.</summary>
        public static Object BlankAsset(Type type, string name)
        {
            if (type == typeof(Object) || type == typeof(GameObject)) return BlankPrefab(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                return AddComponent(BlankPrefab(name), type, PlaceholderDepth);
            }
            if (type.IsAbstract) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        static GameObject BlankPrefab(string name)
        {
            return new GameObject(name) { blank = true, asset = true };
        }

        // ---- destroy ----

        internal static void DestroyLater(Object obj, float delay)
        {
            if (doomed.Any(d => ReferenceEquals(d.obj, obj))) return;
            doomed.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = Tree(go).ToList();
                foreach (var b in ActiveBehaviours(go)) { Call(b, "OnDisable"); }
                foreach (var g in tree)
                    foreach (var c in g.components.ToList())
                    {
                        if (c is MonoBehaviour mb && awoken.Contains(c)) Call(mb, "OnDestroy");
                        Forget(c);
                    }
                foreach (var g in tree) g.destroyed = true;
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform takes its whole GameObject with it here. Unity refuses to
                // destroy a Transform component, logs an error and leaves the object in place.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b && b.isActiveAndEnabled) Call(b, "OnDisable");
                if (c is MonoBehaviour && awoken.Contains(c)) Call(c, "OnDestroy");
                c.gameObject?.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            awoken.Remove(c);
            if (c is Behaviour b) started.Remove(b);
            if (c is MonoBehaviour mb) { StopRoutinesOf(mb); invocations.RemoveAll(i => i.owner == mb); }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go) return CloneTree(go, parent, null);
            if (original is Component c)
            {
                var map = new Dictionary<object, object>();
                CloneTree(c.gameObject, parent, map);
                return (Object)map[c];
            }
            var asset = (Object)CopyFields(original, original.GetType(), new Dictionary<object, object>());
            asset.name = original.name + "(Clone)";
            return asset;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            map = map ?? new Dictionary<object, object>();
            var copies = new List<GameObject>();
            var root = ShellCopy(original, parent, map, copies);
            root.name = original.name + "(Clone)";
            // Fields are copied once every object of the tree has its twin, so references inside the
            // tree point at the copies.
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform))
                    CopyInto(src, (Component)pair.Value, map);
            foreach (var g in copies) if (parent == null || !parent.gameObject.asset) g.asset = false;
            if (root.activeInHierarchy)
                ActivationChanged(root, new List<Behaviour>());
            return root;
        }

        static GameObject ShellCopy(GameObject src, Transform parent, Dictionary<object, object> map, List<GameObject> copies)
        {
            var go = new GameObject(src.name) { blank = src.blank, asset = true, tag = src.tag, layer = src.layer };
            go.activeSelfValue = src.activeSelfValue;
            copies.Add(go);
            map[src] = go; map[src.transform] = go.transform;
            var t = go.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            if (parent != null) { t.parentValue = parent; parent.children.Add(t); }
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children) ShellCopy(child.gameObject, t, map, copies);
            return go;
        }

        /// <summary>
        /// As Unity's serializer does, a game script's copy gets its serialized fields and keeps the
        /// others as its constructor left them; the stand-ins' own components copy all their state.
        /// </summary>
        static void CopyInto(object src, object dst, Dictionary<object, object> map)
        {
            var serialized = new HashSet<FieldInfo>(SerializedFields(src.GetType()));
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.DeclaringType == typeof(Component) && f.Name == "owner") continue;
                    if (t.Assembly != typeof(Engine).Assembly && !serialized.Contains(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            ((Object)dst).name = ((Object)src).name;
        }

        static object CopyFields(object src, Type type, Dictionary<object, object> map)
        {
            var dst = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[src] = dst;
            // An asset's copy gets every instance field, private and non-serialized ones too, and
            // no constructor or field initializer of its type runs. Unity's Instantiate of such an
            // asset carries over only the serialized fields.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                    if (!f.IsStatic) f.SetValue(dst, f.DeclaringType == typeof(Object) ? f.GetValue(src) : CopyValue(f.GetValue(src), map));
            return dst;
        }

        /// <summary>Objects of the tree map to their copies, other engine objects stay shared, plain data is copied deep.</summary>
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object || v is Delegate || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Type || v is MemberInfo) return v;
            var type = v.GetType();
            if (type.IsValueType) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[v] = copy;
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable) && type.Namespace?.StartsWith("System") != true)
                return CopyFields(v, type, map);
            // A class that Unity does not serialize, such as a Dictionary or a class without the
            // Serializable attribute, is handed over as it is. A public field of that type
            // therefore leaves the copy sharing the original's instance. Unity instead leaves the
            // copy's field at its own initial value.
            return v;
        }
    }
}
