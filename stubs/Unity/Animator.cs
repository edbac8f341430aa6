// Stand-in for the Unity engine's Animator and its controller and clips: keeps the state played and
// when; a state's clip comes from the controller by name, and a missing or blank clip has zero
// length, so the state ends on the next frame.
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) { return this.name == name; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();
        /// <summary>The state last played, null before any.</summary>
        public string stateName { get; private set; }
        float playedAt;
        int playedFrame = -1;

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            this.stateName = stateName;
            playedAt = Time.time;
            playedFrame = Time.frameCount;
        }

        AnimationClip CurrentClip()
        {
            return runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = CurrentClip();
            float length = clip != null ? clip.length : 0f;
            float t = length > 0f ? (Time.time - playedAt) / length : Time.frameCount > playedFrame ? 1f : 0f;
            return new AnimatorStateInfo { name = stateName, normalizedTime = t, length = length };
        }

        /// <summary>The clip of the state playing; a blank one of the state's name if the controller lacks it.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (stateName == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = CurrentClip() ?? new AnimationClip { name = stateName } } };
        }
    }
}
