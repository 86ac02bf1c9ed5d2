// 替身：DOTween 的扩展方法：设置、控制与快捷补间（stand-in for DG.Tweening TweenSettingsExtensions, TweenExtensions, ShortcutExtensions, DOTweenModuleUI）
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's setters and callback setters do nothing on a tween that is no longer active, such
    /// as a killed one. These check only for null, so they still write to a killed tween.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (t != null) t.autoKill = autoKillOnCompletion; return t; }
        public static T SetId<T>(this T t, object objectId) where T : Tween { if (t != null) t.id = objectId; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween => SetLoops(t, loops, t == null ? LoopType.Restart : t.loopType);
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || t.startupDone || t.sequenceParent != null) return t;
            t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
            t.loopType = loopType;
            return t;
        }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = ease >= Ease.Flash && ease <= Ease.InOutFlash ? 0f : DOTween.defaultEaseOvershootOrAmplitude;
            t.easePeriod = DOTween.defaultEasePeriod;
            return t;
        }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { if (t != null) { t.easeType = ease; t.easeOvershootOrAmplitude = overshoot; } return t; }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        { if (t != null) { t.easeType = ease; t.easeOvershootOrAmplitude = amplitude; t.easePeriod = period; } return t; }
        /// <summary>
        /// This overload keeps the tween's current update type. DOTween's version also resets the
        /// update type to DOTween.defaultUpdateType.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        { if (t != null) { t.updateType = updateType; t.isIndependentUpdate = isIndependentUpdate; } return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || t.startupDone) return t;
            t.delay = Math.Max(0f, delay);
            t.delayComplete = false;
            return t;
        }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && !t.startupDone) t.isRelative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { if (t != null && !t.startupDone) t.isSpeedBased = isSpeedBased; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPause = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onRewind = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }

        public static T From<T>(this T t) where T : Tweener => From(t, false);
        public static T From<T>(this T t, bool isRelative) where T : Tweener { if (t != null && t.active) t.SetFrom(isRelative); return t; }

        public static Sequence Append(this Sequence s, Tween t) { s?.Append(t); return s; }
        public static Sequence Prepend(this Sequence s, Tween t) { s?.Prepend(t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s?.Join(t); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s?.InsertTween(atPosition, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s?.AppendInterval(interval); return s; }
        public static Sequence PrependInterval(this Sequence s, float interval) { s?.PrependInterval(interval); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s?.InsertCallback(atPosition, callback); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
        public static void Complete(this Tween t) => t?.DoComplete(false);
        public static void Complete(this Tween t, bool withCallbacks) => t?.DoComplete(withCallbacks);
        public static T Play<T>(this T t) where T : Tween { t?.DoPlay(); return t; }
        public static T Pause<T>(this T t) where T : Tween { t?.DoPause(); return t; }
        public static void PlayForward(this Tween t) => t?.DoPlayForward();
        public static void PlayBackwards(this Tween t) => t?.DoPlayBackwards();
        public static void TogglePause(this Tween t) => t?.DoTogglePause();
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f) => t?.DoRestart(includeDelay, changeDelayTo);
        public static void Rewind(this Tween t, bool includeDelay = true) => t?.DoRewind(includeDelay);

        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            if (!includeLoops) return t.duration;
            return t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
        }
        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            float e = includeLoops ? t.fullPosition : t.fullPosition - t.completedLoops * t.D;
            if (!includeLoops && t.isComplete) e = t.duration;
            return Math.Min(Math.Max(0f, e), includeLoops && t.loops > 0 ? t.duration * t.loops : float.MaxValue);
        }

        sealed class TweenWait : CustomYieldInstruction
        {
            readonly Func<bool> wait;
            public TweenWait(Func<bool> wait) { this.wait = wait; }
            public override bool keepWaiting => wait();
        }
    }

    /// <summary>Shortcuts that tween a Unity object's property; the object is the tween's target.</summary>
    public static class ShortcutExtensions
    {
        internal static Tweener Make<T>(object target, DOGetter<T> g, DOSetter<T> s, T end, float duration, TweenOps<T> ops, bool snapping = false)
        {
            var t = TweenManager.Add(new ValueTweener<T>(g, s, end, duration, ops) { snapping = snapping });
            t.target = target;
            return t;
        }

        static float Wrap180(float a) => a - 360f * MathF.Round(a / 360f);

        // ---- Transform: position
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, () => target.position, v => target.position = v, endValue, duration, TweenOps.V3, snapping);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, TweenOps.V3, snapping);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Make(target, () => target.localPosition.y, v => { var p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, TweenOps.Float, snapping);
        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Make(target, () => target.localPosition.z, v => { var p = target.localPosition; p.z = v; target.localPosition = p; }, endValue, duration, TweenOps.Float, snapping);

        // ---- Transform: rotation
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, endValue, duration, mode, false);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, endValue, duration, mode, true);

        static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
            {
                // Tweens an added rotation (Euler degrees) on top of the rotation held at start.
                Quaternion baseRot = new Quaternion(0f, 0f, 0f, 1f);
                return Make(target,
                    () => { baseRot = local ? target.localRotation : target.rotation; return new Vector3(0f, 0f, 0f); },
                    v =>
                    {
                        Quaternion r = mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(v) * baseRot : baseRot * Quaternion.Euler(v);
                        if (local) target.localRotation = r; else target.rotation = r;
                    }, endValue, duration, TweenOps.V3);
            }
            var t = (ValueTweener<Vector3>)Make(target,
                () => local ? target.localEulerAngles : target.eulerAngles,
                v => { if (local) target.localRotation = Quaternion.Euler(v); else target.rotation = Quaternion.Euler(v); },
                endValue, duration, TweenOps.V3);
            if (mode == RotateMode.Fast)
                t.adjustEnd = (s, e) => new Vector3(s.x + Wrap180(e.x - s.x), s.y + Wrap180(e.y - s.y), s.z + Wrap180(e.z - s.z));
            return t;
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Make(target, () => target.rotation, v => target.rotation = v, endValue, duration, TweenOps.Quat);

        // ---- Transform: scale
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, TweenOps.V3);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        // ---- Transform: paths
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
            => DOPath(target, new Path(pathType, path, resolution, gizmoColor), duration, pathMode);
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
            => DOLocalPath(target, new Path(pathType, path, resolution, gizmoColor), duration, pathMode);
        public static Tweener DOPath(this Transform target, Path path, float duration, PathMode pathMode = PathMode.Full3D)
            => TweenManager.Add(new PathTweener(target, path, duration, false) { pathMode = pathMode });
        public static Tweener DOLocalPath(this Transform target, Path path, float duration, PathMode pathMode = PathMode.Full3D)
            => TweenManager.Add(new PathTweener(target, path, duration, true) { pathMode = pathMode });

        // ---- Camera
        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
            => Make(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration, TweenOps.Float);
        public static Tweener DOColor(this Camera target, Color endValue, float duration)
            => Make(target, () => target.backgroundColor, v => target.backgroundColor = v, endValue, duration, TweenOps.Col);

        // ---- Material
        public static Tweener DOColor(this Material target, Color endValue, float duration)
            => Make(target, () => target.color, v => target.color = v, endValue, duration, TweenOps.Col);
        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
            => Make(target, () => target.GetColor(property), v => target.SetColor(property, v), endValue, duration, TweenOps.Col);
        public static Tweener DOFade(this Material target, float endValue, float duration)
            => Make(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration, TweenOps.Float);
        public static Tweener DOFade(this Material target, float endValue, string property, float duration)
            => Make(target, () => target.GetColor(property).a, v => { var c = target.GetColor(property); c.a = v; target.SetColor(property, c); }, endValue, duration, TweenOps.Float);

        // ---- control by target
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
        public static int DOPause(this Component target) => DOTween.Pause(target);
        public static int DOPlay(this Component target) => DOTween.Play(target);
        public static int DORestart(this Component target, bool includeDelay = true) => DOTween.Restart(target, includeDelay);
        public static int DORewind(this Component target, bool includeDelay = true) => DOTween.Rewind(target, includeDelay);
    }

    /// <summary>UI shortcuts (DOTween's UI module).</summary>
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, TweenOps.Float);
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration, TweenOps.Float);
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.color, v => target.color = v, endValue, duration, TweenOps.Col);
    }
}
