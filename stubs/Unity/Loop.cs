// Stand-in for the Unity engine's frame loop: Start, FixedUpdate (once a frame), Update, coroutines, Invoke, LateUpdate, the
// end of frame, the continuations of awaited tasks, deferred Destroy and scene activation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Routine routine;
        internal Coroutine(Routine routine) { this.routine = routine; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress here is a fixed 0.9 until the operation is done, then 1. Unity's progress
        /// climbs from 0 as the work goes on.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0.9f; } }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after Complete has already run is never called in this stub. Unity calls
        /// a handler added to an already completed operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    internal sealed class Routine
    {
        public MonoBehaviour owner;
        public string method;
        public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        public object waitingOn;
        public float resumeAt;
        public bool endOfFrame;
        public bool done;
        public readonly Coroutine handle;
        public Routine() { handle = new Coroutine(this); }
    }

    internal sealed class Invocation
    {
        public MonoBehaviour owner;
        public string method;
        public float at;
    }

    public static partial class Engine
    {
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e, string method = null)
        {
            var r = new Routine { owner = owner, method = method };
            if (e == null) { r.done = true; return r.handle; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                r.done = true;
                return r.handle;
            }
            r.stack.Push(e);
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object which)
        {
            foreach (var r in routines.Where(r => r.owner == owner).ToList())
                if (which is Coroutine c && c.routine == r || which is IEnumerator e && r.stack.Contains(e) || which is string s && r.method == s)
                    r.done = true;
        }
        static void StopRoutinesOf(Behaviour b) { foreach (var r in routines.Where(r => r.owner == b)) r.done = true; }

        static bool Ready(Routine r)
        {
            switch (r.waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= r.resumeAt;
                case Coroutine c: return c.routine.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Runs the routine to its next yield.</summary>
        static void Advance(Routine r)
        {
            r.waitingOn = null; r.endOfFrame = false;
            while (!r.done && r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); r.done = true; break; }
                if (r.done) break;
                if (!more) { r.stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case WaitForSeconds w: r.waitingOn = w; r.resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: r.endOfFrame = true; return;
                    case IEnumerator nested: r.stack.Push(nested); continue;
                    case Coroutine c: r.waitingOn = c; return;
                    case AsyncOperation op: r.waitingOn = op; return;
                    default: return;
                }
            }
            r.done = true;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invocations.Add(new Invocation { owner = owner, method = method, at = Time.time + delay });
        }

        static List<Behaviour> LiveBehaviours()
        {
            return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>())
                .Where(b => b.enabledValue && !b.destroyed).ToList();
        }

        /// <summary>Plays one frame.</summary>
        public static void Step()
        {
            Time.Advance();
            Input.BeginFrame();

            foreach (var b in LiveBehaviours())
                if (!started.Contains(b) && b.isActiveAndEnabled) { started.Add(b); Call(b, "Start"); }
            foreach (var b in LiveBehaviours())
                if (started.Contains(b) && b.isActiveAndEnabled) Call(b, "FixedUpdate");
            foreach (var b in LiveBehaviours())
                if (started.Contains(b) && b.isActiveAndEnabled) Call(b, "Update");

            foreach (var r in routines.ToList())
                if (!r.done && !r.endOfFrame && Ready(r)) Advance(r);
            foreach (var i in invocations.ToList())
            {
                if (i.at > Time.time || !invocations.Contains(i)) continue;
                invocations.Remove(i);
                if (i.owner && i.owner.isActiveAndEnabled) Invoke(i.owner, i.method);
            }
            Ticked?.Invoke();
            RunWaits();
            RunPosted();

            foreach (var b in LiveBehaviours())
                if (started.Contains(b) && b.isActiveAndEnabled) Call(b, "LateUpdate");

            foreach (var r in routines.ToList())
                if (!r.done && r.endOfFrame) Advance(r);
            routines.RemoveAll(r => r.done);

            foreach (var d in doomed.Where(d => d.at <= Time.time).ToList())
            {
                doomed.Remove(d);
                DestroyNow(d.obj);
            }
            SceneManager.FinishLoads();
            RunPosted();
        }

        /// <summary>What Unity does as the player closes: OnApplicationQuit to every active behaviour.</summary>
        public static void Quit()
        {
            foreach (var b in LiveBehaviours()) Call(b, "OnApplicationQuit");
        }

        static void RunWaits()
        {
            foreach (var w in waits.ToList())
            {
                bool done;
                try { done = w.done(); } catch (Exception ex) { Debug.LogException(ex); done = true; }
                if (!done) continue;
                waits.Remove(w);
                try { w.then(); } catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        static void RunPosted()
        {
            int n = posted.Count;
            while (n-- > 0 && posted.TryDequeue(out var p))
            {
                try { p.cb(p.state); } catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }
}
