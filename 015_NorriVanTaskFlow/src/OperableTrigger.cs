/*
 * Base for triggers tied to task-flow steps. Awake finds the TaskFlowSrc in the parents and picks
 * a body and camera, and steps register through AddTargetStep. Both ExecuteTrigger and AutoExecute
 * check the step and then set triggerIsExecuting and align or follow the camera. They run the
 * response behaviour, call the derived hook, and start a coroutine. After the behaviour time, or
 * 0.5 s, the coroutine runs OnTriggerAfterResponse and DriveStep, which finishes the matched step.
 * IsInTargetStep must succeed before DriveStep, because it stores the index DriveStep uses.
 */
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 可操作的触发器
    /// </summary>
    public abstract class OperableTrigger : Actor
    {
        /// <summary>
        /// With no TaskFlowSrc above the trigger, IsInTargetStep is always false, so the trigger
        /// never executes.
        /// </summary>
        protected TaskFlowSrc myTaskFlowSrc;
        [Tooltip("触发器的形体GameObject，一般来说触发器本身最好都是空物体，形体GameObject其实就是fbx三维模型，应该为它的子物体")]
        public GameObject myBody;
        [Header("鼠标或射线进入该物体的时候执行的行为")]
        public UnityEvent enterEvent;
        [Header("鼠标或射线离开该物体的时候执行的行为")]
        public UnityEvent exitEvent;
        /// <summary>
        /// AddTargetStep keeps this list free of duplicates.
        /// </summary>
        private List<TFStep> targetSteps = new List<TFStep>();
        internal List<TFStep> TargetSteps { get => targetSteps; }
        /// <summary>
        /// With no registered steps, index 0 is out of range and the list indexer throws.
        /// </summary>
        public TFStep targetStep
        {
            get
            {
                // The index comes from the last IsInTargetStep call; out of its steps (-1) the
                // trigger's first target step is meant.
                return targetSteps[Mathf.Max(curStepNumInList, 0)];
            }
        }

        /// <summary>
        /// Written only by IsInTargetStep: the matched index, or -1 when the last check failed.
        /// </summary>
        int curStepNumInList = -1;


        [Header("触发摄像机设置")]
        [Space(10)]
        public bool followTriggerCamera = false;        //若勾选，则跟随趋势相机运动
        /// <summary>
        /// True from execution start until the post-response step. While it is true, Update
        /// realigns the head to triggerCam every frame.
        /// </summary>
        bool followingTriggerCamera;                    //是否处于随运动相机运动的过程（程序自动识别，如果被设置为物体上的一个组件，只有摄像机子物体可以赋值给该变量）
        [Tooltip("触发器预置摄像机,子物体有激活的摄像机，则运行后会自动认，子物体无激活摄像机，则可以通过拖动的方式赋值，若均无，而对应的Step存在预置的触发摄像机，则运行时Step会自动赋值给到触发器")]
        public Camera triggerCam;                    //摄像机
        protected Transform triggerCamTarget;

        [Header("触发后要执行的行为")]
        public ResponseBehaviour responseBehaviourWhenTrigger;
        /// <summary>
        /// A trigger with no response behaviour counts as already finished.
        /// </summary>
        internal bool ResponseBehaviourHaveFinished                 //加上此属性以后，派生类自动都可以使用此属性
        {
            get
            {
                if (responseBehaviourWhenTrigger == null)
                {
                    return true;
                }

                return responseBehaviourWhenTrigger.HaveFinished;
            }
        }
        protected override void Awake()
        {
            base.Awake();
            myTaskFlowSrc = GetComponentInParent<TaskFlowSrc>();

            // An empty actorName falls back to the object's name. The body falls back to the first
            // child, then to the trigger object itself.
            if (actorName == "")
            {
                actorName = transform.name;
            }             
            if (myBody == null)
            {
                if (transform.childCount > 0)
                {
                    myBody = transform.GetChild(0).gameObject;        //默认第一个体子物体为模型体
                }
            }

            if (myBody == null)
            {
                myBody = gameObject;
            }
            Camera[] cams = transform.GetComponentsInChildren<Camera>();
            // Runs even when no cameras were found. ParsePreCameras runs only when at least one
            // was.
            TriggerUtility.DestroyAudioListenerAtCam(cams);                                             // 摧毁摄像机上的AudioListener监听
            if (cams.Length != 0)                                                                       // 获取摄像机信息
            {
                TriggerUtility.ParsePreCameras(cams, out triggerCam, out triggerCamTarget);
            }
        }


        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        public virtual void AddTargetStep(TFStep step)
        {
            if (!targetSteps.Contains(step))
            {
                targetSteps.Add(step);
            }
        }


        /// <summary>
        /// A step's camera only fills an empty slot, so a camera set in the inspector or found in
        /// Awake is kept.
        /// </summary>
        internal void SetTriggerCam(Camera _cam, Transform _target)
        {
            if (triggerCam == null)
            {
                triggerCam = _cam;
                triggerCamTarget = _target;
            }
            else
            {
                Debug.Log("触发器已自行设置了触发Camera，因此Step中设置的TriggerCamera自动忽略。");
            }
        }

        // 执行方法：以下这一段需要放在所有派生类的最后一个方法中执行
        protected override void Update()           // Update() is called every frame
        {
            base.Update();
            // Derived per-frame logic in OnUpdateTrigger runs only while an execution is in
            // progress.
            if (triggerIsExecuting)
            {
                if (followingTriggerCamera)
                {
                    CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(triggerCam, triggerCamTarget);
                }
                OnUpdateTrigger();
            }
        }
        /// <summary>
        /// Differs from ExecuteTrigger in several ways: it calls IsInTargetStep directly, so there
        /// is no JudgeSpecialCondition and no score deduction. It also shows a 3 s highlight, calls
        /// OnAutoExecute instead of OnExecuteTrigger, and passes ActionAfterResponsing to the
        /// behaviour on the inactive path.
        /// </summary>
        public void AutoExecute()
        {
            if (IsInTargetStep())
            {
                ShowHighlight(3, 1);                                    //显示高亮，持续时间为3s
                triggerIsExecuting = true;                              //可以执行Update()方法
                if (triggerCam != null)
                {
                    if (followTriggerCamera)
                    {
                        followingTriggerCamera = true;
                    }
                    else
                    {
                        CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(triggerCam, triggerCamTarget);    //设置摄像
                    }
                }
                if (responseBehaviourWhenTrigger != null)                              //若存在响应操作
                {
                    responseBehaviourWhenTrigger.Execute();            //触发响应
                }
                OnAutoExecute();
                // StartCoroutine cannot run on an inactive GameObject, so this path finishes the
                // post-response work immediately, in the same order the coroutine uses.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(ExecuteAfterResponsing());              //启动协程，处理后续行为
                }
                else
                {
                    Debug.Log("触发器已经被失活，触发后事件的协程无法被启动，如果要触发器持续可以触发，请不要把触发器本身设置为隐藏。");
                    //如果响应行为还没有完成，立即结束——回归到可以实现触发时的状态
                    if (responseBehaviourWhenTrigger != null)
                    {
                        responseBehaviourWhenTrigger.ExecuteAfterResponsing(ActionAfterResponsing);
                    }

                    if (followTriggerCamera)
                    {
                        followingTriggerCamera = false;
                    }
                    OnTriggerAfterResponse();
                    DriveStep();

                    triggerIsExecuting = false;
                }

                // triggered is set only after the derived hook has run, so hooks still see the
                // previous value.
                if (!allwaysActive)
                {
                    triggered = true;
                }
            }
            else 
            {
                TipsWinManager.Instance?.ShowTips("还没有执行到这一步，不能操作位自动执行", 0f);
                Debug.Log("还没有执行到这一步，不能操作位自动执行");
            }
        }

        protected void UpdateTrigger()
        {
            OnUpdateTrigger();                                         //派生类需要用到的Update()函数
        }


        /// <summary>
        /// JudgeSpecialCondition is virtual, so derived classes can place objects there. A false
        /// result returns before any state changes.
        /// </summary>
        protected void ExecuteTrigger(Hand hand)
        {
            if (!JudgeSpecialCondition(hand))
            {
                return;
            }

            triggerIsExecuting = true;                                 //可以执行Update()方法
            if (triggerCam != null)
            {
                if (followTriggerCamera)
                {
                    followingTriggerCamera = true;
                }
                else
                {
                    CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(triggerCam, triggerCamTarget);    //设置摄像
                }
            }
            if (responseBehaviourWhenTrigger != null)                              //若存在响应操作
            {
                responseBehaviourWhenTrigger.Execute();            //触发响应
            }
            OnExecuteTrigger();
            //执行协程，完成触发之后的后处理
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ExecuteAfterResponsing());              //启动协程，处理后续行为
            }
            else
            {
                Debug.Log("触发器已经被失活，触发后事件的协程无法被启动，如果要触发器持续可以触发，请不要把触发器本身设置为隐藏。");
                //如果响应行为还没有完成，立即结束——回归到可以实现触发时的状态
                if (responseBehaviourWhenTrigger != null)
                {
                    responseBehaviourWhenTrigger.ExecuteAfterResponsing(null);
                }

                if (followTriggerCamera)
                {
                    followingTriggerCamera = false;
                }
                OnTriggerAfterResponse();
                DriveStep();

                triggerIsExecuting = false;
            }

            if (!allwaysActive)
            {
                triggered = true;
            }
        }

        /// <summary>
        /// 触发需要满足的特殊条件
        /// 出步骤，该方法在派生类的本方法中被重载，最外层派生类的基类是该类OperableTrigger
        /// 该方法内也可以依据具体情况作后续操作
        /// </summary>
        /// <param name="_hand"></param>
        /// <returns></returns>
        protected virtual bool JudgeSpecialCondition(Hand _hand)
        {
            // Outside the target steps it plays an error sound and deducts a quarter ratio from
            // the current step's operate score. If there is no current step, it still returns
            // false, just without a deduction.
            if (!IsInTargetStep())  //若当前步骤不是目标步骤报错
            {
                SoundManager.Instance?.PlaySimpleErrorAudioClip();
                var curStep = (myTaskFlowSrc != null && myTaskFlowSrc.CurTask != null) ? myTaskFlowSrc.CurTask.CurStep : null;
                if (curStep != null)
                {
                    curStep.MinusOperateScoreOfStepByRatio(0.25f, "当前步骤不应该做此操作，扣除该步骤内" + (Mathf.RoundToInt((curStep.fullScoreOfStep / 4) * 10) / 10f) + "分，该步骤共" + curStep.GetFullScoreOfStep+ "分");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// 响应操作的后续动作
        /// </summary>
        void ActionAfterResponsing()
        {
            // Passed as the behaviour's callback on the inactive path of AutoExecute.
            OnTriggerAfterResponse();
            DriveStep();
        }

        /// <summary>
        /// 协程方法，执行触发执行完的操作
        /// </summary>
        /// <returns></returns>
        IEnumerator ExecuteAfterResponsing()              //协程方法，执行触发执行完的操作
        {
            if (responseBehaviourWhenTrigger != null)                                      //若存在响应
            {
                // Waits for the behaviour's own time when positive, otherwise 0.5 s. It then tells
                // the behaviour to finish any unfinished part.
                if (responseBehaviourWhenTrigger.behaviourTime > 0)
                {
                    yield return new WaitForSeconds(responseBehaviourWhenTrigger.behaviourTime); // 设置等待时间，等待响应操作完成后再执行下面的动作            
                }
                else
                {
                    yield return new WaitForSeconds(0.5f);              // 等待0.5s
                }

                responseBehaviourWhenTrigger.ExecuteAfterResponsing(null);//响应执行时间到了后响应后行为还没有完成，立即结束
            }
            else 
            {
                yield return new WaitForSeconds(0.5f);              // 等待0.5s
            }

            if (followTriggerCamera)
            {
                followingTriggerCamera = false;
            }
            OnTriggerAfterResponse();
            DriveStep();
            // Cleared last, so OnUpdateTrigger keeps running through the post-response steps.
            triggerIsExecuting = false;        //响应执行时间到了后才能关闭抽象基类的Update()的执行
        }
        #region Protected

        /// <summary>
        /// 执行方法
        /// (1)把派生类Update()方法放置到方法内执行，在父类Update()方法后部调用该方法
        /// </summary>
        protected virtual void OnUpdateTrigger()
        {

        }

        /// <summary>
        /// 触发方法
        /// (1)把出发时需要的操作放置到次方法中
        /// </summary>
        protected virtual void OnExecuteTrigger() 
        {
            
        }

        /// <summary>
        /// 触发后事件
        /// </summary>
        protected virtual void OnTriggerAfterResponse() 
        {

        }

        /// <summary>
        /// Needs curStepNumInList to still be a valid index. When it is -1, the list indexer
        /// throws.
        /// </summary>
        void DriveStep()
        {
            targetSteps[curStepNumInList].FinishSelf();
        }
        #endregion

        #region internal

        /// <summary>
        /// Set after each execution unless allwaysActive is on, and never cleared in this class.
        /// </summary>
        public bool triggered { get; protected set; }

        bool triggerIsExecuting;                              //触发动作正在执行，待执行完后Update()才可以执行

        /// <summary>
        /// When on, triggered is never set, so hooks that read it treat every execution as the
        /// first.
        /// </summary>
        [Header("标记触发器是否始终有效，默认不勾选意味着对应步骤操作后将失活，勾选以为着自始不会再执行后处理为失活")]
        public bool allwaysActive;

        /// <summary>
        /// 自动执行内容
        /// </summary>
        protected abstract void OnAutoExecute();

        /// <summary>
        /// Compares references against the current task's current step. For example, with steps [A,
        /// B] and current step B, it stores index 1 and returns true.
        /// </summary>
        internal bool IsInTargetStep()
        {
            if (myTaskFlowSrc == null || myTaskFlowSrc.CurTask == null)
            {
                return false;
            }

            for (int i = 0, length = targetSteps.Count; i < length; i++)
            {
                if (targetSteps[i] == myTaskFlowSrc.CurTask.CurStep)
                {
                    curStepNumInList = i;
                    return true;
                }
            }

            curStepNumInList = -1;
            return false;
        }
        #endregion
        #region Public

        public void SetTriggerActive(bool v)
        {
            SetColliderActive(v);
        }
        #endregion
    }
}
