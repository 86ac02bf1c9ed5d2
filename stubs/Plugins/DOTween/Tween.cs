// 替身：DOTween 的 Tween、Tweener 与 Sequence（stand-in for DG.Tweening.Tween, Tweener, Sequence）
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Base of every tween: timing (delay, loops, direction), callbacks and play state.</summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        public bool isBackwards;
        public object id;
        public object target;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;

        public bool active { get; internal set; } = true;
        public bool isRelative { get; internal set; }

        internal TweenCallback onStart;
        internal float duration, delay, elapsedDelay, fullPosition;
        internal int loops = 1, completedLoops;
        internal LoopType loopType = DOTween.defaultLoopType;
        internal Ease easeType = DOTween.defaultEaseType;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude, easePeriod = DOTween.defaultEasePeriod;
        internal bool autoKill = DOTween.defaultAutoKill, isSpeedBased, isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
        internal UpdateType updateType = DOTween.defaultUpdateType;
        internal bool isPlaying = true, startupDone, delayComplete, isComplete, onPlayPending = true;
        internal Sequence sequenceParent;

        /// <summary>Duration used for the maths: a zero-length tween still has a start and an end.</summary>
        internal float D => duration > 0f ? duration : 1e-6f;
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : D * loops;
        internal float Span => delay + duration * Math.Max(1, loops);

        /// <summary>Captures start values; false (or an exception) kills the tween silently.</summary>
        protected internal abstract bool Startup();

        /// <summary>Shows the state at position <paramref name="pos"/> of loop <paramref name="loopIdx"/>.</summary>
        internal abstract void ApplyLoop(int loopIdx, float pos, bool callbacks);

        internal virtual void OnKilled() { }
        internal virtual void OnRewound() { }

        internal bool EnsureStarted()
        {
            if (startupDone) return active;
            startupDone = true;
            bool ok;
            try { ok = Startup(); } catch (Exception) { ok = false; }
            if (!ok) { KillSilently(); return false; }
            if (loops < 0 && duration <= 0f) loops = 1;
            Fire(onStart);
            return active;
        }

        /// <summary>One frame of a top-level tween.</summary>
        internal void Advance(float dt)
        {
            dt *= timeScale;
            if (!delayComplete)
            {
                if (elapsedDelay + dt < delay) { elapsedDelay += dt; return; }
                dt -= delay - elapsedDelay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            if (!EnsureStarted()) return;
            if (onPlayPending) { onPlayPending = false; Fire(onPlay); }
            if (!active || !isPlaying) return;
            float to = isBackwards ? fullPosition - dt : fullPosition + dt;
            if (duration <= 0f && !isBackwards) to = FullDuration;
            GotoInternal(to, true, true);
        }

        internal void GotoInternal(float to, bool callbacks, bool completeCallbacks)
        {
            if (!EnsureStarted()) return;
            float full = FullDuration;
            if (to > full) to = full;
            if (to < 0f) to = 0f;
            int prevCompleted = completedLoops;
            bool wasComplete = isComplete;
            fullPosition = to;
            int loopIdx = (int)Math.Floor(to / D);
            float pos = to - loopIdx * D;
            if (loops > 0 && loopIdx >= loops) { loopIdx = loops - 1; pos = D; }
            else if (loopIdx > 0 && pos <= 0f) { loopIdx--; pos = D; }
            completedLoops = loops > 0 && to >= full ? loops : (int)Math.Floor(to / D);
            ApplyLoop(loopIdx, pos, callbacks);
            if (!active) return;
            isComplete = loops > 0 && to >= full;
            if (callbacks)
            {
                Fire(onUpdate);
                for (int k = prevCompleted; k < completedLoops && k < prevCompleted + 100 && active; k++) Fire(onStepComplete);
            }
            if (isComplete && !wasComplete)
            {
                isPlaying = false;
                if (completeCallbacks) Fire(onComplete);
                if (autoKill && sequenceParent == null && active && completeCallbacks) DoKill(false);
            }
            else if (callbacks && isBackwards && to <= 0f && isPlaying)
            {
                isPlaying = false;
                Fire(onRewind);
            }
        }

        internal void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            // Callback exceptions are always caught and logged as a warning here. DOTween catches
            // them this way only while its safe mode is on, and otherwise lets them reach the
            // caller.
            try { cb(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e); }
        }

        internal void KillSilently()
        {
            active = false;
            isPlaying = false;
            OnKilled();
        }

        // ---- control (public through TweenExtensions)
        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete) { DoComplete(false); if (!active) return; }
            KillSilently();
            Fire(onKill);
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || loops < 0 || isComplete) return;
            delayComplete = true;
            elapsedDelay = delay;
            isBackwards = false;
            GotoInternal(FullDuration, withCallbacks, true);
        }

        internal void DoPlay()
        {
            if (!active || isPlaying || (isComplete && !isBackwards)) return;
            isPlaying = true;
            if (startupDone && delayComplete) Fire(onPlay); else onPlayPending = true;
        }

        internal void DoPause()
        {
            if (!active || !isPlaying) return;
            isPlaying = false;
            Fire(onPause);
        }

        internal void DoPlayForward() { if (!active) return; isBackwards = false; DoPlay(); }

        internal void DoPlayBackwards()
        {
            if (!active) return;
            isBackwards = true;
            if (fullPosition > 0f) DoPlay();
        }

        internal void DoTogglePause() { if (isPlaying) DoPause(); else DoPlay(); }

        internal void DoRewind(bool includeDelay)
        {
            if (!active) return;
            bool moved = fullPosition > 0f || elapsedDelay > 0f;
            if (startupDone) GotoInternal(0f, false, false);
            isPlaying = false;
            isComplete = false;
            isBackwards = false;
            completedLoops = 0;
            fullPosition = 0f;
            if (includeDelay) { elapsedDelay = 0f; delayComplete = false; }
            OnRewound();
            if (moved) Fire(onRewind);
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!active) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            DoRewind(includeDelay);
            onPlayPending = true;
            isPlaying = true;
        }

        internal void DoGoto(float to, bool andPlay)
        {
            if (!active) return;
            delayComplete = true;
            elapsedDelay = delay;
            GotoInternal(to, false, false);
            isPlaying = andPlay && !isComplete;
        }
    }

    /// <summary>A tween that changes one value from a start to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal float easeFactor(float t) => EaseManager.Evaluate(easeType, t, D, easeOvershootOrAmplitude, easePeriod);

        /// <summary>Turns the tween into a FROM tween: the value jumps to the given value now and tweens back.</summary>
        internal abstract void SetFrom(bool relative);

        /// <summary>Sets the value for eased factor <paramref name="e"/>; <paramref name="increments"/> counts Incremental loops done.</summary>
        internal abstract void ApplyValue(float e, int increments);

        internal override void ApplyLoop(int loopIdx, float pos, bool callbacks)
        {
            float t = loopType == LoopType.Yoyo && (loopIdx & 1) == 1 ? D - pos : pos;
            try { ApplyValue(easeFactor(t), loopType == LoopType.Incremental ? loopIdx : 0); }
            catch (Exception) { KillSilently(); }
        }
    }

    /// <summary>Getter/setter tween over one value type.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly TweenOps<T> ops;
        readonly T input;
        T start, end, change;
        bool fromSet;
        internal bool snapping;
        /// <summary>Optional: adjusts the end value once the start is known (rotation short path, look-at).</summary>
        internal Func<T, T, T> adjustEnd;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, TweenOps<T> ops)
        {
            this.getter = getter; this.setter = setter; this.ops = ops;
            input = endValue;
            this.duration = duration;
        }

        protected internal override bool Startup()
        {
            if (!fromSet)
            {
                start = getter();
                end = isRelative ? ops.Add(start, input) : input;
                if (adjustEnd != null) end = adjustEnd(start, end);
            }
            change = ops.Sub(end, start);
            if (isSpeedBased)
            {
                float speed = duration;
                duration = speed > 0f ? ops.Distance(start, end) / speed : 0f;
            }
            return true;
        }

        internal override void SetFrom(bool relative)
        {
            if (startupDone) return;
            T cur = getter();
            end = cur;
            start = relative ? ops.Add(cur, input) : input;
            if (adjustEnd != null) start = adjustEnd(end, start);
            fromSet = true;
            isRelative = relative;
            try { setter(snapping ? ops.Snap(start) : start); } catch (Exception) { KillSilently(); }
        }

        internal override void ApplyValue(float e, int increments)
        {
            T s = start, en = end;
            if (increments > 0) { s = ops.Add(start, ops.Scale(change, increments)); en = ops.Add(s, change); }
            T v = ops.Lerp(s, en, e);
            setter(snapping ? ops.Snap(v) : v);
        }
    }

    /// <summary>A timeline of tweens, intervals and callbacks played as one tween.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; }
        readonly List<Item> items = new List<Item>();
        float lastT = -1f, lastJoinAt;
        int lastLoop;

        internal Sequence() { easeType = Ease.Linear; }

        protected internal override bool Startup() => true;

        internal void InsertTween(float at, Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null || ReferenceEquals(t, this)) return;
            TweenManager.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = false;
            if (t.loops < 0) t.loops = 1;
            Add(new Item { at = at, tween = t });
            lastJoinAt = at;
            duration = Math.Max(duration, at + t.Span);
        }

        internal void InsertCallback(float at, TweenCallback cb)
        {
            if (cb == null) return;
            Add(new Item { at = at, callback = cb });
            duration = Math.Max(duration, at);
        }

        void Add(Item it)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].at > it.at) i--;   // kept sorted by start time, stable
            items.Insert(i, it);
        }

        internal void Append(Tween t) => InsertTween(duration, t);
        internal void Join(Tween t) => InsertTween(lastJoinAt, t);
        internal void AppendInterval(float interval) => duration += Math.Max(0f, interval);

        internal void Prepend(Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null) return;
            Shift(t.Span);
            InsertTween(0f, t);
        }

        internal void PrependInterval(float interval) => Shift(Math.Max(0f, interval));

        void Shift(float by)
        {
            foreach (var it in items) it.at += by;
            duration += by;
            lastJoinAt += by;
        }

        internal override void ApplyLoop(int loopIdx, float pos, bool callbacks)
        {
            if (loopIdx != lastLoop)
            {
                bool forward = loopIdx > lastLoop;
                if (loopType == LoopType.Yoyo)
                    Render(((lastLoop & 1) == 0) == forward ? D : 0f, callbacks);
                else if (forward)
                {
                    Render(D, callbacks);
                    ResetChildren();
                }
                else
                {
                    Render(0f, callbacks);
                    foreach (var it in items) if (it.tween != null && it.tween.startupDone) it.tween.GotoInternal(float.MaxValue, false, false);
                    lastT = D;
                }
                lastLoop = loopIdx;
            }
            float t = loopType == LoopType.Yoyo && (loopIdx & 1) == 1 ? D - pos : pos;
            if (easeType != Ease.Linear) t = EaseManager.Evaluate(easeType, t, D, easeOvershootOrAmplitude, easePeriod) * D;
            Render(t, callbacks);
        }

        void ResetChildren()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var tw = items[i].tween;
                if (tw != null && tw.startupDone) tw.GotoInternal(0f, false, false);
            }
            lastT = -1f;
        }

        void Render(float t, bool callbacks)
        {
            if (t >= lastT)
            {
                for (int i = 0; i < items.Count && active; i++)
                {
                    var it = items[i];
                    if (it.callback != null) { if (callbacks && it.at > lastT && it.at <= t) Fire(it.callback); continue; }
                    var tw = it.tween;
                    float start = it.at + tw.delay, span = tw.duration * tw.loops;
                    if (t < start || lastT > start + span) continue;
                    float local = t - start;
                    tw.GotoInternal(local >= span ? tw.FullDuration : local, callbacks, callbacks);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && active; i--)
                {
                    var it = items[i];
                    if (it.callback != null) { if (callbacks && it.at < lastT && it.at >= t) Fire(it.callback); continue; }
                    var tw = it.tween;
                    float start = it.at + tw.delay, span = tw.duration * tw.loops;
                    if (lastT < start || !tw.startupDone) continue;
                    float local = t - start;
                    tw.GotoInternal(local >= span ? tw.FullDuration : Math.Max(0f, local), callbacks, callbacks);
                }
            }
            lastT = t;
        }

        internal override void OnRewound() { lastT = -1f; lastLoop = 0; }

        internal override void OnKilled()
        {
            foreach (var it in items) if (it.tween != null && it.tween.active) it.tween.KillSilently();
        }
    }

    /// <summary>Value arithmetic for the tweened types.</summary>
    internal abstract class TweenOps<T>
    {
        public abstract T Lerp(T a, T b, float t);
        public abstract T Add(T a, T b);
        public abstract T Sub(T a, T b);
        public abstract T Scale(T a, float k);
        public abstract float Distance(T a, T b);
        public virtual T Snap(T a) => a;
    }

    internal static class TweenOps
    {
        public static readonly TweenOps<float> Float = new FloatOps();
        public static readonly TweenOps<int> Int = new IntOps();
        public static readonly TweenOps<Vector2> V2 = new V2Ops();
        public static readonly TweenOps<Vector3> V3 = new V3Ops();
        public static readonly TweenOps<Vector4> V4 = new V4Ops();
        public static readonly TweenOps<Color> Col = new ColorOps();
        public static readonly TweenOps<Quaternion> Quat = new QuatOps();

        static float R(float v) => MathF.Round(v);

        sealed class FloatOps : TweenOps<float>
        {
            public override float Lerp(float a, float b, float t) => a + (b - a) * t;
            public override float Add(float a, float b) => a + b;
            public override float Sub(float a, float b) => a - b;
            public override float Scale(float a, float k) => a * k;
            public override float Distance(float a, float b) => Math.Abs(b - a);
            public override float Snap(float a) => R(a);
        }
        sealed class IntOps : TweenOps<int>
        {
            public override int Lerp(int a, int b, float t) => (int)Math.Round(a + (b - a) * (double)t);
            public override int Add(int a, int b) => a + b;
            public override int Sub(int a, int b) => a - b;
            public override int Scale(int a, float k) => (int)Math.Round(a * (double)k);
            public override float Distance(int a, int b) => Math.Abs(b - a);
        }
        sealed class V2Ops : TweenOps<Vector2>
        {
            public override Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
            public override Vector2 Add(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
            public override Vector2 Sub(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
            public override Vector2 Scale(Vector2 a, float k) => new Vector2(a.x * k, a.y * k);
            public override float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
            public override Vector2 Snap(Vector2 a) => new Vector2(R(a.x), R(a.y));
        }
        sealed class V3Ops : TweenOps<Vector3>
        {
            public override Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
            public override Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
            public override Vector3 Sub(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
            public override Vector3 Scale(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
            public override float Distance(Vector3 a, Vector3 b)
            {
                float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
                return MathF.Sqrt(x * x + y * y + z * z);
            }
            public override Vector3 Snap(Vector3 a) => new Vector3(R(a.x), R(a.y), R(a.z));
        }
        sealed class V4Ops : TweenOps<Vector4>
        {
            public override Vector4 Lerp(Vector4 a, Vector4 b, float t) => new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
            public override Vector4 Add(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
            public override Vector4 Sub(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
            public override Vector4 Scale(Vector4 a, float k) => new Vector4(a.x * k, a.y * k, a.z * k, a.w * k);
            public override float Distance(Vector4 a, Vector4 b)
            {
                float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z, w = b.w - a.w;
                return MathF.Sqrt(x * x + y * y + z * z + w * w);
            }
            public override Vector4 Snap(Vector4 a) => new Vector4(R(a.x), R(a.y), R(a.z), R(a.w));
        }
        sealed class ColorOps : TweenOps<Color>
        {
            public override Color Lerp(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            public override Color Add(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
            public override Color Sub(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
            public override Color Scale(Color a, float k) => new Color(a.r * k, a.g * k, a.b * k, a.a * k);
            public override float Distance(Color a, Color b)
            {
                float r = b.r - a.r, g = b.g - a.g, bl = b.b - a.b, al = b.a - a.a;
                return MathF.Sqrt(r * r + g * g + bl * bl + al * al);
            }
        }
        sealed class QuatOps : TweenOps<Quaternion>
        {
            public override Quaternion Lerp(Quaternion a, Quaternion b, float t) => Slerp(a, b, t);
            public override Quaternion Add(Quaternion a, Quaternion b) => a * b;
            public override Quaternion Sub(Quaternion a, Quaternion b) => Quaternion.Inverse(b) * a;
            public override Quaternion Scale(Quaternion a, float k) => Slerp(new Quaternion(0f, 0f, 0f, 1f), a, k);
            public override float Distance(Quaternion a, Quaternion b)
            {
                float d = Math.Min(1f, Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w));
                return 2f * MathF.Acos(d) * (180f / MathF.PI);
            }
        }

        /// <summary>Unclamped spherical interpolation along the shorter arc.</summary>
        internal static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
            float wa, wb;
            if (dot > 0.9995f) { wa = 1f - t; wb = t; }
            else
            {
                float th = MathF.Acos(Math.Min(1f, dot)), s = MathF.Sin(th);
                wa = MathF.Sin((1f - t) * th) / s; wb = MathF.Sin(t * th) / s;
            }
            float x = wa * a.x + wb * b.x, y = wa * a.y + wb * b.y, z = wa * a.z + wb * b.z, w = wa * a.w + wb * b.w;
            float n = MathF.Sqrt(x * x + y * y + z * z + w * w);
            return n > 0f ? new Quaternion(x / n, y / n, z / n, w / n) : new Quaternion(0f, 0f, 0f, 1f);
        }
    }
}
