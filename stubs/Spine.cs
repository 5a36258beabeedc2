// Stand-in for the Spine runtime (Spine and Spine.Unity). Spine data is not shipped: a skeleton
// knows a nominal set of animations (idle, walk, attack, hit, death) and any other asked of it, each
// one second long; the animation state keeps the current animation per track and raises Complete
// when it ends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class ExposedList<T>
    {
        readonly List<T> m_list = new List<T>();
        public int Count => m_list.Count;
        public T[] Items => m_list.ToArray();
        public void Add(T item) => m_list.Add(item);
    }

    public class Animation
    {
        public Animation(string name, float duration) { Name = name; this.duration = duration; }
        public string Name { get; }
        public string name => Name;
        public float duration;
        public float Duration => duration;
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1f;
        internal int m_completed;
        public override string ToString() => Animation?.Name;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Start, End, Complete;
        public float TimeScale { get; set; } = 1f;
        readonly SkeletonData m_data;
        readonly Dictionary<int, TrackEntry> m_tracks = new Dictionary<int, TrackEntry>();
        readonly Dictionary<int, Queue<TrackEntry>> m_queue = new Dictionary<int, Queue<TrackEntry>>();

        public AnimationState(SkeletonData data) { m_data = data; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var e = new TrackEntry { Animation = m_data.FindAnimation(animationName), TrackIndex = trackIndex, Loop = loop };
            if (m_tracks.TryGetValue(trackIndex, out var old)) End?.Invoke(old);
            m_queue.Remove(trackIndex);
            m_tracks[trackIndex] = e;
            Start?.Invoke(e);
            return e;
        }
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            if (!m_tracks.ContainsKey(trackIndex)) return SetAnimation(trackIndex, animationName, loop);
            var e = new TrackEntry { Animation = m_data.FindAnimation(animationName), TrackIndex = trackIndex, Loop = loop, Delay = delay };
            if (!m_queue.TryGetValue(trackIndex, out var q)) m_queue[trackIndex] = q = new Queue<TrackEntry>();
            q.Enqueue(e);
            return e;
        }
        public TrackEntry GetCurrent(int trackIndex) => m_tracks.TryGetValue(trackIndex, out var e) ? e : null;

        public void Update(float delta)
        {
            foreach (var (index, e) in m_tracks.ToList())
            {
                e.TrackTime += delta * TimeScale * e.TimeScale;
                float d = Math.Max(e.Animation.duration, 1e-3f);
                int done = (int)(e.TrackTime / d);
                if (done > e.m_completed && (e.Loop || e.m_completed == 0))
                {
                    e.m_completed = e.Loop ? done : 1;
                    Complete?.Invoke(e);
                }
                if (m_queue.TryGetValue(index, out var q) && q.Count > 0 && m_tracks.TryGetValue(index, out var cur) && cur == e)
                {
                    var next = q.Peek();
                    // There is no mixing. A positive delay counts from the start of the current
                    // entry, as in Spine, but a zero or negative one waits one full pass of it (1
                    // for these animations) instead of being offset from its end.
                    float startAt = next.Delay > 0 ? next.Delay : d;
                    if (e.TrackTime >= startAt)
                    {
                        q.Dequeue();
                        End?.Invoke(e);
                        m_tracks[index] = next;
                        Start?.Invoke(next);
                    }
                }
            }
        }
    }

    public class Attachment { public Attachment(string name) { Name = name; } public string Name { get; } }
    public class MeshAttachment : Attachment
    {
        public MeshAttachment(string name) : base(name) { }
        public string Path { get; set; }
        public float r = 1, g = 1, b = 1, a = 1;
        public bool InheritDeform { get; set; }
        public MeshAttachment ParentMesh { get; set; }
        public object RendererObject { get; set; }
        public float RegionU { get; set; }
        public float RegionV { get; set; }
        public float RegionU2 { get; set; }
        public float RegionV2 { get; set; }
        public bool RegionRotate { get; set; }
        public float regionOffsetX, regionOffsetY, regionWidth, regionHeight, regionOriginalWidth, regionOriginalHeight;
        /// <summary>
        /// Does nothing, unlike Spine, which computes the mesh's UVs from the region values.
        /// </summary>
        public void UpdateUVs() { }
    }
    public class Slot { public Attachment Attachment { get; set; } public string name { get; internal set; } }
    public class Skin
    {
        public string Name { get; }
        public Skin(string name) { Name = name; }
        /// <summary>
        /// Always returns a new Attachment with the asked name; Spine gives null when the skin has
        /// nothing for that slot and name.
        /// </summary>
        public Attachment GetAttachment(int slotIndex, string name) => new Attachment(name);
    }
    public class AtlasRegion
    {
        public string name;
        public float u, v, u2, v2, offsetX, offsetY;
        public bool rotate;
        public int width, height, originalWidth, originalHeight;
    }
    /// <summary>
    /// Never null: an unknown name gets a region with only its name set and zero sizes and
    /// coordinates, where Spine returns null.
    /// </summary>
    public class Atlas { public AtlasRegion FindRegion(string name) => new AtlasRegion { name = name }; }

    public class SkeletonData
    {
        public string Name { get; }
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public Skin DefaultSkin { get; } = new Skin("default");
        public SkeletonData(string name) { Name = name; foreach (var a in new[] { "idle", "walk", "attack", "hit", "death" }) FindAnimation(a); }
        /// <summary>Any name is an animation of the stand-in skeleton, one second long.</summary>
        public Animation FindAnimation(string animationName)
        {
            var a = Animations.Items.FirstOrDefault(x => x.Name == animationName);
            if (a == null) Animations.Add(a = new Animation(animationName, 1f));
            return a;
        }
        /// <summary>
        /// Never null: every call makes a fresh skin, where Spine returns null for an unknown name.
        /// </summary>
        public Skin FindSkin(string skinName) => new Skin(skinName);
    }

    public class Skeleton
    {
        readonly List<Slot> m_slots = new List<Slot>();
        public SkeletonData data { get; }
        public SkeletonData Data => data;
        public Color color = Color.white;
        public Skeleton(SkeletonData data) { this.data = data; }
        /// <summary>
        /// A slot is created on first request, so FindSlot never gives null and FindSlotIndex never
        /// gives -1, unlike Spine.
        /// </summary>
        public Slot FindSlot(string slotName) { var s = m_slots.FirstOrDefault(x => x.name == slotName); if (s == null) m_slots.Add(s = new Slot { name = slotName }); return s; }
        public int FindSlotIndex(string slotName) { FindSlot(slotName); return m_slots.FindIndex(x => x.name == slotName); }
        public void SetColor(Color c) => color = c;
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : UnityEngine.Object
    {
        [NonSerialized] SkeletonData m_data;
        public SkeletonData GetSkeletonData(bool quiet) => m_data ??= new SkeletonData(name);
    }
    public class AtlasAsset : UnityEngine.Object { public Atlas GetAtlas() => new Atlas(); }

    /// <summary>A world-space skeleton: its state advances with the frames.</summary>
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool loop;
        public float timeScale = 1f;
        [NonSerialized] Spine.AnimationState m_state;
        [NonSerialized] Skeleton m_skeleton;
        SkeletonData Data => (skeletonDataAsset ??= new SkeletonDataAsset { name = name }).GetSkeletonData(true);
        public Spine.AnimationState state => m_state ??= new Spine.AnimationState(Data);
        public Spine.AnimationState AnimationState => state;
        public Skeleton skeleton => m_skeleton ??= new Skeleton(Data);
        public Skeleton Skeleton => skeleton;
        public void Initialize(bool overwrite) { if (overwrite) { m_state = null; m_skeleton = null; } }
        void Update() => m_state?.Update(Time.deltaTime * timeScale);
    }

    /// <summary>A UI skeleton: its state advances with the frames.</summary>
    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1f;
        [NonSerialized] Spine.AnimationState m_state;
        [NonSerialized] Skeleton m_skeleton;
        public SkeletonData SkeletonData => (skeletonDataAsset ??= new SkeletonDataAsset { name = name }).GetSkeletonData(true);
        public Spine.AnimationState AnimationState => m_state ??= new Spine.AnimationState(SkeletonData);
        public Skeleton Skeleton => m_skeleton ??= new Skeleton(SkeletonData);
        public void Initialize(bool overwrite) { if (overwrite) { m_state = null; m_skeleton = null; } }
        void Update() => m_state?.Update(Time.deltaTime * timeScale);
    }

    [AttributeUsage(AttributeTargets.Field)] public class SpineSlot : PropertyAttribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SpineSkin : PropertyAttribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SpineAtlasRegion : PropertyAttribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAttachment : PropertyAttribute
    {
        public SpineAttachment(bool currentSkinOnly = true, bool returnAttachmentPath = false, bool placeholdersOnly = false, string slotField = "") { }
    }
}

namespace Spine.Unity.Modules.AttachmentTools
{
    /// <summary>The namespace is imported by a sample script; nothing in it is used.</summary>
    internal static class NamespaceMarker { }
}
