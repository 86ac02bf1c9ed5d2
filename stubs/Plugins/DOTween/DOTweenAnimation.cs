// 替身：DOTween 的 DOTweenAnimation 组件（stand-in for DG.Tweening.DOTweenAnimation）
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public enum DOTweenAnimationType
    {
        None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade, Text, PunchPosition, PunchRotation, PunchScale,
        ShakePosition, ShakeRotation, ShakeScale, CameraAspect, CameraBackgroundColor, CameraFieldOfView, CameraOrthoSize,
        CameraPixelRect, CameraRect, UIWidthHeight
    }
}

namespace DG.Tweening
{
    /// <summary>Inspector-configured tween of this object (or of <see cref="target"/>); created in Awake, its
    /// tween's target is this GameObject.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public float delay;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public LoopType loopType = LoopType.Restart;
        public int loops = 1;
        public string id = "";
        public bool isRelative, isFrom, isIndependentUpdate;
        public bool autoKill = true, autoPlay = true, isActive = true, isValid = true;
        public Component target;
        public DOTweenAnimationType animationType;
        public bool useTargetAsV3;
        public Transform endValueTransform;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = new Color(1f, 1f, 1f, 1f);
        public bool optionalBool0;
        public RotateMode optionalRotationMode = RotateMode.Fast;
        public UnityEvent onStart, onPlay, onUpdate, onStepComplete, onComplete, onRewind;

        public Tween tween;
        bool created;

        void Awake()
        {
            if (!isActive || !isValid) return;
            if (animationType != DOTweenAnimationType.Move || !useTargetAsV3) CreateTween();
        }

        void Start()
        {
            if (!created && isActive && isValid) CreateTween();
        }

        void OnDestroy()
        {
            if (tween != null && tween.active) tween.DoKill(false);
            tween = null;
        }

        /// <summary>Builds the tween from the fields (kills a previous one).</summary>
        public void CreateTween()
        {
            created = true;
            if (tween != null && tween.active) tween.DoKill(false);
            tween = null;
            Component tg = target != null ? target : transform;
            Transform tr = tg.transform;
            Vector3 endV3 = endValueV3;
            if (useTargetAsV3 && endValueTransform != null)
                endV3 = animationType == DOTweenAnimationType.LocalMove ? endValueTransform.localPosition : endValueTransform.position;
            Tweener t = null;
            // Only the types below get a tween; Text, the punch and shake types, CameraAspect,
            // CameraOrthoSize, CameraPixelRect, CameraRect and UIWidthHeight reach the warning,
            // whereas DOTween's component tweens them.
            switch (animationType)
            {
                case DOTweenAnimationType.Move: t = tr.DOMove(endV3, duration, optionalBool0); break;
                case DOTweenAnimationType.LocalMove: t = tr.DOLocalMove(endV3, duration, optionalBool0); break;
                case DOTweenAnimationType.Rotate: t = tr.DORotate(endValueV3, duration, optionalRotationMode); break;
                case DOTweenAnimationType.LocalRotate: t = tr.DOLocalRotate(endValueV3, duration, optionalRotationMode); break;
                case DOTweenAnimationType.Scale:
                    t = optionalBool0 ? tr.DOScale(endValueFloat, duration) : tr.DOScale(endValueV3, duration); break;
                case DOTweenAnimationType.Color:
                {
                    var g = tg.GetComponent<Graphic>(); var r = tg.GetComponent<Renderer>(); var c = tg.GetComponent<Camera>();
                    if (g != null) t = g.DOColor(endValueColor, duration);
                    else if (r != null) t = r.material.DOColor(endValueColor, duration);
                    else if (c != null) t = c.DOColor(endValueColor, duration);
                    break;
                }
                case DOTweenAnimationType.Fade:
                {
                    var cg = tg.GetComponent<CanvasGroup>(); var g = tg.GetComponent<Graphic>(); var r = tg.GetComponent<Renderer>();
                    if (cg != null) t = cg.DOFade(endValueFloat, duration);
                    else if (g != null) t = g.DOFade(endValueFloat, duration);
                    else if (r != null) t = r.material.DOFade(endValueFloat, duration);
                    break;
                }
                case DOTweenAnimationType.CameraFieldOfView:
                {
                    var c = tg.GetComponent<Camera>();
                    if (c != null) t = c.DOFieldOfView(endValueFloat, duration);
                    break;
                }
                case DOTweenAnimationType.CameraBackgroundColor:
                {
                    var c = tg.GetComponent<Camera>();
                    if (c != null) t = c.DOColor(endValueColor, duration);
                    break;
                }
            }
            if (t == null)
            {
                Debug.LogWarning("DOTweenAnimation: " + animationType + " cannot be tweened on " + name);
                return;
            }
            t.target = gameObject;
            t.SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill).SetUpdate(isIndependentUpdate).SetEase(easeType);
            if (!string.IsNullOrEmpty(id)) t.id = id;
            if (isFrom) t.From(isRelative); else t.SetRelative(isRelative);
            if (onStart != null) t.onStart = () => onStart.Invoke();
            if (onPlay != null) t.onPlay = () => onPlay.Invoke();
            if (onUpdate != null) t.onUpdate = () => onUpdate.Invoke();
            if (onStepComplete != null) t.onStepComplete = () => onStepComplete.Invoke();
            if (onComplete != null) t.onComplete = () => onComplete.Invoke();
            if (onRewind != null) t.onRewind = () => onRewind.Invoke();
            if (!autoPlay) t.isPlaying = false;
            tween = t;
        }

        public void DOPlay() => DOTween.Play(gameObject);
        public void DOPlayBackwards() => DOTween.PlayBackwards(gameObject);
        public void DOPlayForward() => DOTween.PlayForward(gameObject);
        public void DOPause() => DOTween.Pause(gameObject);
        /// <summary>Plays the tweens of this GameObject that have that id.</summary>
        public void DOPlayById(string id) => TweenManager.ForEach(id, t => { if (!ReferenceEquals(t.target, gameObject)) return false; t.DoPlay(); return true; });
        /// <summary>Pauses every tween with that id, on any target.</summary>
        public void DOPauseAllById(string id) => DOTween.Pause(id);
        public void DOTogglePause() => DOTween.TogglePause(gameObject);
        public void DORewind() => DOTween.Rewind(gameObject);
        public void DOComplete() => DOTween.Complete(gameObject);

        /// <summary>Restarts; with fromHere the tween is rebuilt from the current values.</summary>
        public void DORestart(bool fromHere = false)
        {
            if (fromHere) { CreateTween(); tween?.DoPlay(); }
            else DOTween.Restart(gameObject);
        }

        public void DOKill()
        {
            DOTween.Kill(gameObject);
            tween = null;
        }
    }
}
