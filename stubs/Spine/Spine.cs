// Stand-in for the Spine runtime and its Unity part (Spine, Spine.Unity): skeletons keep the skin
// and track animations that the code sets. Skeleton data is blank: asked for a
// skin, animation, slot, bone or attachment by name, it has a blank one (animations of zero
// length), so a track that does not loop completes on the next frame and its queued entry follows.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
    public sealed class Animation
    {
        public Animation(string name, float duration) { Name = name; Duration = duration; }
        public string Name { get; }
        public float Duration { get; }
    }

    public sealed class Bone { }

    public class Attachment { }

    public sealed class SlotData
    {
        public SlotData(int index, string name) { Index = index; Name = name; }
        public int Index { get; }
        public string Name { get; }
    }

    public sealed class Slot
    {
        public Slot(SlotData data) { Data = data; }
        public SlotData Data { get; }
    }

    public class Skin
    {
        readonly Dictionary<(int slot, string name), Attachment> attachments = new Dictionary<(int, string), Attachment>();
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public void AddAttachment(int slotIndex, string name, Attachment attachment) { attachments[(slotIndex, name)] = attachment; }
        public Attachment GetAttachment(int slotIndex, string name) { return attachments.TryGetValue((slotIndex, name), out var a) ? a : null; }
        public void Append(Skin skin)
        {
            foreach (var pair in skin.attachments) attachments[pair.Key] = pair.Value;
        }
    }

    /// <summary>Blank data: it has whatever it is asked for by name.</summary>
    public sealed class SkeletonData
    {
        readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();
        readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        public Skin FindSkin(string skinName)
        {
            // A missing skin is made blank and kept here; Spine's FindSkin gives null instead.
            if (!skins.TryGetValue(skinName, out var s)) skins[skinName] = s = new Skin(skinName);
            return s;
        }
        public Animation FindAnimation(string animationName)
        {
            // A missing animation is made here with zero length; Spine's FindAnimation gives null.
            if (!animations.TryGetValue(animationName, out var a)) animations[animationName] = a = new Animation(animationName, 0f);
            return a;
        }
    }

    public sealed class Skeleton
    {
        readonly Dictionary<string, Bone> bones = new Dictionary<string, Bone>();
        public Skeleton(SkeletonData data) { Data = data; }
        public SkeletonData Data { get; }
        public readonly List<Slot> slots = new List<Slot>();
        public Skin Skin { get; private set; }
        public float a = 1f;

        public void SetSkin(string skinName) { SetSkin(Data.FindSkin(skinName)); }
        public void SetSkin(Skin newSkin) { Skin = newSkin; }

        public int FindSlotIndex(string slotName) { return FindSlot(slotName).Data.Index; }
        public Slot FindSlot(string slotName)
        {
            var slot = slots.FirstOrDefault(s => s.Data.Name == slotName);
            // A missing slot is added at the next index; Spine gives null, and -1 from
            // FindSlotIndex.
            if (slot == null) slots.Add(slot = new Slot(new SlotData(slots.Count, slotName)));
            return slot;
        }
        public Bone FindBone(string boneName)
        {
            // Spine's FindBone gives null for a missing bone.
            if (!bones.TryGetValue(boneName, out var b)) bones[boneName] = b = new Bone();
            return b;
        }

        /// <summary>The attachment of the current skin, else a blank one.</summary>
        public Attachment GetAttachment(string slotName, string attachmentName)
        {
            // Spine gives null for an attachment it cannot find; this stub makes a blank one.
            return Skin?.GetAttachment(FindSlotIndex(slotName), attachmentName) ?? new Attachment();
        }
        /// <summary>
        /// Empty body; Spine sets the attachment and throws on a missing slot or attachment.
        /// </summary>
        public void SetAttachment(string slotName, string attachmentName) { }
        public void SetSlotsToSetupPose() { }
        public void SetToSetupPose() { SetSlotsToSetupPose(); }
    }

    public sealed class TrackEntry
    {
        internal TrackEntry(Animation animation, bool loop) { Animation = animation; Loop = loop; }
        public Animation Animation { get; }
        public bool Loop { get; }
        internal TrackEntry next;
        internal float startedAt;
        internal int startedFrame;
    }

    /// <summary>Tracks of entries: the current one, and those queued after it.</summary>
    public sealed class AnimationState
    {
        readonly SkeletonData data;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();
        public AnimationState(SkeletonData data) { this.data = data; }

        public TrackEntry GetCurrent(int trackIndex) { return tracks.TryGetValue(trackIndex, out var e) ? e : null; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(data.FindAnimation(animationName), loop);
            Begin(entry);
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>
        /// The delay is ignored here; in Spine it sets when the queued entry starts.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var current = GetCurrent(trackIndex);
            if (current == null) return SetAnimation(trackIndex, animationName, loop);
            var entry = new TrackEntry(data.FindAnimation(animationName), loop);
            while (current.next != null) current = current.next;
            current.next = entry;
            return entry;
        }

        public void ClearTrack(int trackIndex) { tracks.Remove(trackIndex); }
        public void ClearTracks() { tracks.Clear(); }
        /// <summary>
        /// Empty body; Spine poses the skeleton from its tracks here.
        /// </summary>
        public bool Apply(Skeleton skeleton) { return true; }

        static void Begin(TrackEntry entry)
        {
            entry.startedAt = Time.time;
            entry.startedFrame = Time.frameCount;
        }

        /// <summary>An entry that does not loop completes once its length has passed (a blank one on the next frame); the queued entry takes its place.</summary>
        internal void Update()
        {
            foreach (var index in tracks.Keys.ToList())
            {
                var entry = tracks[index];
                if (entry.Loop || entry.next == null || Time.frameCount <= entry.startedFrame) continue;
                if (Time.time - entry.startedAt < entry.Animation.Duration) continue;
                Begin(entry.next);
                tracks[index] = entry.next;
            }
        }
    }
}

namespace Spine.Unity
{
    public class AtlasAsset : ScriptableObject
    {
        public Material[] materials = { new Material(Shader.Find("Spine/Skeleton")) };
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets = { new AtlasAsset() };
        SkeletonData data;
        internal SkeletonData Data { get { return data ?? (data = new SkeletonData()); } }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        Skeleton skeletonValue;

        public SkeletonDataAsset SkeletonDataAsset
        {
            get { if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>(); return skeletonDataAsset; }
        }
        public Skeleton skeleton
        {
            get { if (skeletonValue == null) skeletonValue = new Skeleton(SkeletonDataAsset.Data); return skeletonValue; }
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        AnimationState state;
        public AnimationState AnimationState
        {
            get { if (state == null) state = new AnimationState(skeleton.Data); return state; }
        }

        void Update() { state?.Update(); }
    }

    /// <summary>Keeps the skeleton that it follows.</summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer SkeletonRenderer { get; set; }
        public bool SetBone(string name)
        {
            // True whenever a renderer is set, since FindBone here never gives null; Spine returns
            // false for a missing bone.
            return SkeletonRenderer != null && SkeletonRenderer.skeleton.FindBone(name) != null;
        }
    }
}

namespace Spine.Unity.Modules.AttachmentTools { internal static class NamespaceMarker { } }
