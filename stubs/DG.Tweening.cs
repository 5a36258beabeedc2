// Stand-in for DOTween (DG.Tweening): tweens really move their targets over the stand-in engine's
// frames, with delay, ease, loops, ids, time scale, callbacks and sequences. A tween whose target is
// destroyed is killed (safe mode).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
    public enum PathType { Linear, CatmullRom }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public struct Color2
    {
        public Color ca, cb;
        public Color2(Color ca, Color cb) { this.ca = ca; this.cb = cb; }
    }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        internal object target;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, unscaled, autoKill = true, started, killed, complete, inSequence;
        internal float elapsed;
        internal TweenCallback onComplete, onUpdate, onStart, onKill;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        public float ElapsedPercentage(bool includeLoops = true)
        {
            float pos = Math.Max(0, elapsed - delay);
            if (includeLoops) return loops < 0 ? 0 : FullDuration <= 0 ? 1 : Math.Min(1, pos / FullDuration);
            return duration <= 0 ? 1 : (pos % duration) / duration;
        }
        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && loops >= 0) Goto(FullDuration);
            killed = true;
            onKill?.Invoke();
        }
        public void Complete() => Kill(true);

        /// <summary>Moves to a position (seconds after the delay), running the callbacks it passes.</summary>
        internal void Goto(float pos)
        {
            if (killed) return;
            if (!started) { started = true; Begin(); onStart?.Invoke(); if (killed) return; }
            bool done = loops >= 0 && pos >= FullDuration;
            if (done) pos = FullDuration;
            int loop = duration <= 0 ? Math.Max(loops - 1, 0) : (int)(pos / duration);
            float t = duration <= 0 ? 1 : (pos - loop * duration) / duration;
            if (done && duration > 0) { loop = loops - 1; t = 1; }
            bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
            Apply(Eval(ease, back ? 1 - t : t), loopType == LoopType.Incremental ? loop : 0);
            onUpdate?.Invoke();
            if (done && !complete)
            {
                complete = true;
                onComplete?.Invoke();
                if (autoKill) Kill();
            }
        }

        internal virtual void Begin() { }
        internal abstract void Apply(float t, int loop);
        internal bool TargetGone => target is UnityEngine.Object o && !o;

        internal static float Eval(Ease e, float t)
        {
            const float s = 1.70158f;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1; return u * u * u + 1; }
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: { float u = t - 1; return u * u * ((s + 1) * u + s) + 1; }
                case Ease.InOutBack: return t < 0.5f ? 2 * t * t * ((s * 1.525f + 1) * 2 * t - s * 1.525f) : 1 + 2 * (t - 1) * (t - 1) * ((s * 1.525f + 1) * 2 * (t - 1) + s * 1.525f);
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Action m_begin;
        readonly Action<float, int> m_apply;
        internal Tweener(object target, float duration, Action begin, Action<float, int> apply)
        {
            this.target = target; this.duration = duration; m_begin = begin; m_apply = apply;
        }
        internal override void Begin() => m_begin?.Invoke();
        internal override void Apply(float t, int loop) => m_apply(t, loop);
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween)> m_items = new List<(float, Tween)>();
        internal Sequence() { ease = Ease.Linear; }
        internal void Add(float at, Tween t)
        {
            t.inSequence = true;
            m_items.Add((at, t));
            duration = Math.Max(duration, at + t.delay + t.FullDuration);
        }
        internal override void Apply(float t, int loop)
        {
            float pos = t * duration;
            foreach (var (at, tw) in m_items)
                if (pos >= at && !tw.killed && !tw.complete) tw.Goto(pos - at - tw.delay < 0 ? 0 : pos - at - tw.delay);
        }
    }

    public static class DOTween
    {
        public static float timeScale = 1f;
        static readonly List<Tween> s_tweens = new List<Tween>();
        static int s_hooked = -1;

        internal static T Add<T>(T t) where T : Tween
        {
            if (s_hooked != Engine.Generation)
            {
                s_hooked = Engine.Generation;
                s_tweens.Clear();
                timeScale = 1f;
                Engine.OnUpdate += Update;
            }
            s_tweens.Add(t);
            return t;
        }

        static void Update()
        {
            foreach (var t in s_tweens.ToArray())
            {
                if (t.inSequence) { s_tweens.Remove(t); continue; }
                if (!t.killed && t.TargetGone) t.killed = true;
                if (t.killed) { s_tweens.Remove(t); continue; }
                float dt = (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale * timeScale;
                t.elapsed += dt;
                if (t.elapsed >= t.delay) t.Goto(t.elapsed - t.delay);
                if (t.killed) s_tweens.Remove(t);
            }
        }

        /// <summary>
        /// Every argument is ignored: nothing is pooled or recycled, the log setting changes
        /// nothing, and safe mode is always on whatever useSafeMode says.
        /// </summary>
        public static void Init(bool recycleAllByDefault = false, bool useSafeMode = true, LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly) { }
        /// <summary>
        /// The destroy argument is ignored. Every tween is killed, which runs its onKill, and the
        /// count is returned.
        /// </summary>
        public static int Clear(bool destroy = false) { int n = s_tweens.Count; foreach (var t in s_tweens.ToArray()) t.Kill(); s_tweens.Clear(); return n; }
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in s_tweens.ToArray())
                if (!t.killed && (Equals(t.id, targetOrId) || Equals(t.target, targetOrId))) { t.Kill(complete); n++; }
            return n;
        }
        /// <summary>The live tweens with the id, or null when there are none, as DOTween answers.</summary>
        public static List<Tween> TweensById(object id, bool playingOnly = false)
        {
            var found = s_tweens.Where(t => !t.killed && Equals(t.id, id) && (!playingOnly || !t.complete)).ToList();
            return found.Count > 0 ? found : null;
        }
        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            Tweener tw = null;
            tw = new Tweener(null, duration, () => start = getter(),
                (t, loop) => setter(start + ((tw.relative ? start + endValue : endValue) - start) * (t + loop)));
            return Add(tw);
        }
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => To(() => (float)getter(), v => setter((int)Math.Round(v)), endValue, duration);
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener(null, 0, null, (a, b) => { }) { delay = delay, unscaled = ignoreTimeScale, ease = Ease.Linear };
            t.onComplete = callback;
            return DOTween.Add(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.duration, t); return s; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vec(Transform tr, float dur, Func<Vector3> get, Action<Vector3> set, Vector3 end, Func<Vector3, Vector3, float, int, Vector3> eval = null)
        {
            Vector3 start = default;
            Tweener tw = null;
            tw = new Tweener(tr, dur, () => start = get(), (t, loop) =>
            {
                Vector3 to = tw.relative ? start + end : end;
                set(eval != null ? eval(start, to, t, loop) : start + (to - start) * (t + loop));
            });
            return DOTween.Add(tw);
        }

        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false)
            => Vec(tr, duration, () => tr.localPosition, v => tr.localPosition = v, endValue);
        public static Tweener DOLocalMoveY(this Transform tr, float endValue, float duration, bool snapping = false)
            => Vec(tr, duration, () => tr.localPosition, v => tr.localPosition = new Vector3(tr.localPosition.x, v.y, tr.localPosition.z), new Vector3(0, endValue, 0),
                (s, e, t, l) => new Vector3(0, s.y + (e.y - s.y) * (t + l), 0));
        public static Tweener DOScale(this Transform tr, float endValue, float duration)
            => Vec(tr, duration, () => tr.localScale, v => tr.localScale = v, new Vector3(endValue, endValue, endValue));
        public static Tweener DOScaleX(this Transform tr, float endValue, float duration)
            => Vec(tr, duration, () => tr.localScale, v => tr.localScale = new Vector3(v.x, tr.localScale.y, tr.localScale.z), new Vector3(endValue, 0, 0),
                (s, e, t, l) => new Vector3(s.x + (e.x - s.x) * (t + l), 0, 0));
        public static Tweener DOScaleY(this Transform tr, float endValue, float duration)
            => Vec(tr, duration, () => tr.localScale, v => tr.localScale = new Vector3(tr.localScale.x, v.y, tr.localScale.z), new Vector3(0, endValue, 0),
                (s, e, t, l) => new Vector3(0, s.y + (e.y - s.y) * (t + l), 0));
        public static Tweener DORotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Vec(tr, duration, () => tr.eulerAngles, v => tr.eulerAngles = v, endValue,
                (s, e, t, l) => mode == RotateMode.Fast ? new Vector3(LerpAngle(s.x, e.x, t), LerpAngle(s.y, e.y, t), LerpAngle(s.z, e.z, t)) : s + (e - s) * (t + l));
        static float LerpAngle(float a, float b, float t) { float d = ((b - a) % 360 + 540) % 360 - 180; return a + d * t; }

        /// <summary>
        /// Returns one Tweener rather than the Sequence DOTween returns, and snapping is ignored.
        /// The lift 4·jumpPower·u·(1−u) peaks at jumpPower halfway through each hop, so two jumps
        /// peak at t 0.25 and 0.75 and the object lands on endValue at t 1.
        /// </summary>
        public static Tweener DOLocalJump(this Transform tr, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
            => Vec(tr, duration, () => tr.localPosition, v => tr.localPosition = v, endValue, (s, e, t, l) =>
            {
                float u = t * Math.Max(numJumps, 1); u -= (float)Math.Floor(u);
                if (t >= 1) u = 0;
                return s + (e - s) * t + new Vector3(0, 4 * jumpPower * u * (1 - u), 0);
            });

        /// <summary>
        /// vibrato, randomness and snapping are ignored, unlike DOTween, where vibrato sets how
        /// often it shakes. Each frame picks a new random x and y offset within ±strength,
        /// shrinking linearly when fadeOut is set, while z stays as it was; at the end the object
        /// goes back to its start.
        /// </summary>
        public static Tweener DOShakePosition(this Transform tr, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 origin = default;
            var tw = new Tweener(tr, duration, () => origin = tr.localPosition, (t, loop) =>
            {
                float k = t >= 1 ? 0 : strength * (fadeOut ? 1 - t : 1);
                tr.localPosition = origin + new Vector3(UnityEngine.Random.Range(-k, k), UnityEngine.Random.Range(-k, k), 0);
            }) { ease = Ease.Linear };
            return DOTween.Add(tw);
        }

        /// <summary>
        /// pathMode, resolution and gizmoColor are ignored. A CatmullRom path is paced by the
        /// straight distances between its points rather than by the curve's own length.
        /// </summary>
        public static Tweener DOLocalPath(this Transform tr, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            Vector3[] pts = null;
            var tw = new Tweener(tr, duration, () =>
            {
                pts = new Vector3[path.Length + 1];
                pts[0] = tr.localPosition;
                Array.Copy(path, 0, pts, 1, path.Length);
            }, (t, loop) => tr.localPosition = PathPoint(pts, pathType, t));
            return DOTween.Add(tw);
        }

        /// <summary>A point at a fraction of the path's length (Catmull-Rom curves through the points).</summary>
        static Vector3 PathPoint(Vector3[] p, PathType type, float t)
        {
            if (p.Length == 1) return p[0];
            var len = new float[p.Length];
            for (int i = 1; i < p.Length; i++) len[i] = len[i - 1] + Vector3.Distance(p[i - 1], p[i]);
            float d = Mathf.Clamp01(t) * len[p.Length - 1];
            int k = 1;
            while (k < p.Length - 1 && len[k] < d) k++;
            float seg = len[k] - len[k - 1];
            float u = seg <= 0 ? 1 : (d - len[k - 1]) / seg;
            if (type == PathType.Linear) return Vector3.LerpUnclamped(p[k - 1], p[k], u);
            Vector3 p0 = p[Math.Max(k - 2, 0)], p1 = p[k - 1], p2 = p[k], p3 = p[Math.Min(k + 1, p.Length - 1)];
            float u2 = u * u, u3 = u2 * u;
            return 0.5f * (2 * p1 + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * u2 + (3 * p1 - p0 - 3 * p2 + p3) * u3);
        }

        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            float start = 0;
            var tw = new Tweener(g, duration, () => start = g.color.a, (t, loop) =>
            {
                var c = g.color; c.a = start + (endValue - start) * t; g.color = c;
            });
            return DOTween.Add(tw);
        }
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            float start = 0;
            var tw = new Tweener(r, duration, () => start = r.color.a, (t, loop) =>
            {
                var c = r.color; c.a = start + (endValue - start) * t; r.color = c;
            });
            return DOTween.Add(tw);
        }
        public static Tweener DOColor(this LineRenderer r, Color2 startValue, Color2 endValue, float duration)
        {
            var tw = new Tweener(r, duration, null, (t, loop) =>
            {
                r.startColor = Color.Lerp(startValue.ca, endValue.ca, t);
                r.endColor = Color.Lerp(startValue.cb, endValue.cb, t);
            });
            return DOTween.Add(tw);
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}

namespace DG.Tweening.Core.Enums
{
    /// <summary>Imported by one script; nothing in it is used.</summary>
    internal static class NamespaceMarker { }
}
