/*
 * Runs a configurable response after a task step is done. It toggles objects, plays a timeline
 * segment and fires events, then after a set duration fires follow-up events and signals
 * completion. Execute starts all of this in one frame and leaves the waiting to the
 * ExecuteAfterResponsing coroutine. Update tracks timeline progress and, when alignment is
 * continuous, keeps the head following the preset camera. behaviourTime is resolved once in Start
 * and drives both the timeline pause and the wait before completion. The serializable unit classes
 * wrap Animation, Animator, DOTween and PlayableDirector playback behind a Play method.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using GeneralCtrller;
using DG.Tweening;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 这是一个可选脚本
    /// 用以对执行完一个task的步骤后，自动执行一个行为
    /// 行为可以是角色或物体上的任何行为
    /// </summary>
    public class ResponseBehaviour : MonoBehaviour
    {
        [Tooltip("该行为的名称")]
        public string showName = "";

        [Tooltip("该步骤正确后响应的行为播放所需要的时间，默认值0则视为由脚本自动对行为进行解析得到时间。")]
        public float behaviourTime = 0;


        [Header("触发器预置摄像机,子物体有激活的摄像机，则运行后会自动认，子物体无激活摄像机，则可以通过拖动的方式赋值，若均无，而对应的Step存在预置的触发摄像机，则运行时Step会自动赋值给到触发器")]
        public Camera preCamera;
        /// <summary>
        /// When true, Update re-aligns the head to preCamera every frame while executing; when
        /// false, Execute aligns it once.
        /// </summary>
        public bool preCamAlignAlways = false;
        private Transform preCameraTarget;

        [Header("触发后要执行的显示或隐藏操作")]
        [Space(10)]
        [Tooltip("该触发器触发后，会响应的动作，该响应行为由OperateTriggerResponseBehaviour定义，所以要触发响应的行为物体上要添加OperateTriggerResponseBehaviour，并拖动赋值")]
        public Transform[] willShowTransforms;
        public Transform[] willHideTransforms;

        [Header("触发后的TimeLine类的行为")]
        [Tooltip("该行为对应的时间线动画单元，一个动画单元由TimeLiness和起止时间点构成")]
        public BehaviourTimeLineUnit timelineUnit;
        /// <summary>
        /// Set by ExecutePlayAniamtion and advanced in Update; progress runs from 0 to 1 over
        /// behaviourTime.
        /// </summary>
        protected bool isPlayingTimeLine;
        protected float startTimeForTimeLine;
        internal float progressForTimeLine = 0;

        [Header("UnityEvent型触发事件")]
        [Space(10)]
        public UnityEvent eventTrigger;


        [Space(10)]
        [Header("触发行为执行完毕后的触发事件")]
        [Tooltip("响应行为执行后的委托事件")]
        public UnityEvent eventAfterBehaviour;
        public Camera preCamAfterBehaviour;
        private Transform preCamTargetAfterBehaviour;
        /// <summary>
        /// Execute clears this flag, and it is set again only at the very end of
        /// ExecuteAfterResponsing, after doneAction. Anyone polling HaveFinished therefore sees
        /// true only once the whole response, including the follow-up events, is over.
        /// </summary>
        private bool haveFinished = false;
        internal bool HaveFinished
        {
            get { return haveFinished; }
        }
        private bool isExecuting = false;
        void Start()
        {
            ParseBehaviourTime();
        }

        /// <summary>
        /// An explicit duration is kept but raised to at least 0.5 s, so 0.2 or -1 become 0.5. A
        /// zero duration is taken from the timeline span: start 2 and stop 5 give 3, while equal
        /// start and stop give 0, which is raised to 0.5.
        /// </summary>
        void ParseBehaviourTime()
        {
            if (behaviourTime != 0)
            {
                behaviourTime = Mathf.Max(0.5f, behaviourTime);
            }
            else
            {
                if (timelineUnit != null)
                {
                    behaviourTime = Mathf.Max(behaviourTime, timelineUnit.stopTime - timelineUnit.startTime);
                }

                behaviourTime = Mathf.Max(0.5f, behaviourTime);
            }
        }

        void Update()
        {
            if (isPlayingTimeLine && behaviourTime > 0)
            {
                // Progress is elapsed time divided by behaviourTime, then clamped: with
                // behaviourTime 3 and 1.5 s elapsed it is 0.5. The timeline is paused when
                // progress reaches 1, so playback length follows behaviourTime rather than
                // stopTime.
                progressForTimeLine = Mathf.Clamp((Time.time - startTimeForTimeLine) / behaviourTime, 0f, 1f);
                if (progressForTimeLine >= 1)
                {
                    isPlayingTimeLine = false;
                    timelineUnit.Pause();
                }
            }
            if (isExecuting && preCamera != null && preCamAlignAlways == true)
            {
                CtrllerManager.instance.myCtrller.head.FollowingPreCam(preCamera, preCameraTarget);
                
            }
        }

        /// <summary>
        /// 行为响应
        /// </summary>
        public void Execute(System.Action doneAction = null)
        {
            // This overload takes a callback, which runs in the coroutine after the follow-up
            // events and camera change. A call with no arguments resolves to the parameterless
            // virtual Execute, not to this one.
            haveFinished = false;
            isExecuting = true;
            //镜头对齐操作 ---左键响应默认-准备满足约束的预置镜头
            //镜头切换预置至头盔 执行约束所需的各种镜头，这些镜头会在update过程中保持一致。
            if (this.preCamera != null && preCamAlignAlways == false)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamera, preCameraTarget);//发生yourhead问题可以取消该函数执行
            }

            // Objects are toggled, the timeline started and eventTrigger raised in the same frame;
            // only the after-behaviour work waits for behaviourTime.
            ExecuteShowOrHideObj();
            ExecutePlayAniamtion();
            eventTrigger?.Invoke();
            StartCoroutine(ExecuteAfterResponsing(doneAction));
        }

        /// <summary>
        /// Runs the same steps as the overload above but with no completion callback; subclasses
        /// can override this form.
        /// </summary>
        public virtual void Execute()
        {
            haveFinished = false;
            isExecuting = true;
            //镜头对齐操作 ---左键响应默认-准备满足约束的预置镜头
            //镜头切换预置至头盔 执行约束所需的各种镜头，这些镜头会在update过程中保持一致。
            if (this.preCamera != null && preCamAlignAlways == false)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamera, preCameraTarget);//发生yourhead问题可以取消该函数执行
            }

            ExecuteShowOrHideObj();
            ExecutePlayAniamtion();
            eventTrigger?.Invoke();
            StartCoroutine(ExecuteAfterResponsing());
        }

        /// <summary>
        /// Shows run before hides, so a transform listed in both arrays ends up inactive; null
        /// entries are skipped.
        /// </summary>
        private void ExecuteShowOrHideObj()
        {
            if (willShowTransforms != null)
            {
                foreach (var showtransform in willShowTransforms)
                {
                    showtransform?.gameObject.SetActive(true);
                }
            }
            if (willHideTransforms != null)
            {
                foreach (var hideTransform in willHideTransforms)
                {
                    hideTransform?.gameObject.SetActive(false);
                }
            }
        }

        private void ExecutePlayAniamtion()
        {
            if (timelineUnit != null)
            {
                timelineUnit.Play();
                isPlayingTimeLine = true;
                startTimeForTimeLine = Time.time;
            }
        }

        internal IEnumerator ExecuteAfterResponsing(System.Action doneAction = null)
        {
            // After Start, behaviourTime is at least 0.5, so the end-of-frame wait is reached only
            // when Execute runs before Start or the field was later set to zero or less.
            if (behaviourTime > 0)
            {
                yield return new WaitForSeconds(behaviourTime);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
            isExecuting = false;
            // isExecuting is cleared one frame before the follow-up events, so Update stops
            // following the camera before preCamAfterBehaviour is applied.
            yield return 0;
            eventAfterBehaviour?.Invoke();
            if (preCamAfterBehaviour != null)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamAfterBehaviour, preCamTargetAfterBehaviour);//发生yourhead问题可以取消该函数执行
            }

            doneAction?.Invoke();
            haveFinished = true;
        }

    }


    /// <summary>
    /// Animation类动画的行为单元
    /// </summary>
    [System.Serializable]
    public class BehaviourAnimationUnit
    {
        public Animation animation;
        public string clipName = "";
        /// <summary>
        /// An empty clipName plays the Animation's default clip; any other value plays the named
        /// clip.
        /// </summary>
        internal void Play()
        {
            if (animation != null)
            {
                if (clipName.Equals(""))
                {
                    animation.Play();
                }
                else
                {
                    animation.Play(clipName);
                }
            }
        }
    }

    [System.Serializable]
    public class BehaviourAnimatorUnit
    {
        public Animator animator;
        public string paraName = "";
        public AnimatorControllerParameterType paraType;
        public string value = "";
        public float behaviourTime = 1f;

        /// <summary>
        /// value is text, parsed by parameter type. Bool is true only for "true" in any letter
        /// case. Int and Float use int.Parse and float.Parse, which throw on text that is not a
        /// number. Trigger and any other type do nothing.
        /// </summary>
        internal void Play()
        {
            switch (paraType)
            {
                case AnimatorControllerParameterType.Bool:
                    if (animator != null)
                    {
                        animator.SetBool(paraName, value.ToLower() == "true");
                    }
                    break;
                case AnimatorControllerParameterType.Int:
                    if (animator != null)
                    {
                        animator.SetInteger(paraName, int.Parse(value));
                    }
                    break;
                case AnimatorControllerParameterType.Float:
                    if (animator != null)
                    {
                        animator.SetFloat(paraName, float.Parse(value));
                    }
                    break;
                default:
                    break;
            }


        }

    }


    /// <summary>
    /// DOTween 路径移动 类动画的行为单元
    /// </summary>
    [System.Serializable]
    public class BehaviourDOTweenPathUnit
    {
        public Transform targetTran;
        public DG.Tweening.DOTweenPath targetPath;

        /// <summary>
        /// Copies the DOTweenPath waypoints into a new linear path and moves targetTran along it in
        /// local space over the path's duration, so the moved transform can differ from the one
        /// that holds the path.
        /// </summary>
        public void Play()
        {
            if (targetTran != null && targetPath != null)
            {
                Vector3[] wps = new Vector3[targetPath.wps.Count];
                for (int i = 0, count = targetPath.wps.Count; i < count; i++)
                {
                    wps[i] = targetPath.wps[i];
                }
                DG.Tweening.Plugins.Core.PathCore.Path path = 
                    new DG.Tweening.Plugins.Core.PathCore.Path(DG.Tweening.PathType.Linear, wps, 10, Color.red);
                targetTran.DOLocalPath(path, targetPath.duration, DG.Tweening.PathMode.Full3D);
            }
        }

    }

    /// <summary>
    /// DOTween 类动画的行为单元
    /// </summary>
    [System.Serializable]
    public class BehaviourDOTweenUnit
    {
        public DG.Tweening.DOTweenAnimation targetTweener;
        public void Play()
        {
            if (targetTweener != null)
            {
                targetTweener.DOPlay();
            }
        }
    }


    [System.Serializable]
    public class BehaviourTimeLineUnit
    {
        public PlayableDirector playableDirector;
        public float startTime; 
        public float stopTime;
        /// <summary>
        /// Hold keeps the last frame after the end. Setting time to startTime and calling Evaluate
        /// applies that frame before Play, so playback starts from startTime.
        /// </summary>
        internal void Play()
        {
            if(playableDirector != null)
            {
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.initialTime = startTime;
                playableDirector.time = startTime;
                playableDirector.Evaluate();
                playableDirector.Play();
            }
        }

        internal void Pause()
        {
            if (playableDirector != null)
            {
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.Pause();
            }
        }

        internal void Stop()
        {
            if (playableDirector != null)
            {
                playableDirector.Stop();
            }
        }
    }
}
