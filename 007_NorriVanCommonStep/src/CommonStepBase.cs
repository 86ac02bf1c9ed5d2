/*
 * Gives one mission step its state: whether it is active and finished, how it is scored, the
 * SrcOpStep it records for the report, and how it is undone. Awake finds the parent
 * CommonMissionSrc and CommonStepGroup. Start registers the step with each predecessor in
 * preCommonSteps, so a predecessor's FinishSelf can activate it once all its predecessors are
 * finished. Deductions from tips, auto-execution or wrong actions add up in minusScoreOfStep until
 * FinishSelf turns them into the step score and adds that to the mission score once. Undo rolls
 * back the finished state and counters, optionally the score, and resets direct successors.
 */
using System.Collections.Generic;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{
    public abstract class CommonStepBase : MonoBehaviour
    {
        /// <summary>
        /// 任务步驱动
        /// </summary>
        #region 步骤驱动相关的，可以外部注入进来
        internal IStepDriver myDriver;
        /// <summary>
        /// 	 ///是否是激活的交互步骤
        /// </summary>
        public bool IsActiveStep { get; protected set; }
        /// <summary>
        /// 该步骤是否处于可交互状态，这个用来给其它脚本查询的，除了内置的任务触发器器的状态是一样的情况以外
        /// </summary>
        public virtual bool TrigerIsActive { get { return myDriver == null || myDriver.IsInteractable();} }
        #endregion



        /// <summary>
        /// 步骤所属的的任务源
        /// </summary>
        public CommonMissionSrc MyCommonMissionSrc { get; protected set; }


        /// <summary>
        /// 该步骤的名称
        /// </summary>
        [Header("该步骤的名称")]
        public string stepName = "";




        /// <summary>
        /// Read by CalScoreOfStep: when above zero, time beyond it costs up to half of the full
        /// score.
        /// </summary>
        [Header("本步骤期望的完成时长（上一步结束这一步触发的时长），为0不计时，步骤触发超时将扣分")]
        public int expectTime;

        [Header("该步骤的总分，为0自动均分分数，非0则按指定的分数计")]
        public float fullScoreOfStep;
        /// <summary>
        /// Full score rounded to one decimal: 3.333 gives 33.33, rounded to 33, then 3.3.
        /// </summary>
        public float GetFullScoreOfStep { get { return Mathf.RoundToInt(fullScoreOfStep * 10) / 10f; } }

        /// <summary>
        /// 该步一句的得分
        /// </summary>
        public float scoreOfStep { get; protected set; }
        /// <summary>
        /// 最终获取的分数
        /// </summary>
        public float GetScore { get; internal set; }
        /// <summary>
        /// 该步开始这一步获得的分数的百分比
        /// </summary>
        public float percentScoreOfStepPercent { get; protected set; }


        /// <summary>
        /// 步骤是否完成，是否已经触发
        /// </summary>
        public bool IsFinished { get; protected set; }

      

        [Header("该步骤所要做的操作提示文本")]
        [TextArea(1, 8)]
        public string tipsContent;


        /// <summary>
        /// 该步骤所属的组
        /// </summary>
        public CommonStepGroup MyGroup { get; protected set; }

       

        [Header("该步骤提示的时候机位，不设置的话，会自动在子物体中找到一个Camera作为机位")]
        /// <summary>
        /// ///步骤对应的机位，不赋值会自动获取到步骤上第一个Camera     
        /// </summary>
        public Camera tipCamera;
        protected Transform tipCameraTarget;//步骤机位看向的目标，自动生成
        
        /// <summary>
        /// 步骤的源记录，学习报告的元数据
        /// </summary>
        public SrcOpStep srcOpStep { get; protected set; }



        [Header("前置任务步骤，设置以后该步骤将默认为非激活状态，所有前置步骤完成自动切换为激活状态")]
        /// <summary>
        /// 前置任务步骤，设置以后该步骤将默认为非激活状态，所有前置步骤完成自动切换为激活状态
        /// </summary>
        public CommonStepBase[] preCommonSteps;
        /// <summary>
        /// 是否前置步骤都完成了
        /// </summary>
        bool preStepsFinished = true;
        /// <summary>
        /// 后续步骤
        /// </summary>
        protected List<CommonStepBase> myPostPositionSteps;


        /// <summary>
        /// 步骤由非激活状态切换为激活状态时执行的事件，
        /// 经过实验前置步骤的执行前面都会更新激活，激活是一个持续不断的过程，所以这个事件会在激活状态进行前面反复执行；
        /// 激活仅在前置步骤都执行完毕时进行，只会执行一次
        /// </summary>
        [Header("步骤从非激活状态切换为激活状态时执行的事件，仅在具有前置步骤的情况下有效")]
        public UnityEvent stepSwitchActiveEvent;//步骤切换为激活状态时执行的事件；


        /// <summary>
        /// Invoked at the end of every SetStepActive call, after the UI colours have been updated.
        /// </summary>
        internal System.Action uiEventActiving;
        

        /// <summary>
        /// 该步骤完成时要执行的自定义事件
        /// </summary>
        [Header("触发完成该步骤时触发的事件")]
        public UnityEvent finishEvent;
        /// <summary>
        /// Invoked last in FinishSelf, after the group and the mission have been told of the
        /// finish.
        /// </summary>
        internal System.Action uiActionFinishingEvent;


        /// <summary>
        /// 当前步骤完成后，其它任意步骤执行一个UnityEvent事件
        /// </summary>
       [Header("本步骤执行完，其它任意步骤执行则本步骤失去焦点，失去焦点时执行的事件，")]
        public UnityEvent unfocusingEvent;//失去焦点事件




        /// <summary>
        /// //////////////////////////////提示与撤销//////////////////////////////
        /// </summary>

        bool lockScore;
        /// <summary>
        /// Running total of deductions, clamped between 0 and fullScoreOfStep; CalScoreOfStep reads
        /// it, and only an undo with resetScoreAfterUndo sets it back to 0.
        /// </summary>
        float minusScoreOfStep;

        /// <summary>
        /// UpdateUIAfterUndoStep does nothing while statusImg is null; once it is set, myTipsBtn
        /// and myAutoExecuteBtn are used there too.
        /// </summary>
        internal Image statusImg;
        internal Button myTipsBtn;
        internal Button myAutoExecuteBtn;
        internal Button myUndoBtn;


        [Header("执行撤销的时候要执行的UnityEvent事件(需要撤销的状态需要自行设置）,goToTipsCamera决定是否在撤销后将摄像机设置到TipsCamera的位置,resetScoreAfterUndo决定撤销后分数是否重置")]
        public UnityEvent undoEvent;
        public bool goToTipsCameraAfterUndo;
        public bool resetScoreAfterUndo;


        /// <summary>
        /// Counts every FinishSelf call, including repeat finishes after an undo, and is copied
        /// into the record's repeatCount.
        /// </summary>
        protected int repeatCount = 0;

        /// <summary>
        /// Zero until the first record, then fixed to the mission's startStampNextStep at that
        /// moment, so repeat finishes keep the first start time.
        /// </summary>
        protected long startStamp;

        /// <summary>
        /// Stays -1 until the first record, which sets it to the mission's finished count.
        /// </summary>
        protected int seq = -1;//在score1.0中使用有效

        /// <summary>
        /// GetComponentInParent also checks this GameObject itself; ParsePreCam runs here so
        /// tipCamera is prepared before any later tips call.
        /// </summary>
        protected virtual void Awake()
        {
            MyCommonMissionSrc = transform.GetComponentInParent<CommonMissionSrc>();
            MyGroup = transform.GetComponentInParent<CommonStepGroup>();
            if (stepName == "")
            {
                stepName = "步骤";
            }
            ParsePreCam();
        }
        /// <summary>
        /// 注册后置步骤
        /// </summary>
        /// <param name="_step"></param>
        internal void RegPostPositionStep(CommonStepBase _step)
        {
            // Adding the same successor again is ignored, so it is notified once per finish.
            if (myPostPositionSteps == null)
            {
                myPostPositionSteps = new List<CommonStepBase>();
            }
            if (!myPostPositionSteps.Contains(_step))
            {
                myPostPositionSteps.Add(_step);
            }
        }
        /// <summary>
        /// 初始化步骤上的相机组件
        /// </summary>
        protected void ParsePreCam()
        {
            //初始化步骤机位
            if (tipCamera == null)
            {
                // The true argument lets cameras on inactive children be found.
                tipCamera = transform.GetComponentInChildren<Camera>(true);
            }
            //初始化完提示机位以后 初始化机位看看的目标位置
            if (tipCamera != null)
            {
                if (tipCamera.transform.childCount > 0)
                {
                    // An existing first child is reused as the look target, with x and y zeroed so
                    // it lies on the camera's forward axis at its own depth.
                    tipCameraTarget = tipCamera.transform.GetChild(0);
                    tipCameraTarget.localPosition = new Vector3(0, 0, tipCameraTarget.localPosition.z);
                }
                else
                {
                    // Without a child, a new target object is placed one unit in front of the
                    // camera.
                    GameObject go = new GameObject();
                   tipCameraTarget = go.transform;
                   tipCameraTarget.SetParent(tipCamera.transform);
                   tipCameraTarget.localPosition = new Vector3(0, 0, 1f);
                }
               
            // The camera only serves as a pose for AlignHeadToPreCam, so it is kept from
            // rendering.
            tipCamera.enabled = false;
            

                if (tipCamera.GetComponent<AudioListener>() != null)
                {
                    Destroy(tipCamera.GetComponent<AudioListener>());
                }
            }
            //获取子物体上的所有的AudioListener
            foreach (AudioListener temp in transform.GetComponentsInChildren<AudioListener>(true))
            {
                Destroy(temp);
            }

        }
        /// <summary>
        /// A step with predecessors starts inactive and waits for UpdatePreStepsFinished. srcOpStep
        /// is created only here, so the scoring methods that write to it must not run before Start.
        /// </summary>
        protected virtual void Start()
        {

            //判断一下前置步骤是否为空，前置步骤为空，前置步骤完成状态保持为true，
            //否则设置为false并且非激活的状态；
            if (preCommonSteps != null && preCommonSteps.Length != 0)
            {
                preStepsFinished = false;
                SetStepActive(false);
                for (int i = 0, imax = preCommonSteps.Length; i < imax; i++)
                {
                    preCommonSteps[i].RegPostPositionStep(this);
                }
            }
            srcOpStep = new SrcOpStep();
        }
        /// <summary>
        /// 设置步骤的总得分，平时默认没有设置的话会均分到每一步，单独设置总的得分以后，会按照设置的得分为新的总分来获取
        /// </summary>
        /// <param name="f"></param>
        public void SetFullScoreOfStep(float f)
        {
            this.fullScoreOfStep = f;
        }
        /// <summary>
        /// 自动完成步骤
        /// </summary>
        public void AutoExecuteStep()
        {
            // The whole step score is deducted, so this finish scores 0, unless an earlier finish
            // has already locked the score.
            MinusScoreOfStep(fullScoreOfStep, "正在自动完成本步骤操作，自动完成步骤不得分。");

            OnAutoExecuteStep();
            if (myDriver != null)
            {
                myDriver.AutoExecute(this.gameObject);
            }
           
        }
        protected virtual void OnAutoExecuteStep()
        { }


        /// <summary>
        /// 前置步骤完成
        /// </summary>
        internal void UpdatePreStepsFinished()
        {
           // Called by each predecessor's FinishSelf. The step is activated only when every
           // predecessor reports IsFinished, and is never deactivated here. It is reached only
           // through registration, so preCommonSteps is non-empty.
           bool tempFinished = true;
            for (int i = 0, imax = preCommonSteps.Length; i < imax; i++)
            {
                tempFinished = tempFinished && preCommonSteps[i].IsFinished;
            }
            preStepsFinished = tempFinished;
            if (preStepsFinished)
            {
                SetStepActive(true);
            }
        }

        /// <summary>
        /// 完成这一步要做的工作，这里只做简单操作，具体自定义的东西会在完成自己的事件中设置，和重置自己的状态
        /// </summary>
        internal void FinishSelf()
        {
            repeatCount++;//重复次数累加
            finishEvent?.Invoke();//要执行一个完成的事件
            MyCommonMissionSrc.FocusStep(this);//让自身焦点到自己上，其他的都失去焦点

            // The finished count follows IsFinished, so a finish after an undo counts again. The
            // score is added once; the lock is released only by an undo with score reset, so a
            // repeat finish cannot add the score twice.
            if (!IsFinished)
            {
                MyCommonMissionSrc.HaveFinishedStepsCount++;
            }
            if (!lockScore)
            {
                CalScoreOfStep();
                // Added only while unlocked, with the mission score kept between 0 and 100.
                MyCommonMissionSrc.score = Mathf.Clamp(MyCommonMissionSrc.score+scoreOfStep,0,100);
                lockScore = true;
            }
            
            
            // Set after the checks above, which need the old value, and before the successors, the
            // record and the group are updated, since UpdatePreStepsFinished and the group's
            // UpdateFinishingStep read it.
            IsFinished = true;//当前步骤已完成，或者已触发
            if (myPostPositionSteps != null)//通知所有的后置步骤，当前已处于完成状态
            {
                for (int i = 0, imax = myPostPositionSteps.Count; i < imax; i++)
                {
                    myPostPositionSteps[i].UpdatePreStepsFinished();
                }
            }
            //更新数据源
            RecordSrcOpStepInfo();

            //更新任务组步骤状态 步骤都完成了重置到下一步 控制是否完成开闭门之类的
            MyGroup.UpdateFinishingStep(this);
            //更新任务源步骤状态
            MyCommonMissionSrc.UpdateFinishingStep(this);

            uiActionFinishingEvent?.Invoke();

            
        }

        void RecordSrcOpStepInfo()
        {
            //第一次完成时间就是开始时间
            if (startStamp == 0)
            {
                startStamp = MyCommonMissionSrc.startStampNextStep;
            }
            //如果没有设置序号，步骤的编号在总序号上累加
            if (seq < 0)
            {
                // The count was already raised in FinishSelf, so the first step to finish gets 1
                // and the third different one gets 3; a step finished again after an undo keeps
                // its first number.
                seq = MyCommonMissionSrc.HaveFinishedStepsCount;
            }
            srcOpStep.seq = this.seq;
            srcOpStep.title = this.stepName;
            srcOpStep.endTime = GeneralUtility.GetLongTimeStamp();
            srcOpStep.startTime = startStamp;
            srcOpStep.timeUsed = (int)((srcOpStep.endTime - srcOpStep.startTime) / 1000);
            // Without an expected time, the time actually used is reported as the expected time.
            srcOpStep.expectTime = expectTime > 0 ? expectTime : srcOpStep.timeUsed;
            // The integer fields truncate, so 7.5 becomes 7; the ori fields keep the float values.
            srcOpStep.maxScore = (int)fullScoreOfStep;
            srcOpStep.score = (int)scoreOfStep;      
            srcOpStep.oriMaxScore = this.fullScoreOfStep;
            srcOpStep.oriScore = scoreOfStep;
            srcOpStep.repeatCount = this.repeatCount;
            // Grades by the share of the full score set in CalScoreOfStep: 0.95 is 优, exactly 0.9
            // is 良, 0.6 is 中, 0.5 is 差. With a full score of 0 the share is NaN, every comparison
            // fails and the grade is 差.
            if (percentScoreOfStepPercent > 0.9f)
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(优)】";
            }
            else if (percentScoreOfStepPercent > 0.7f)
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(良)】";
            }
            else if (percentScoreOfStepPercent > 0.5f)
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(中)】";
            }
            else
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(差)】";
            }
            srcOpStep.remarks = this.tipsContent;
            srcOpStep.ext_data = null;
           
        }
        /// <summary>
        /// 显示该步骤的提示，默认提示方式是文字气泡
        /// </summary>
        internal virtual void ShowStepTips()
        {

            // Shows the tips text, aligns the player's head with the tip camera, forwards to the
            // driver, then deducts a quarter of the full score on each call.
            TipsWinManager.Instance?.ShowTips(tipsContent, 3f);

            
            
            #region 将摄像机调整到步骤的摄像机机位
            if (tipCamera != null && GeneralCtrller.CtrllerManager.instance != null)
            {
               GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera,tipCameraTarget);
                
            }
            #endregion

            if (myDriver != null)
            {
                myDriver.ShowTips();
            }
            MinusOperateScoreOfStepByRatio(0.25f, "显示提示扣1/4的分数；");
            
        }

        /// <summary>
        /// 这种扣分方式，会让提示总分扣完
        /// </summary>
        void CalScoreOfStep()
        {
            // Full 10 with 2.5 deducted gives 7.5; the time check may lower it further, then it is
            // clamped to 0..full and rounded to one decimal for GetScore.
            scoreOfStep = fullScoreOfStep - minusScoreOfStep;//操作步骤得分
            if (Mathf.Approximately(minusScoreOfStep, 0))
            {
                // With no deduction this text replaces scoringModel; the time check below then
                // appends to it.
                srcOpStep.scoringModel = "本步操作合理。";
            }
            if (expectTime > 0)
                CalScoreForTime();
            scoreOfStep = Mathf.Clamp(scoreOfStep, 0, fullScoreOfStep);
            GetScore = Mathf.RoundToInt(scoreOfStep * 10) / 10.0f;
            percentScoreOfStepPercent = scoreOfStep / fullScoreOfStep;//该步骤获得的分数百分比
        }
        void CalScoreForTime()
        {
            // Lateness is the stamp difference divided by 1000 in integer arithmetic, minus
            // expectTime, over expectTime, clamped to 0..1 and halved. With expectTime 30 and a
            // difference of 45000: (45 - 30) / 30 = 0.5, halved to 0.25, so a full score of 10
            // loses 2.5. Without a mission start stamp there is no penalty.
            float tempT = MyCommonMissionSrc.startStampNextStep > 0 ? Mathf.Clamp((float)((GeneralUtility.GetLongTimeStamp() - MyCommonMissionSrc.startStampNextStep) / 1000 - expectTime) / expectTime, 0, 1f) * 0.5f : 0;
            if (tempT > 0)
            {
                scoreOfStep = scoreOfStep - fullScoreOfStep * tempT;
                srcOpStep.scoringModel += "本步操作时间未在期望时段内，按偏离比例扣除部分分数。";
                GetScore = Mathf.RoundToInt(scoreOfStep * 10) / 10.0f;
                percentScoreOfStepPercent = scoreOfStep / fullScoreOfStep;//该步骤获得的分数百分比
            }
            else
                srcOpStep.scoringModel += "在要求时间内完成本步。";
        }


        public void MinusScoreOfStep(float _scoreWillBeMinused,string reason="")
        {
            // Takes an absolute amount, and the total never exceeds the full score: 4 then 8 from
            // a full 10 leaves minusScoreOfStep at 10.
            minusScoreOfStep = Mathf.Clamp(minusScoreOfStep + _scoreWillBeMinused, 0, fullScoreOfStep);//错误操作扣分
            if(string.IsNullOrEmpty(reason))
            {
            reason = "操作错误扣分，扣除" + _scoreWillBeMinused + "分;";
            }
            this.srcOpStep.scoringModel+=reason;
            
             TipsWinManager.Instance?.ShowTips(reason,0);
            
        }
        /// <summary>
        /// 根据比例扣分
        /// </summary>
        /// <param name="rationValue"></param>
        public void MinusOperateScoreOfStepByRatio(float rationValue=1f,string reason="")
        {
            rationValue = Mathf.Clamp(rationValue, 0f, 1f);
            // The deduction is rounded to one decimal: full score 3.3 with ratio 0.25 gives 0.825,
            // then 8, then 0.8.
            float minusValue = Mathf.RoundToInt(fullScoreOfStep*rationValue * 10) / 10f;
            minusScoreOfStep = Mathf.Clamp(minusScoreOfStep + minusValue, 0, fullScoreOfStep);//错误操作扣分
            if(string.IsNullOrEmpty(reason))
            {
                 // The default text states the running total deducted so far, not only this
                 // deduction.
                 reason = "操作错误扣分：从本步骤总分（" + GetFullScoreOfStep + "分）中扣除" + (minusScoreOfStep).ToString("F1")  + "分；" ;
            }
            this.srcOpStep.scoringModel+=reason;
                 TipsWinManager.Instance?.ShowTips(reason,0);
            
        }
 

        public virtual void SetTargetStepForTrigger() { }

        /// <summary>
        /// 设置该步骤的显示状态，状态有：激活、结束、非激活、被切换为非激活（被打断了）等
        /// </summary>
        /// <param name="v"></param>
        public virtual void SetStepActive(bool v) {
            // stepSwitchActiveEvent fires on every activation, including repeated ones while the
            // step is already active.
            IsActiveStep = v;
            //该步骤激活有事件，就执行该事件
            if (IsActiveStep) {
                stepSwitchActiveEvent?.Invoke();
            }
            //处理UI上的显示
            UpdateUIAfterUndoStep();
            uiEventActiving?.Invoke();
           
        }
        ////////////////////////////////////////////////////
        #region 撤销相关
        /// <summary>
        /// 重置步骤
        /// </summary>
        internal virtual void Undo()
        {
            // The undo event and the OnUndoAction hook run first; then the state is rolled back
            // and the group and the mission are told.
            undoEvent?.Invoke();
            OnUndoAction();
            if (goToTipsCameraAfterUndo && tipCamera != null && GeneralCtrller.CtrllerManager.instance != null)
            {
             GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera,tipCameraTarget);
            }
            if (resetScoreAfterUndo)
            {
                // Releasing the lock lets the next finish score again. Without resetScoreAfterUndo
                // the earned score stays in the mission and a repeat finish adds nothing.
                lockScore = false;
                minusScoreOfStep = 0;
                MyCommonMissionSrc.score = Mathf.Clamp(MyCommonMissionSrc.score - scoreOfStep, 0, 100);
                scoreOfStep = 0;
                
            }
            IsFinished = false;
            IsActiveStep = true;
            // Lowered unconditionally, so Undo expects a finished step.
            MyCommonMissionSrc.HaveFinishedStepsCount--;
            if (myUndoBtn != null)
            {
                myUndoBtn.interactable = false;
            }
            //还原后置步骤的状态
            UndoUpdatePostStepsFinished();
            //还原任务组步骤状态 步骤都完成了重置到下一步 控制是否完成开闭门之类的
            MyGroup.UndoUpdateFinishingStep(this);
            //还原任务源步骤状态
            MyCommonMissionSrc.UndoUpdateFinishingStep(this);
            UpdateUIAfterUndoStep();
           
        }
        protected virtual void OnUndoAction()
        { }

       
        internal void UpdateUIAfterUndoStep()
        {
            if (statusImg == null)
            {
                return;
            }
            if (!IsFinished)
            {
                // Only unfinished steps are recoloured: cyan with tip and auto-execute buttons
                // enabled when active and interactable, white with them disabled otherwise.
                if (IsActiveStep && TrigerIsActive) {
                    statusImg.color = Color.cyan;
                    
                    myTipsBtn.interactable = true;
                    myAutoExecuteBtn.interactable = true;
                }
                else{
                    statusImg.color = Color.white;
                   
                    myTipsBtn.interactable = false;
                    myAutoExecuteBtn.interactable = false;
                }
            }
        }
        /// <summary>
        /// 被当前步骤连带的后置步骤也要还原重置状态
        /// </summary>
        internal void UndoUpdatePostStepsFinished()
        {
            // Only direct successors are reset; their own successors are left as they are.
            if (myPostPositionSteps != null)
            {
                for (int i = 0, imax = myPostPositionSteps.Count; i < imax; i++)
                {
                    
                    myPostPositionSteps[i].preStepsFinished = false;
                    myPostPositionSteps[i].SetStepActive(false);
                }
            }
        }
        #endregion
        //////////////////////////////////////

        public virtual void LockStep(){  gameObject.SetActive(false); }
        /// <summary>
        /// Locking and unlocking switch the whole GameObject, with all its components, off and on.
        /// </summary>
        public virtual void UnlockStep() { gameObject.SetActive(true); }
    }

}
