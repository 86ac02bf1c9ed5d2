// 替身：DOTween 的静态入口、枚举与补间管理器（stand-in for DG.Tweening.DOTween and its tween manager）
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum PathType { Linear, CatmullRom, CubicBezier }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    [Flags] public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    /// <summary>Static entry: creates tweens and controls them by target or id. Tweens advance once per
    /// frame from StandIn.Engine.frameUpdate.</summary>
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool defaultTimeScaleIndependent = false;
        public static UpdateType defaultUpdateType = UpdateType.Normal;
        public static float timeScale = 1f;
        public static bool useSafeMode = true;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;

        sealed class Init_ : IDOTweenInit
        {
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { SetTweensCapacity(tweenersCapacity, sequencesCapacity); return this; }
        }

        /// <summary>
        /// recycleAllByDefault is ignored here, as tweens are never pooled; in DOTween it sets
        /// whether new tweens are recycled.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            TweenManager.Hook();
            return new Init_();
        }

        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            TweenManager.tweens.Capacity = Math.Max(TweenManager.tweens.Count, tweenersCapacity + sequencesCapacity);
        }

        // ---- creation
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new ValueTweener<float>(getter, setter, endValue, duration, TweenOps.Float));
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => TweenManager.Add(new ValueTweener<int>(getter, setter, endValue, duration, TweenOps.Int));
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => TweenManager.Add(new ValueTweener<Vector2>(getter, setter, endValue, duration, TweenOps.V2));
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => TweenManager.Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, TweenOps.V3));
        public static Tweener To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
            => TweenManager.Add(new ValueTweener<Vector4>(getter, setter, endValue, duration, TweenOps.V4));
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => TweenManager.Add(new ValueTweener<Color>(getter, setter, endValue, duration, TweenOps.Col));
        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
            => TweenManager.Add(new ValueTweener<Quaternion>(getter, setter, endValue, duration, TweenOps.Quat));

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        // ---- control by target or id
        public static int Kill(object targetOrId, bool complete = false)
            => TweenManager.ForEach(targetOrId, t => { t.DoKill(complete); return true; });
        public static int Complete(object targetOrId, bool withCallbacks = false)
            => TweenManager.ForEach(targetOrId, t => { bool c = !t.isComplete; t.DoComplete(withCallbacks); return c; });
        public static int Pause(object targetOrId)
            => TweenManager.ForEach(targetOrId, t => { bool p = t.isPlaying; t.DoPause(); return p; });
        public static int Play(object targetOrId)
            => TweenManager.ForEach(targetOrId, t => { bool p = !t.isPlaying && !t.isComplete; t.DoPlay(); return p; });
        public static int PlayForward(object targetOrId)
            => TweenManager.ForEach(targetOrId, t => { t.DoPlayForward(); return true; });
        public static int PlayBackwards(object targetOrId)
            => TweenManager.ForEach(targetOrId, t => { t.DoPlayBackwards(); return true; });
        public static int Restart(object targetOrId, bool includeDelay = true, float changeDelayTo = -1f)
            => TweenManager.ForEach(targetOrId, t => { t.DoRestart(includeDelay, changeDelayTo); return true; });
        public static int Rewind(object targetOrId, bool includeDelay = true)
            => TweenManager.ForEach(targetOrId, t => { t.DoRewind(includeDelay); return true; });
        public static int TogglePause(object targetOrId)
            => TweenManager.ForEach(targetOrId, t => { t.DoTogglePause(); return true; });

        /// <summary>Kills every tween (without callbacks) and restores the defaults.</summary>
        public static void Clear(bool destroy = false)
        {
            // destroy is ignored here; in DOTween, true also destroys its GameObject, so that
            // DOTween must be initialized again.
            foreach (var t in TweenManager.tweens.ToArray()) t.KillSilently();
            TweenManager.tweens.Clear();
            defaultEaseType = Ease.OutQuad; defaultEaseOvershootOrAmplitude = 1.70158f; defaultEasePeriod = 0f;
            defaultAutoKill = true; defaultLoopType = LoopType.Restart; defaultTimeScaleIndependent = false;
            defaultUpdateType = UpdateType.Normal; timeScale = 1f;
        }
    }

    /// <summary>Holds the top-level tweens and advances them once per frame.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        /// <summary>Subscribes to the frame loop (idempotent: unsubscribes first, so a cleared event gets it back).</summary>
        internal static void Hook()
        {
            StandIn.Engine.frameUpdate -= OnFrame;
            StandIn.Engine.frameUpdate += OnFrame;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            Hook();
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static bool Matches(Tween t, object targetOrId)
        {
            // A null targetOrId matches every tween here, so Kill(null) or Pause(null) acts on all
            // of them; DOTween returns 0 for null and touches none.
            if (targetOrId == null) return true;
            return ReferenceEquals(t.target, targetOrId) || (t.id != null && t.id.Equals(targetOrId));
        }

        internal static int ForEach(object targetOrId, Func<Tween, bool> action)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && Matches(t, targetOrId) && action(t)) n++;
            return n;
        }

        static void OnFrame() => Tick(Time.deltaTime, Time.unscaledDeltaTime, false);

        internal static void Tick(float deltaTime, float unscaledDeltaTime, bool manual)
        {
            foreach (var t in tweens.ToArray())
            {
                // Late and Fixed tweens advance in this same per-frame pass as Normal ones, not in
                // LateUpdate or FixedUpdate as in DOTween.
                if (!t.active || (t.updateType == UpdateType.Manual) != manual) continue;
                // Safe mode: a tween whose target object was destroyed is killed without callbacks.
                if (t.target is UnityEngine.Object o && o == null) { t.KillSilently(); continue; }
                if (!t.isPlaying) continue;
                float dt = (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * DOTween.timeScale;
                t.Advance(dt);
            }
            tweens.RemoveAll(t => !t.active);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
