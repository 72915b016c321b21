// Stand-in for DOTween (DG.Tweening): tweens and sequences that really advance on the engine's frame loop,
// set their values, finish and call their callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    public enum ShakeRandomnessMode { Full, Harmonic }

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool active = true, started, completed, independent, inSequence;
        internal GameObject link;
        public object target;
        internal TweenCallback onComplete, onUpdate, onStart;
        public TweenCallback onKill;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        /// <summary>Sets the tween to its state at the given time since its start (delay included).</summary>
        internal virtual void Goto(float time)
        {
            elapsed = time;
            if (time < delay) return;
            if (!started) { started = true; Begin(); onStart?.Invoke(); }
            float pos = time - delay;
            float t;
            if (duration <= 0f) t = 1f;
            else
            {
                int loop = (int)Math.Floor(pos / duration);
                if (loops >= 0 && loop >= loops) { loop = loops - 1; pos = duration * loops; }
                float within = pos - loop * duration;
                t = Math.Min(1f, within / duration);
                // Only Yoyo changes the cycle here, so Incremental plays every cycle from the same
                // start as Restart does, while DOTween adds the start-to-end change again on each
                // new cycle.
                if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            }
            Apply(Easing.Evaluate(ease, t, overshoot));
            onUpdate?.Invoke();
        }

        internal virtual void Begin() { }
        internal abstract void Apply(float eased);
    }

    public abstract class Tweener : Tween { }

    /// <summary>A shake: random offsets around the start value that fade out and end exactly on it.</summary>
    sealed class ShakeTweener : Tweener
    {
        readonly DOGetter<Vector3> getter; readonly DOSetter<Vector3> setter; readonly Vector3 strength; readonly bool fadeOut;
        Vector3 start;
        internal ShakeTweener(DOGetter<Vector3> g, DOSetter<Vector3> s, float duration, Vector3 strength, bool fadeOut)
        { getter = g; setter = s; this.duration = duration; this.strength = strength; this.fadeOut = fadeOut; ease = Ease.Linear; }
        internal override void Begin() => start = getter();
        internal override void Apply(float t)
        {
            if (t >= 1f) { setter(start); return; }
            float k = fadeOut ? 1f - t : 1f;
            var r = UnityEngine.Random.insideUnitSphere;
            setter(start + Vector3.Scale(r, strength) * k);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();
        float lastStart;
        internal Sequence() { ease = Ease.Linear; }

        internal void Add(float at, Tween t)
        {
            TweenManager.Remove(t);
            t.inSequence = true;
            items.Add((at, t));
            duration = Math.Max(duration, at + t.FullDuration);
        }
        internal float DoAppend(Tween t) { lastStart = duration; Add(duration, t); return lastStart; }
        internal void DoJoin(Tween t) => Add(lastStart, t);
        internal void DoInsert(float at, Tween t) { lastStart = at; Add(at, t); }
        internal void DoInterval(float s) { lastStart = duration; duration += s; }
        internal void DoCallback(TweenCallback cb) { callbacks.Add((duration, cb)); lastStart = duration; }

        float localDone = -1f;
        internal override void Apply(float eased)
        {
            float local = eased * duration;
            foreach (var (at, t) in items)
                if (local >= at && t.active) t.Goto(Math.Min(local - at, t.FullDuration));
            foreach (var (at, cb) in callbacks)
                if (at <= local && at > localDone) cb?.Invoke();
            localDone = local;
        }
        internal void CompleteChildren()
        {
            foreach (var (_, t) in items) if (t.active && !t.completed) { t.completed = true; t.onComplete?.Invoke(); }
        }
    }

    static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        internal static T Add<T>(T t) where T : Tween
        {
            // Hooked again on each add: resetting the engine (as tests do) drops the frame loop's subscribers.
            EngineLoop.Tick -= Update;
            EngineLoop.Tick += Update;
            tweens.Add(t);
            return t;
        }
        internal static void Remove(Tween t) => tweens.Remove(t);

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) { tweens.Remove(t); continue; }
                if ((t.link is GameObject g && !g) || (t.target is UnityEngine.Object o && !o)) { t.Kill(); continue; }
                t.Goto(t.elapsed + (t.independent ? Time.unscaledDeltaTime : Time.deltaTime));
                if (t.active && t.elapsed >= t.FullDuration) Finish(t);
            }
        }

        internal static void Finish(Tween t)
        {
            if (t.completed) return;
            t.completed = true;
            if (t is Sequence s) s.CompleteChildren();
            t.onComplete?.Invoke();
            t.Kill();
        }
    }

    static class Easing
    {
        internal static float Evaluate(Ease e, float t, float s)
        {
            const float PI = (float)Math.PI;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PI / 2f);
                case Ease.OutSine: return (float)Math.Sin(t * PI / 2f);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset: case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack: { float k = s * 1.525f; return t < 0.5f ? (2 * t) * (2 * t) * ((k + 1) * 2 * t - k) / 2f : ((2 * t - 2) * (2 * t - 2) * ((k + 1) * (2 * t - 2) + k) + 2) / 2f; }
                case Ease.OutBounce: return Bounce(t);
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
                case Ease.OutElastic: return t == 0f || t == 1f ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI) / 3) + 1);
                // InOutQuart, the Quint eases, InOutExpo, the Circ eases, InElastic, InOutElastic
                // and the Flash eases all fall through to linear here, while DOTween gives each
                // its own curve.
                default: return t;
            }
        }
        static float Bounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }

    public static class DOTween
    {
        public static LogBehaviour logBehaviour { get; set; }
        public static Sequence Sequence() => TweenManager.Add(new Sequence());
        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        public static TweenerCore<int> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => TweenManager.Add(new TweenerCore<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t)));
        public static TweenerCore<long> To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
            => TweenManager.Add(new TweenerCore<long>(getter, setter, endValue, duration, (a, b, t) => (long)Math.Round(a + (b - a) * (double)t)));
        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => TweenManager.Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => TweenManager.Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped));
        public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => TweenManager.Add(new TweenerCore<Color>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        public static TweenerCore<Quaternion> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
            => TweenManager.Add(new TweenerCore<Quaternion>(getter, setter, endValue, duration, Quaternion.SlerpUnclamped));
        internal static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, bool fadeOut)
            => TweenManager.Add(new ShakeTweener(getter, setter, duration, strength, fadeOut));

        public static int Kill(object targetOrId, bool complete = false)
        {
            var list = TweenManager.tweens.Where(t => t.active && Equals(t.target, targetOrId)).ToArray();
            foreach (var t in list) t.Kill(complete);
            return list.Length;
        }
        public static int KillAll(bool complete = false)
        {
            var list = TweenManager.tweens.ToArray();
            foreach (var t in list) t.Kill(complete);
            return list.Length;
        }
        public static void Init() { }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
    }
    public delegate void TweenCallback<in T>(T value);

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) { t.Goto(t.FullDuration == float.PositiveInfinity ? t.elapsed : t.FullDuration); TweenManager.Finish(t); return; }
            t.active = false;
            TweenManager.Remove(t);
            t.onKill?.Invoke();
        }
        public static void Complete(this Tween t) => t.Complete(false);
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || !t.active || t.loops < 0) return;
            t.Goto(t.FullDuration);
            TweenManager.Finish(t);
        }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && !t.completed;
        public static float Duration(this Tween t, bool includeLoops = true) => includeLoops ? t.FullDuration - t.delay : t.duration;
        /// <summary>
        /// includeLoops is ignored, so this counts time across all loops after the delay; DOTween's
        /// Elapsed(false) gives only the time inside the current loop.
        /// </summary>
        public static float Elapsed(this Tween t, bool includeLoops = true) => Math.Max(0f, t.elapsed - t.delay);
        public static T Play<T>(this T t) where T : Tween => t;
        /// <summary>
        /// Play and Pause do nothing here, so a paused tween keeps advancing each frame; in
        /// DOTween, Pause holds it until Play resumes it.
        /// </summary>
        public static T Pause<T>(this T t) where T : Tween => t;
        public static void Restart(this Tween t) { t.started = false; t.completed = false; t.Goto(0f); }
        /// <summary>
        /// andPlay is ignored and the tween keeps running on from the new time, while DOTween's
        /// Goto leaves the tween paused there unless andPlay is true.
        /// </summary>
        public static void Goto(this Tween t, float to, bool andPlay = false) => t.Goto(to);
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitWhile(() => t.active && !t.completed);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; t.overshoot = overshoot; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
        public static T SetLink<T>(this T t, GameObject go) where T : Tween { t.link = go; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        /// <summary>
        /// The id is stored in target, and only when no target is set yet; DOTween keeps id and
        /// target apart, and its Kill matches either one.
        /// </summary>
        public static T SetId<T>(this T t, object id) where T : Tween { t.target ??= id; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
        /// <summary>
        /// Ignored here: TweenManager.Finish kills every tween once it completes, while DOTween
        /// keeps a tween with autoKill false alive so it can be restarted.
        /// </summary>
        public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween => t;
        /// <summary>
        /// Ignored here, so end values stay absolute; DOTween would treat them as offsets added to
        /// the start value.
        /// </summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween => t;
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.DoAppend(t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.DoJoin(t); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.DoInsert(atPosition, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.DoInterval(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.DoCallback(callback); return s; }
    }

    public static class ShortcutExtensions
    {
        static T On<T>(this T t, object target) where T : Tween { t.target = target; return t; }

        /// <summary>
        /// snapping is ignored by every move shortcut here; DOTween rounds the tweened values to
        /// whole numbers when it is true.
        /// </summary>
        public static TweenerCore<Vector3> DOMove(this Transform tr, Vector3 end, float duration, bool snapping = false)
            => DOTween.To(() => tr.position, v => tr.position = v, end, duration).On(tr);
        /// <summary>
        /// Y and Z are read once at creation and then written back every frame, unlike DOTween,
        /// which tweens only X and leaves the other axes free to change.
        /// </summary>
        public static TweenerCore<Vector3> DOMoveX(this Transform tr, float end, float duration, bool snapping = false)
            => DOTween.To(() => tr.position, v => tr.position = v, new Vector3(end, tr.position.y, tr.position.z), duration).On(tr);
        public static TweenerCore<Vector3> DOMoveY(this Transform tr, float end, float duration, bool snapping = false)
            => DOTween.To(() => tr.position, v => tr.position = v, new Vector3(tr.position.x, end, tr.position.z), duration).On(tr);
        public static TweenerCore<Vector3> DOMoveZ(this Transform tr, float end, float duration, bool snapping = false)
            => DOTween.To(() => tr.position, v => tr.position = v, new Vector3(tr.position.x, tr.position.y, end), duration).On(tr);
        public static TweenerCore<Vector3> DOLocalMove(this Transform tr, Vector3 end, float duration, bool snapping = false)
            => DOTween.To(() => tr.localPosition, v => tr.localPosition = v, end, duration).On(tr);
        public static TweenerCore<Vector3> DOLocalMoveY(this Transform tr, float end, float duration, bool snapping = false)
            => DOTween.To(() => tr.localPosition, v => tr.localPosition = v, new Vector3(tr.localPosition.x, end, tr.localPosition.z), duration).On(tr);
        public static TweenerCore<Vector3> DOScale(this Transform tr, Vector3 end, float duration)
            => DOTween.To(() => tr.localScale, v => tr.localScale = v, end, duration).On(tr);
        public static TweenerCore<Vector3> DOScale(this Transform tr, float end, float duration) => tr.DOScale(Vector3.one * end, duration);
        public static TweenerCore<Vector3> DOScaleX(this Transform tr, float end, float duration)
            => tr.DOScale(new Vector3(end, tr.localScale.y, tr.localScale.z), duration);
        public static Tweener DORotate(this Transform tr, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            var start = tr.eulerAngles;
            float k = 0f;
            return DOTween.To(() => k, x => { k = x; tr.rotation = Quaternion.Euler(start + (Target(start, end, mode) - start) * x); }, 1f, duration).On(tr);
        }
        public static Tweener DOLocalRotate(this Transform tr, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            var start = tr.localEulerAngles;
            float k = 0f;
            return DOTween.To(() => k, x => { k = x; tr.localRotation = mode == RotateMode.LocalAxisAdd ? Quaternion.Euler(start) * Quaternion.Euler(end * x) : Quaternion.Euler(start + (Target(start, end, mode) - start) * x); }, 1f, duration).On(tr);
        }
        public static TweenerCore<Quaternion> DORotateQuaternion(this Transform tr, Quaternion end, float duration)
            => DOTween.To(() => tr.rotation, v => tr.rotation = v, end, duration).On(tr);
        public static Tweener DOShakePosition(this Transform tr, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode mode = ShakeRandomnessMode.Full)
            => tr.DOShakePosition(duration, Vector3.one * strength, vibrato, randomness, snapping, fadeOut, mode);
        /// <summary>
        /// vibrato, randomness, snapping and mode are ignored: each frame picks a fresh random
        /// offset within strength, while DOTween moves through a set number of shake points shaped
        /// by those settings.
        /// </summary>
        public static Tweener DOShakePosition(this Transform tr, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode mode = ShakeRandomnessMode.Full)
            => DOTween.Shake(() => tr.localPosition, v => tr.localPosition = v, duration, strength, fadeOut).On(tr);
        public static Tweener DOShakeRotation(this Transform tr, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode mode = ShakeRandomnessMode.Full)
            => tr.DOShakeRotation(duration, Vector3.one * strength, vibrato, randomness, fadeOut, mode);
        public static Tweener DOShakeRotation(this Transform tr, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode mode = ShakeRandomnessMode.Full)
            => DOTween.Shake(() => tr.localEulerAngles, v => tr.localEulerAngles = v, duration, strength, fadeOut).On(tr);
        public static TweenerCore<Color> DOFade(this Material m, float end, float duration)
            => DOTween.To(() => m.color, c => m.color = c, new Color(m.color.r, m.color.g, m.color.b, end), duration).On(m);
        public static int DOKill(this Component c, bool complete = false) => DOTween.Kill(c, complete);
        public static int DOKill(this Material m, bool complete = false) => DOTween.Kill(m, complete);

        static Vector3 Target(Vector3 start, Vector3 end, RotateMode mode)
        {
            // WorldAxisAdd is taken as adding Euler angles to the start value; DOTween rotates
            // around the world axes for that mode.
            if (mode != RotateMode.Fast) return mode == RotateMode.FastBeyond360 ? end : start + end;
            return new Vector3(start.x + Mathf.DeltaAngle(start.x, end.x), start.y + Mathf.DeltaAngle(start.y, end.y), start.z + Mathf.DeltaAngle(start.z, end.z));
        }
    }
}

namespace DG.Tweening.Core
{
    public sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T endValue;
        T startValue;
        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        { this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp; }
        internal override void Begin() => startValue = getter();
        internal override void Apply(float eased) => setter(lerp(startValue, endValue, eased));
    }
}
