/*
 * Holds the state of one task resource: its tracked step objects, score split, progress, elapsed
 * time and report text. Awake gathers the tracked objects and spreads 100 points across them.
 * OverrideSrcInfo can then replace names, targets and step settings from an XML node. InitializeUI
 * spawns the info viewer and a button that reopens it. Tracked objects report back through
 * UpdateFinishingStep. When every step is done, or every end condition matches, FinishMission
 * freezes the total time and tells the viewer. The viewer must exist before the mission finishes
 * or Destroy is called.
 */
using System.Collections.Generic;
using System.Xml;
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 通用任务资源的信息
    /// </summary>
    public class GeneralSrcInfo : MonoBehaviour, IGeneralSrcInfo
    {
        internal GeneralSrcInfoViewer mySrcInfoViewer;      //已加载的UI视图物体脚本
        [Header("任务名称")]
        public string nameOfSource = "";    //任务名称
        public ImgTxtUnit[] targetInfos;    //目标描述
        private float progressValue;        //任务进度值
        public float ProgressValue { get => progressValue; }    //任务进度值属性
        internal float score { get; set; }          //得分数值
        /// <summary>
        /// Rounds to one decimal. For example, a raw score of 12.345 becomes RoundToInt(123.45) =
        /// 123, which gives 12.3.
        /// </summary>
        public float Score { get => Mathf.RoundToInt(score * 10) / 10f; }      //得分属性
        public float PastTime { get; private set; }          //已耗时间
        /// <summary>
        /// Holds a Time.time start stamp. A value of 0 or less means timing has not started, and
        /// PastTime is not updated.
        /// </summary>
        internal float StatTimeTemp { get; set; }       //计时，供给PastTime计算
        /// <summary>
        /// Set once in Awake from the list size, so objects added to the list later are not
        /// counted.
        /// </summary>
        public int TrackedObjectsCount { get; protected set; } = 0;   //追踪对象的数量
        public List<GeneralTrackedObject> coreTrackedObjects = new List<GeneralTrackedObject>();  //追踪对象集合
        internal SrcSimpleOpStep preSimpleOpStep;    //上一个简单步骤
        internal List<SrcSimpleOpStep> srcSimpleOpSteps = new List<SrcSimpleOpStep>();//资源操作步骤集合，该数据用于记录该步骤花费的时间，添加额外的动画什么的，目前暂未被用到。
        internal GeneralTrackedObject focusTrackedObj;      //当前关注的追踪对象
        internal long startStampNextStep { get; set; }    //下一步骤开始的时间戳
        public int HaveFinishedStepsCount { get; set; }  //已完成步骤数量
        public bool FinishedAll { get; protected set; } = false; //是否已完成所有步骤
        public float TotalUsedTime { get; protected set; }  //本资源共计花费时间
        internal bool Started { get; private set; }  //是否启动任务
        [Header("整个资源启动初始化想要执行的事件")]
        public UnityEvent initializingEvent;
        [Header("点击任务正式开始是执行的事件")]
        public UnityEvent missionStartingEvent;
        [Header("本资源的结束状态的条件")]
        public ObjConditionStatus[] endSignConditionOfSource;//本资源结束的标记物体

        public string reportContent { get; protected set; }

        /// <summary>
        /// Searches child objects for tracked objects only when none were assigned in the
        /// inspector. The count must be fixed before InitializeOpScore divides by it.
        /// </summary>
        private void Awake()
        {
            //没有手动点选追踪对象则自动寻找
            if (coreTrackedObjects.Count == 0)
            {
                GeneralTrackedObject[] arr = GetComponentsInChildren<GeneralTrackedObject>();
                coreTrackedObjects.AddRange(arr);
            }
            TrackedObjectsCount = coreTrackedObjects.Count;
            InitializeOpScore();
        }

        /// <summary>
        /// 初始化步骤的总分值，未手动设定fullScoreOfStep的均分剩余得分
        /// </summary>
        public void InitializeOpScore()
        {
            if (TrackedObjectsCount == 0)
            {
                Debug.Log("任务没有具体的子任务步骤");
                return;
            }
            // Adds up the preset scores and counts the steps that have a score above 0.
            float all = 0;
            int count = 0;
            for (int i = 0; i < TrackedObjectsCount; i++)
            {
                if (coreTrackedObjects[i].fullScoreOfStep > 0)
                {
                    all += coreTrackedObjects[i].fullScoreOfStep;
                    count++;
                }
            }
            float nums = 0;
            // If the preset scores go over 100, every preset is discarded and all steps share 100
            // equally, rounded to 3 decimals. For example, 3 steps get RoundToInt(33333.33) / 1000
            // = 33.333 each.
            if (all > 100)
            {
                nums = Mathf.RoundToInt(100f / coreTrackedObjects.Count * 1000) / 1000f;
                for (int i = 0, j = coreTrackedObjects.Count; i < j; i++)
                {
                    coreTrackedObjects[i].SetFullScoreOfStep(nums);
                }
            }
            else
            {
                // If every step has a preset score and the total is 100 or less, nothing changes,
                // and the total may stay below 100.
                if (TrackedObjectsCount > count)
                {
                    // Splits what is left of 100 among the steps with no score. For example, with
                    // 4 steps, two preset at 30 and 20, the remaining 50 is split into 25 each.
                    // Only steps at exactly 0 receive a share.
                    nums = Mathf.RoundToInt(((100f - all) / (coreTrackedObjects.Count - count)) * 1000) / 1000f;
                    for (int i = 0, j = coreTrackedObjects.Count; i < j; i++)
                    {
                        if (coreTrackedObjects[i].fullScoreOfStep == 0)
                        {
                            coreTrackedObjects[i].SetFullScoreOfStep(nums);
                        }
                    }
                }
            }
        }

        private void Start()
        {
            initializingEvent?.Invoke();
        }

        /// <summary>
        /// 开始任务
        /// </summary>
        public void StartMission()
        {
            missionStartingEvent?.Invoke();
        }

        /// <summary>
        /// 复写任务说明信息
        /// </summary>
        /// <param name="xn"></param>
        public void OverrideSrcInfo(XmlNode xn = null)
        {
            // A null node keeps the inspector values unchanged.
            if (xn == null)
            {
                Debug.Log("无外部复写信息。");
                return;
            }
            XmlElement xe = xn as XmlElement;
            if (xe.HasAttribute("nameOfSource"))
            {
                nameOfSource = xe.GetAttribute("nameOfSource");
            }
            // The targetInfo children are read only when the element carries a targetInfos
            // attribute. Nodes beyond the array length are ignored, and an empty imgUrl does not
            // overwrite the existing image.
            if (xe.HasAttribute("targetInfos"))
            {
                XmlNodeList xnl = xe.SelectNodes($"targetInfos/targetInfo");
                for (int i = 0; i < xnl.Count; i++)
                {
                    if (i >= targetInfos.Length) break;
                    XmlElement xe2 = xnl[i] as XmlElement;
                    if (xe2.HasAttribute("imgUrl") && xe2.GetAttribute("imgUrl") != "")
                    {
                        targetInfos[i].imgUrl = xe2.GetAttribute("imgUrl");
                    }
                    if (xe2.HasAttribute("text"))
                    {
                        targetInfos[i].text = xe2.GetAttribute("text");
                    }
                }
            }
            // Each trackedObj is found by a path relative to this transform. Entries whose path or
            // GeneralTrackedObject component is missing are skipped without notice.
            XmlNodeList xnl2 = xe.SelectNodes($"trackedObjs/trackedObj");
            for (int i = 0; i < xnl2.Count; i++)
            {
                XmlElement ccEle = xnl2[i] as XmlElement;
                if (ccEle.HasAttribute("tranPath"))
                {
                    string key = ccEle.GetAttribute("tranPath");
                    //根据URL找到对象
                    Transform tran = transform.Find(key);
                    if (tran == null) continue;
                    GeneralTrackedObject cc = tran.GetComponent<GeneralTrackedObject>();
                    if (cc == null) continue;
                    if (ccEle.HasAttribute("stepName"))
                    {
                        cc.stepName = ccEle.GetAttribute("stepName");
                    }
                    if (ccEle.HasAttribute("expectTime"))
                    {
                        // If parsing fails, TryParse writes 0 into the field. The same happens for
                        // fullScoreOfStep below.
                        int.TryParse(ccEle.GetAttribute("expectTime"), out cc.expectTime);
                    }
                    if (ccEle.HasAttribute("fullScoreOfStep"))
                    {
                        float.TryParse(ccEle.GetAttribute("fullScoreOfStep"), out cc.fullScoreOfStep);
                    }
                    if (ccEle.HasAttribute("tipsContent"))
                    {
                        cc.tipsContent = ccEle.GetAttribute("tipsContent");
                    }
                }
            }
        }

        //添加资源步骤操作数据容器，目前作用为存储简单步骤的执行时间。
        public void AddSrcOpDataContainer() => gameObject.AddComponent<GeneralSrcOpDataContainer>();

        /// <summary>
        /// 初始化资源UI
        /// </summary>
        /// <param name="uiParent">UI的父节点</param>
        public GameObject InitializeUI(RectTransform uiParent = null, bool canSubmitReport = true)
        {
            // Loads the viewer prefab from Resources. On WebGl it is placed like the trigger
            // viewer, 80% toward the head's parent, and its local x and y are then zeroed.
            // Otherwise it is aligned to its canvas only when a parent is given.
            RectTransform rect = Object.Instantiate(Resources.Load<RectTransform>("GeneralSrcInfoViewer"), uiParent);
            if (CtrllerManager.instance.screenType == ScreenType.WebGl)
            {
                rect.position = CtrllerManager.instance.myCtrller.head.transform.position + (CtrllerManager.instance.myCtrller.head.transform.parent.position - CtrllerManager.instance.myCtrller.head.transform.position) * .8f;
                rect.localScale = Vector3.one;
                rect.localEulerAngles = Vector3.zero;
                rect.localPosition = new Vector3(0, 0, rect.localPosition.z);
            }
            else if (uiParent != null)
            {
                rect.position = rect.GetComponentInParent<Canvas>().transform.position;
                rect.localScale = Vector3.one;
                rect.localEulerAngles = Vector3.zero;
                rect.localPosition = new Vector3(rect.localPosition.x, rect.localPosition.y, 0);
            }
            mySrcInfoViewer = rect.gameObject.GetComponent<GeneralSrcInfoViewer>();
            mySrcInfoViewer.LoadUIOfGeneralSrcInfo(this, canSubmitReport);

            // A separate button, created under the same parent, reopens the viewer each time it is
            // clicked.
            Object.Instantiate(Resources.Load<RectTransform>("GeneralSrcInfoBtn"), uiParent).GetComponent<Button>().onClick.AddListener(() =>
            {
                mySrcInfoViewer.OpenWindow();
            });

            return rect.gameObject;
        }

        //释放预设资源
        public void Destroy()
        {
            // Needs InitializeUI to have run first; otherwise mySrcInfoViewer is null.
            Destroy(mySrcInfoViewer.gameObject);
            Destroy(gameObject);
        }

        private void Update()
        {
            // When the start stamp is cleared, PastTime keeps its last value.
            if (StatTimeTemp > 0)
            {
                PastTime = Time.time - StatTimeTemp;
            }
        }

        //更新已完成步骤，由 GeneralTrackedObject 对象调用
        internal void UpdateFinishingStep(GeneralTrackedObject _obj)
        {
            bool finished = false;
            if (TrackedObjectsCount > 0)
            {
                // Progress is the ratio of finished steps to all steps. For example, 3 of 4 gives
                // 0.75.
                progressValue = HaveFinishedStepsCount * 1f / TrackedObjectsCount;
                finished = HaveFinishedStepsCount == TrackedObjectsCount;
            }
            else
            {
                //没有GeneralTrackedObject对象作为步骤跟踪，通过endSignConditionOfSource集合内的对象全部满足status状态来确认本资源任务完成。
                if (endSignConditionOfSource.Length > 0)
                {
                    // Finishing needs every target object in every condition to match its expected
                    // active state. The break leaves only the inner loop. With no conditions at
                    // all, finished stays false.
                    finished = true;
                    for (int j = 0, c = endSignConditionOfSource.Length; j < c; j++)
                    {
                        for (int i = 0, l = endSignConditionOfSource[j].targetGObjs.Length; i < l; i++)
                        {
                            if (endSignConditionOfSource[j].targetGObjs[i].activeInHierarchy != endSignConditionOfSource[j].activeStatusForGettingCondition)
                            {
                                finished = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (finished)
            {
                FinishMission();
            }
        }

        //更新最近一个简单操作步骤的结束时间
        internal void UpdatePreSimpleOpStep()
        {
            if (preSimpleOpStep != null)
            {
                // Stamps the wall-clock end time on the most recent simple step, if there is one.
                preSimpleOpStep.endTime = System.DateTime.Now;
            }
        }

        //声明所有操作步骤已完成
        private void FinishMission()
        {
            // Clears the current focus, sets progress to full and copies the current PastTime as
            // the total time before telling the viewer.
            focusTrackedObj = null;
            preSimpleOpStep = null;
            progressValue = 1;
            FinishedAll = true;
            TotalUsedTime = PastTime;
            mySrcInfoViewer.UpdateFinishingMission();
        }

        //执行结果报告内容
        internal void SetReportContent(string content)
        {
            // Stores the report text for later reading through reportContent.
            reportContent = content;
        }
    }

}
