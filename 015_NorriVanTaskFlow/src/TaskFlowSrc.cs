using GeneralCtrller;
using System.Collections.Generic;
using NorriVan.Course;
using NorriVan.TaskFlow;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskFlowSrc : MonoBehaviour, ITFSrcCellInfo
    {

        internal string srcUrl = "";
    




        public string nameOfMission = "";

        internal List<TFTaskGroup> taskGroupList = new List<TFTaskGroup>();
        internal List<TFTask> taskList = new List<TFTask>();//评估性任务列表，包括操作步骤位置

        internal TaskStepViewer myTaskStepViewer;

        [Header("在场景中创建一个Tag为MainCamera的摄像机，并指定给该参数，即为初始相机位置")]
        public Camera initialCam; //用于记录初始相机
        private Transform initialCamTarget; //用于记录初始相机的注目目标

        [Tooltip("任务概念图")]
        public Texture2D missionImage;

        //任务要求
        [Tooltip("任务要求文字描述")]
        [TextArea(4, 10)]
        public string missionDescription;

        private ModeOfMission modeOfMission;//操作-思考、综合业务
        private float progressValue;
        private float pastTime;
        private string curTaskID = "";
        internal bool willAlignPreCam = true;
        private float startTimeTemp;
        private TFTask curTask;
        private int curTaskNum;

        public string GetSrcUrl()
        {
            return srcUrl;
        }

        internal ModeOfMission CurModeOfMission { get => modeOfMission; }
        public float ProgressValue => progressValue;
        public float score { get; protected set; }
        public float Score => Mathf.RoundToInt(score * 10) / 10f;
        public float PastTime { get => pastTime; }
        public float StatTimeTemp { get => startTimeTemp; set => startTimeTemp = value; }

        internal int totalTaskCount => taskList.Count;
        internal TFTask CurTask { get => curTask; }
        internal int CurTaskNum { get => curTaskNum; }
        public int StepsCount { get; protected set; }
        public int HaveFinishedStepsCount { get; set; }
        public bool FinishedAll { get; protected set; }
        public float TotalUsedTime { get; protected set; }
        public Dictionary<string, TaskDatum> dicIDtoTaskDatum = new Dictionary<string, TaskDatum>();
        public List<TaskDatum> taskDatasList { get; protected set; } = new List<TaskDatum>();//所有任务内的数据！

        internal bool Started { get; private set; }
        public string reportContent { get; protected set; }
        private void Awake()
        {
            //--------------------------资源检测权鉴代码
            if (Application.isEditor && SystemSetting.Instance == null)
            {
                Debug.Log("ImageSpace资源运行检测编辑插件权限");

                GeneralBehaviour.EditorAuthCheck.EditorHeartBeat(this, "gtf",
                    () => { Debug.Log("ImageSpace授权用户正常使用"); },
                        (str) => {
                            Debug.LogError("【cuss】" + str);
#if UNITY_EDITOR
                            UnityEditor.EditorApplication.isPlaying = false;
                            UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
#endif
                        }
                        , (str) =>
                        {
                            Debug.LogError(str);
#if UNITY_EDITOR
                            UnityEditor.EditorApplication.isPlaying = false;
                            UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
#endif
                        });
            }
            else
            {
                Debug.Log("非编辑器中或资源非根物体，无需做ImageSpace编辑插件心跳检测");
            }
            //--------------------------


            //预处理摄像机，主要是在任务评估体的界面空间里查找摄像机并处理
            if (null != initialCam)
            {
                initialCam.enabled = false;//关闭摄像机显示器
                if (initialCam.GetComponent<AudioListener>())
                {
                    Destroy(initialCam.GetComponent<AudioListener>());
                }

                if (null == initialCamTarget)
                {
                    initialCamTarget = CtrllerUtility.ParsePreCamTarget(transform, initialCam);
                }
            }

            TFTaskGroup[] myTFTaskGroupList = transform.Find("TaskGroupContent").GetComponentsInChildren<TFTaskGroup>();
            for (int i = 0, iMax = myTFTaskGroupList.Length; i < iMax; i++)
            {
                TFTask[] tempArrayOfOneTaskGroup = myTFTaskGroupList[i].transform.GetComponentsInChildren<TFTask>();
                for (int j = 0, jMax = tempArrayOfOneTaskGroup.Length; j < jMax; j++)
                {
                    TFTask myNewTFTask = tempArrayOfOneTaskGroup[j];
                    myNewTFTask.SetTaskID = i.ToString() + "-" + j.ToString();
                    taskList.Add(tempArrayOfOneTaskGroup[j]);
                    myTFTaskGroupList[i].tasksList.Add(myNewTFTask);
                }
                taskGroupList.Add(myTFTaskGroupList[i]);
            }

            InitializeData();
        }

        private void Start()
        {

            if (!Application.isEditor && SystemSetting.Instance == null)
            {
                MsgWinManager.Instance.ShowMsg("独立运行时，必须基于ImageSpace客户端进行发布运行", "确定", () => { Application.Quit(); }, () => { Application.Quit(); });
            }

            if (taskList.Count == 0)
            {
                Debug.Log("任务没有具体的子任务步骤");
                return;
            }

            float tempSum = 0;
            int fullScoreNotZeroCount = 0;
            for (int i = 0, iMax = taskList.Count; i < iMax; i++)
            {
                if (taskList[i].fullScoreOfTask > 0)
                {
                    tempSum += taskList[i].fullScoreOfTask;
                    fullScoreNotZeroCount++;
                }
                StepsCount += taskList[i].steps.Length; //可能有连续几个步骤在同一个任务步骤项中，所以以steps数量为主
            }

            //确定每项任务的分数以及自身每个步骤的分数
            float tempMissionDivScore = 0;
            if (tempSum > 100)
            {
                //任务平均分配
                tempMissionDivScore = 100f / taskList.Count;
                for (int i = 0, iMax = taskList.Count; i < iMax; i++)
                {
                    taskList[i].fullScoreOfTask = tempMissionDivScore;
                    taskList[i].SetStepScore();
                }
            }
            else
            {
                //剩余分数在其他分数为零中平均分配
                tempMissionDivScore = (100 - tempSum) / (taskList.Count - fullScoreNotZeroCount);
                for (int i = 0, iMax = taskList.Count; i < iMax; i++)
                {
                    if (taskList[i].fullScoreOfTask == 0)
                    {
                        taskList[i].fullScoreOfTask = tempMissionDivScore;
                    }
                    // 预设了分数的任务也要把分数分到步骤上
                    taskList[i].SetStepScore();
                }
            }
            if (null != initialCam)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(initialCam, initialCamTarget, null);
            }
        }

        internal void InitializeFirstTask()
        {
            Started = true;
            curTask = taskList[curTaskNum];
            curTask.Enter();
        }

        // Update is called once per frame
        void Update()
        {
            if (startTimeTemp > 0)
            {
                pastTime = Time.time - startTimeTemp;
            }
        }

        public void AddSrcOpDataContainer() {
            gameObject.AddComponent<TaskFlowOpDataContainer>();
        }

        internal void SetCurModeOfMission(ModeOfMission _modeOfMission) {
            modeOfMission = _modeOfMission;
        }

        internal void JudgeMissionFinished()
        {

        }

        private void UpdateScore(TFTask curTask)
        {
            score = Mathf.Clamp(score + curTask.GetScore, 0f, 100f);
        }
        public TFTask GetTaskByTransName(string transName) {
            for (int i = 0, iMax = taskList.Count; i<iMax;i++) {
                if (taskList[i].transform.name == transName) {
                    return taskList[i];
                }
            }
            return null;
        }


        public bool FinishCurTask()
        {
            if (curTask == null)
            {
                Debug.Log("当前步骤任务为空，无法进行相应的判断");
                return false;
            }
            if (curTask.HaveMatchedNeedCondition)
            {
                FinishTask(curTask);
                Debug.Log(curTask.nameOfTask + "---》要计算当前任务分了：" + curTask.GetScore);

                Debug.Log("TFMission的score：" + Score);

                if (curTaskNum < taskList.Count - 1)
                {
                    curTaskNum++;
                    curTask = taskList[curTaskNum];
                    curTask.Enter();
                    return true;
                }
                else
                {
                    FinishMission();
                    Debug.Log("当前已经是最后一步，没有下一步了");
                    return false;
                }
            }
            else
            {
                Debug.Log("当前步骤的必要条件还没有达到，仅仅控制目标操作步骤指向下一个步骤");
                return false;
            }
        }

        public bool GoToNextStep()
        {
            if (curTask == null)
            {
                Debug.Log("当前步骤任务为空，无法进行相应的判断下一步操作");
                return false;
            }
            if (curTask.HaveMatchedNeedCondition) {

                FinishTask(curTask);

                if (curTaskNum < taskList.Count - 1)
                {
                    curTaskNum++;
                    curTask = taskList[curTaskNum];
                    curTask.Enter();
                    return true;
                }
                else
                {
                    FinishMission();
                    Debug.Log("当前已经是最后一步，没有下一步了");
                    return false;
                }
            }
            else
            {
                Debug.Log("当前步骤的必要条件还没有达到，仅仅控制目标操作步骤指向下一个步骤");
                return false;
            }
        }

 

        private void FinishTask(TFTask tFTask)
        {           
            progressValue = HaveFinishedStepsCount * 1.0f / StepsCount;//除的时候要有小数点，因为 int / int是int
            tFTask.FinishOnlyByTFMission();

            UpdateScore(tFTask);
        }

        private void FinishMission()
        {
            progressValue = 1;
            FinishedAll = true;
            TotalUsedTime = PastTime;
            myTaskStepViewer.FinishMission();
        }

        public void InitializeData()
        {
            var leafArray = GetComponentsInChildren<TaskDatum>();//包括数据以及小资源数据

            for (int i = 0; i < leafArray.Length; i++)
            {
                RegDatum(leafArray[i]);
            }
        }
        public TaskDatum FindDatum(string _id)
        {
            if (dicIDtoTaskDatum.ContainsKey(_id))
            {
                return dicIDtoTaskDatum[_id];
            }
            Debug.LogFormat("任务中不包含该项数据{0};",_id);
            return null;
        }

        private void RegDatum(TaskDatum _taskDatum)
        {
            taskDatasList.Add(_taskDatum);

            if (dicIDtoTaskDatum.ContainsKey(_taskDatum.id))
            {
                Debug.LogFormat("字典中已经包含id为{0}的物体", _taskDatum.id);
                dicIDtoTaskDatum[_taskDatum.id] = _taskDatum;
            }
            else
            {
                dicIDtoTaskDatum.Add(_taskDatum.id, _taskDatum);
            }
        }


        internal void SetReportContent(string content) {
            reportContent = content;
        }
    }

}
