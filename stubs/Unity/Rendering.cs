// Stand-in for the Unity engine's rendering, audio and animation types (Camera, Material, Shader,
// Texture, RenderTexture, Graphics, SystemInfo, renderers, colliders, ParticleSystem, AudioSource,
// Animator, AnimationCurve, Playables): nothing is drawn or heard; each keeps what the code sets
// and reads back. Blank clips have zero length, so a played state or sound ends on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera; a scene always has one, so a blank one stands in when none is there.</summary>
        public static Camera main
        {
            get
            {
                var found = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
                if (found != null) return found;
                var go = Engine.Blank("Main Camera", null);
                go.tag = "MainCamera";
                return go.AddComponent<Camera>();
            }
        }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;

        /// <summary>An orthographic camera whose view spans the screen: the world point's offset from the camera, in pixels from the bottom left.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var offset = position - transform.position;
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            return new Vector3(Screen.width / 2f + offset.x * pixelsPerUnit, Screen.height / 2f + offset.y * pixelsPerUnit, offset.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            return transform.position + new Vector3((position.x - Screen.width / 2f) * unitsPerPixel, (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>The game's shaders all ship with it: each name gives one shader.</summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        Material() { }
        public Shader shader { get; set; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetVector(string name, Vector2 value) { values[name] = new Vector4(value.x, value.y, 0, 0); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public class Texture2D : Texture
    {
        Texture2D() { }
    }

    public class RenderTexture : Texture { }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects { get { return true; } }
        public static string graphicsDeviceVersion { get { return "Stand-in renderer"; } }
        /// <summary>A fixed id for this machine, as a device keeps one.</summary>
        public static string deviceUniqueIdentifier { get; set; } = "standin-device-0001";
    }

    public class Renderer : Component
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
    }

    public class Collider : Component { }
    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }
    public class Collider2D : Behaviour { }
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public bool UnloadAudioData() { return true; }
    }

    /// <summary>Keeps the clip, volume and playing flag; a clip that does not loop stops once its length has passed (a blank one on the next frame).</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        bool playing;
        float startedAt;
        int startedFrame;
        /// <summary>Every clip played once through PlayOneShot, newest last.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying
        {
            get
            {
                if (playing && !loop && Time.frameCount > startedFrame && Time.time - startedAt >= (clip ? clip.length : 0f)) playing = false;
                return playing;
            }
        }
        public void Play() { playing = clip; startedAt = Time.time; startedFrame = Time.frameCount; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip) { oneShots.Add(clip); }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>
    /// The clips of a controller. A blank controller stands for one that a prefab would hold: asked
    /// with First for a clip by name, it has a blank clip of that name.
    /// </summary>
    public sealed class AnimationClipList : IEnumerable<AnimationClip>
    {
        internal readonly List<AnimationClip> clips = new List<AnimationClip>();
        public IEnumerator<AnimationClip> GetEnumerator() { return clips.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public AnimationClip First(Expression<Func<AnimationClip, bool>> predicate)
        {
            var match = predicate.Compile();
            var found = clips.FirstOrDefault(match);
            if (found != null) return found;
            var name = AskedName(predicate);
            if (name == null) return clips.First(match);
            return Named(name);
        }

        internal AnimationClip Named(string name)
        {
            var clip = clips.FirstOrDefault(c => c.name == name);
            if (clip == null) clips.Add(clip = new AnimationClip { name = name });
            return clip;
        }

        /// <summary>The name in a predicate of the form x => x.name == value.</summary>
        static string AskedName(Expression<Func<AnimationClip, bool>> predicate)
        {
            if (!(predicate.Body is BinaryExpression eq) || eq.NodeType != ExpressionType.Equal) return null;
            Expression other = IsName(eq.Left) ? eq.Right : IsName(eq.Right) ? eq.Left : null;
            if (other == null) return null;
            return Expression.Lambda<Func<string>>(Expression.Convert(other, typeof(string))).Compile()();
        }
        static bool IsName(Expression e) { return e is MemberExpression m && m.Member.Name == "name" && m.Expression is ParameterExpression; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClipList animationClips { get; } = new AnimationClipList();
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return state == name; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    /// <summary>Keeps the state played; the state's clip comes from the controller by name, so a blank one ends on the next frame.
    /// The menu popup's out clip ends with the popup switched off, as the game's clip does; the popup holds a blank animator as its child.</summary>
    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();
        public string currentState { get; private set; }
        float startedAt;
        int startedFrame;

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName;
            startedAt = Time.time;
            startedFrame = Time.frameCount;
            if (stateName == "Popup_Menu_out")
                Engine.WaitFor(() => currentState != stateName || GetCurrentAnimatorStateInfo(0).normalizedTime >= 1,
                    () => { if (currentState == stateName) transform.parent.gameObject.SetActive(false); });
        }

        AnimationClip CurrentClip { get { return currentState == null ? null : runtimeAnimatorController.animationClips.Named(currentState); } }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = CurrentClip;
            float length = clip ? clip.length : 0f;
            float elapsed = Time.time - startedAt;
            float normalized = length > 0 ? elapsed / length : Time.frameCount > startedFrame ? 1f : 0f;
            return new AnimatorStateInfo { state = currentState, length = length, normalizedTime = currentState == null ? 1f : normalized };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = CurrentClip;
            return clip ? new[] { new AnimatorClipInfo { clip = clip } } : new AnimatorClipInfo[0];
        }
    }

    internal struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>A curve through its keys, straight between them.</summary>
    public class AnimationCurve
    {
        readonly List<Keyframe> keys = new List<Keyframe>();
        public int AddKey(float time, float value)
        {
            keys.Add(new Keyframe(time, value));
            keys.Sort((a, b) => a.time.CompareTo(b.time));
            return keys.FindIndex(k => k.time == time);
        }
        public float Evaluate(float time)
        {
            if (keys.Count == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Count; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Count - 1].value;
        }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableBehaviour { }
}

// Namespaces that src imports and takes nothing from.
namespace UnityEngine.Timeline { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
namespace UnityEngine.UI { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>
        /// Hooks a plug-in stand-in's per-frame handler unless it is hooked already. Reset unhooks
        /// every handler, so true tells the stand-in that its state from before is stale.
        /// </summary>
        internal static bool Hook(Action handler)
        {
            if (Ticked != null && Ticked.GetInvocationList().Contains(handler)) return false;
            Ticked += handler;
            return true;
        }
    }
}
