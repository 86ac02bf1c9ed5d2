// 替身：DOTween 的 DOTweenPath 组件（stand-in for DG.Tweening.DOTweenPath）
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
    /// <summary>Moves this transform along <see cref="wps"/> (the path starts where the transform stands).
    /// The tween is built in Awake and plays by itself when <see cref="autoPlay"/> is set.</summary>
    public class DOTweenPath : MonoBehaviour
    {
        public float delay;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public string id = "";
        public bool autoPlay = true, autoKill = true;
        public bool isLocal, isRelative, isClosedPath, isSpeedBased, isIndependentUpdate;
        public PathType pathType = PathType.Linear;
        public PathMode pathMode = PathMode.Full3D;
        public int pathResolution = 10;
        public List<Vector3> wps = new List<Vector3>();
        public UnityEvent onStart, onPlay, onUpdate, onStepComplete, onComplete, onRewind;

        public Tween tween;
        bool created;

        void Awake() => CreateTween();

        void OnDestroy()
        {
            if (tween != null && tween.active) tween.DoKill(false);
            tween = null;
        }

        void CreateTween()
        {
            if (created) return;
            created = true;
            var points = new List<Vector3>(wps ?? new List<Vector3>());
            // Closing works by appending the start as a last waypoint (a zero offset when
            // relative), so a Catmull-Rom path gets a corner where it rejoins the start. DOTween
            // closes the path itself and smooths that join.
            if (isClosedPath)
                points.Add(isRelative ? new Vector3(0f, 0f, 0f) : (isLocal ? transform.localPosition : transform.position));
            Tweener t = isLocal
                ? transform.DOLocalPath(points.ToArray(), duration, pathType, pathMode, pathResolution)
                : transform.DOPath(points.ToArray(), duration, pathType, pathMode, pathResolution);
            t.SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill).SetUpdate(isIndependentUpdate)
             .SetEase(easeType).SetRelative(isRelative).SetSpeedBased(isSpeedBased);
            if (!string.IsNullOrEmpty(id)) t.id = id;
            if (onStart != null) t.onStart = () => onStart.Invoke();
            if (onPlay != null) t.onPlay = () => onPlay.Invoke();
            if (onUpdate != null) t.onUpdate = () => onUpdate.Invoke();
            if (onStepComplete != null) t.onStepComplete = () => onStepComplete.Invoke();
            if (onComplete != null) t.onComplete = () => onComplete.Invoke();
            if (onRewind != null) t.onRewind = () => onRewind.Invoke();
            if (!autoPlay) t.isPlaying = false;
            tween = t;
        }

        Tween Ensure() { CreateTween(); return tween; }

        public void DOPlay() => Ensure()?.DoPlay();
        public void DOPlayBackwards() => Ensure()?.DoPlayBackwards();
        public void DOPlayForward() => Ensure()?.DoPlayForward();
        public void DOPause() => tween?.DoPause();
        public void DOTogglePause() => Ensure()?.DoTogglePause();
        public void DORewind() => tween?.DoRewind(true);
        public void DORestart() => Ensure()?.DoRestart(true, -1f);
        public void DOComplete() => Ensure()?.DoComplete(false);
        public void DOKill() { tween?.DoKill(false); tween = null; }
    }
}
