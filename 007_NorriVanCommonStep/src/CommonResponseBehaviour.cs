/*
 * Runs a step's response when Execute is called. At once it aligns the head to preCamera, toggles
 * the listed objects, starts the timeline and fires eventTrigger. A coroutine then waits
 * behaviourTime seconds and runs eventAfterBehaviour, the second camera alignment and the done
 * callback. Awake resolves the cameras and their targets, Start fixes behaviourTime, and Update
 * pauses the timeline once that time has passed; it can also keep the head following preCamera.
 * The subclass runs the response only when all its condition triggers have fired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于配置Step结束后的响应行为，可以通过Unity事件的方式做任务的某种调用。
    /// </summary>
    public class CommonResponseBehaviour : MonoBehaviour
    {
        [Header("该步骤正确后响应的行为播放所需要的时间，默认值0则视为由脚本自动对行为进行解析得到时间。")]
        public float behaviourTime = 0;

        [Header("触发器预置摄像机,子物体有激活的摄像机，则运行后会自动认，子物体无激活摄像机，则可以通过拖动的方式赋值，若均无，而对应的Step存在预置的触发摄像机，则运行时Step会自动赋值给到触发器")]
        public Camera preCamera;
        public bool preCamAlignAlways;
        Transform preCameraTarget;

        [Header("触发后要执行的显示或隐藏的物体列表")]
        [Space(10)]
        public Transform[] willShowTransforms;
        public Transform[] willHideTransforms;



        [Header("触发后的TimeLine类的行为")]
        [Tooltip("该行为对应的时间线动画单元，一个动画单元由TimeLiness和起止时间点构成")]
        public BehaviourTimeLineUnit timelineUnit;
        protected bool isPlayingTimeLine;
        protected float startTimeForTimeLine;
        internal float progressForTimeLine = 0;

        [Header("触发立即执行的事件")]
        [Space(10)]
        public UnityEvent eventTrigger;

        [Space(10)]
        [Header("触发行为执行完毕（behaviourTime秒）后的触发事件")]
        public UnityEvent eventAfterBehaviour;
        public Camera preCamAfterBehaviour;
        Transform  preCamTargetAfterBehaviour;

        /// <summary>
        /// False from the start of Execute until the coroutine has run eventAfterBehaviour and the
        /// done callback, and it becomes true only after that callback returns. It is read through
        /// HaveFinished.
        /// </summary>
        bool haveFinished = false;
        /// <summary>
        /// True from Execute until the behaviourTime wait ends; Update makes the head follow
        /// preCamera every frame only while this is set.
        /// </summary>
        bool isExecuting;

        internal bool HaveFinished
        {
            get { return haveFinished; }
        }

        protected void Awake()
        {
            // A camera assigned in the Inspector is kept. An empty preCamera is resolved through
            // CtrllerUtility.ParsePreCam, and a target is looked up only when a camera exists.
            if (null == preCamera)
            {
                preCamera = CtrllerUtility.ParsePreCam(transform);
            }

            if(preCameraTarget==null && null!= preCamera)
            {
                preCameraTarget=CtrllerUtility.ParsePreCamTarget(preCamera);
            }


            if ( null!= preCamAfterBehaviour && preCamTargetAfterBehaviour==null)
            {
                preCamTargetAfterBehaviour = CtrllerUtility.ParsePreCamTarget(preCamAfterBehaviour);
            }
        }


        protected void Start()
        {
            ParseBehaviourTime();
        }

        /// <summary>
        /// A non-zero behaviourTime is kept but raised to at least 0.5 s, so 0.2 becomes 0.5 and a
        /// negative value also becomes 0.5. A zero value is replaced by the timeline span:
        /// startTime 2 and stopTime 5 give 3 s, while equal or reversed times fall back to 0.5 s.
        /// </summary>
        protected void ParseBehaviourTime()
        {
            if (behaviourTime != 0)
            {
                behaviourTime = Mathf.Max(0.5f, behaviourTime);
                return;
            }
            if (null!=timelineUnit)
            {
                behaviourTime = Mathf.Max(behaviourTime, timelineUnit.stopTime - timelineUnit.startTime);
            }
            behaviourTime = Mathf.Max(0.5f, behaviourTime);
        }

        protected void Update()
        {
            if(isPlayingTimeLine && behaviourTime>0)
            {
                // Progress is elapsed time divided by behaviourTime, clamped to 0..1. With
                // behaviourTime 3, it is 0.5 after 1.5 s. At 1 the timeline is paused and the flag
                // is cleared, so the pause happens once.
                progressForTimeLine = Mathf.Clamp( ( Time.time- startTimeForTimeLine)/ behaviourTime, 0, 1);
                if (progressForTimeLine>=1)
                {
                    isPlayingTimeLine = false;
                    timelineUnit.Pause();
                }
            }

            if (isExecuting && null!= preCamera && preCamAlignAlways)
            {
                CtrllerManager.instance.myCtrller.head.FollowingPreCam(preCamera, preCameraTarget);
            }
        }

        /// <summary>
        /// 执行。
        /// </summary>
        /// <param name="doneAction">执行完成后要进行的操作</param>
        public virtual void Execute(Action doneAction = null)
        {
            haveFinished = false;
            isExecuting = true;
            if (null!= preCamera && !preCamAlignAlways)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamera, preCameraTarget);
            }
            ExecuteShowOrHideObj();
            ExecutePlayAniamtion();
            eventTrigger?.Invoke();

            StartCoroutine(ExecuteAfterResponsing(doneAction));
        }

        /// <summary>
        /// A call with no arguments binds to this overload rather than to the one with an optional
        /// parameter. It does the same work without a done callback.
        /// </summary>
        public virtual void Execute()
        {
            haveFinished = false;
            isExecuting = true;
            if (null != preCamera && !preCamAlignAlways)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamera, preCameraTarget);
            }
            ExecuteShowOrHideObj();
            ExecutePlayAniamtion();
            eventTrigger?.Invoke();

            StartCoroutine(ExecuteAfterResponsing());
        }

        /// <summary>
        /// Shown objects are activated before hidden ones are deactivated, so a Transform in both
        /// lists ends up inactive. Null entries are skipped.
        /// </summary>
        protected void ExecuteShowOrHideObj()
        {
            if(null!= willShowTransforms)
            {
                foreach (var tran in willShowTransforms)
                {
                    if (null!=tran)
                    {
                        tran.gameObject.SetActive(true);
                    }
                }
            }

            if (null != willHideTransforms)
            {
                foreach (var tran in willHideTransforms)
                {
                    if (null != tran)
                    {
                        tran.gameObject.SetActive(false);
                    }
                }
            }
        }

        protected void  ExecutePlayAniamtion()
        {
            if (null != timelineUnit)
            {
                timelineUnit.Play();
                isPlayingTimeLine = true;
                startTimeForTimeLine = Time.time;
            }
        }

        protected IEnumerator ExecuteAfterResponsing(Action doneAction = null)
        {
            // After Start, behaviourTime is at least 0.5, so the end-of-frame branch is reached
            // only when Execute runs before Start or behaviourTime is later set to zero or below.
            if (behaviourTime > 0)
            {
                yield return new WaitForSeconds(behaviourTime);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
            // Clearing isExecuting ends the per-frame camera following, and one more frame passes
            // before eventAfterBehaviour and the second camera alignment run.
            isExecuting = false;
            yield return 0;
            if (null != eventAfterBehaviour)
            {
                eventAfterBehaviour.Invoke();
            }

            if (null!= preCamAfterBehaviour)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamAfterBehaviour, preCamTargetAfterBehaviour);
            } 
            if (null != doneAction)
            {
                doneAction.Invoke();
            }
            haveFinished = true;
        }

    }

    /// <summary>
    /// 共享行为-行为
    /// </summary>
    public class CommonShareResponseBehaviour : CommonResponseBehaviour
    {
        [Header("当这些条件触发器全部都触发过后自动触发该行为执行")]
        public CommonStepTrigger[] conditonTriggers;
        /// <summary>
        /// Only the Action overload is overridden. The work moves into a coroutine, so the trigger
        /// flags are checked one frame after the call.
        /// </summary>
        public override void Execute(Action doneAction = null)
        {
            StartCoroutine(DelayOneFrameExecute(doneAction));
        }

        protected IEnumerator DelayOneFrameExecute(Action doneAction = null)
        {
            yield return 0;

            bool ifExecute = true;
            // The flags are ANDed across the array, so an empty array leaves ifExecute true and
            // the response runs. When any trigger has not fired, nothing runs and doneAction is
            // never called.
            for (int i = 0, iMax = conditonTriggers.Length; i < iMax; i++)
            {
                ifExecute = ifExecute && conditonTriggers[i].triggered;
            }
            // Runs only when every condition trigger has fired.
            if (ifExecute)
            {
                base.Execute(doneAction);
            }
        }
    }
}
