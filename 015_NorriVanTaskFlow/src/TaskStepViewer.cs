/*
 * Builds and drives the task-flow panel for a loaded task-flow resource, and keeps its rows in
 * step with the flow's progress. LoadTaskFlowSrc either reopens the resource already loaded or
 * destroys it and loads a new one. When loading succeeds, the loaded TaskFlowSrc is wired back to
 * this viewer and an optional XML file is read to override names, tips and media labels. Only
 * after that does InitializeUI build the group, task and step rows. Each row hands closures to its
 * TFTask or TFStep so the flow controller can fold, unfold and recolour rows and refresh the tips,
 * auto-execute and submit buttons as steps are entered and exited.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GeneralBehaviour;
using System.Xml;
using System.IO;
using System;
using GeneralCtrller;
using NorriVan.Course;

namespace NorriVan.TaskFlow
{

    /// <summary>
    /// Exactly one instance is expected per panel; it owns the loaded source's root object and
    /// rebuilds the row hierarchy under "Scroll View/Viewport/Content" every time a flow finishes
    /// loading.
    /// </summary>
    public class TaskStepViewer : MonoBehaviour
    {
        /// <summary>
        /// Descriptor of the flow now loaded; it is compared by reference in LoadTaskFlowSrc to
        /// decide whether a reload is needed.
        /// </summary>
        TFGeneralTaskFlow myTaskFlow = null;
        /// <summary>
        /// Root GameObject of the loaded source; it stays null while a load is pending or after a
        /// failed load.
        /// </summary>
        GameObject myGO = null;
        /// <summary>
        /// Component on myGO that holds the task groups, the current task and the mission mode;
        /// every button handler reads it.
        /// </summary>
        TaskFlowSrc taskFlowSrc = null;
        public TaskFlowSrc MyTaskFlowSrc
        {
            get { return taskFlowSrc; }
        }
        /// <summary>
        /// Assigned in InitializeTaskFlowInfo; its existing children are destroyed before new group
        /// rows are added.
        /// </summary>
        RectTransform taskGroupItemParent;
        /// <summary>
        /// Instantiated once per TFTaskGroup; it must contain "Title/GroupBtn" and "Title/Name".
        /// </summary>
        public RectTransform taskGroupItemPrefab;
        /// <summary>
        /// Instantiated once per TFTask; the code looks up "TitleBar/NameBtn", "TitleBar/TipsBtn",
        /// "TaskContent/DescBar/DescText", "TaskContent/MediaBtns" and "TaskContent/StepList" by
        /// path, so renaming them breaks the build.
        /// </summary>
        public RectTransform taskItemPrefab;
        /// <summary>
        /// One per TFStep, with "NumBG/Num" and "StepDesc" text children and an Image that is
        /// recoloured on enter and exit.
        /// </summary>
        public RectTransform stepItemPrefab;
        /// <summary>
        /// One per extra media item; it needs an "Image" child for the type icon, a Text child and
        /// a Button.
        /// </summary>
        public RectTransform srcBtnPrefab;
        /// <summary>
        /// Group button sprites, swapped to match TFTaskGroup.isFold when the row is built and on
        /// every click.
        /// </summary>
        public Sprite unfoldSprite;
        public Sprite foldSprite;

        RectTransform myRectTran;
        CanvasGroup myCanvasGroup;
        /// <summary>
        /// Layout components refreshed by RefreshUpdateLayout; the three cur* fields are re-read
        /// from the current task on every refresh.
        /// </summary>
        UpdateLayout allGrpUpdateLayout;
        UpdateLayout curGrpUpdateLayout;
        UpdateLayout curTaskUpdateLayout;
        UpdateLayout curTaskContentUpdateLayout;
        /// <summary>
        /// Both windows are found as children in InitializeUI, so the mission button and
        /// FinishMission work only after a flow has been initialized.
        /// </summary>
        MissionStatusWin myMissionStatusWin;
        ReportWin myReportWin;

        public Button tipsBtn; 
        public Button autoExecuteBtn; 
        /// <summary>
        /// The three function buttons act on the current step; UpdateFunctionBtnStatus sets whether
        /// they can be clicked.
        /// </summary>
        public Button submitCurStepBtn; 
        ButtonHighLighter submitCurStepBtnHighLighter;

        // Use this for initialization
        void Start()
        {
            // Start needs a CanvasGroup on this object; OpenWindow and CloseWindow tween its
            // alpha.
            myCanvasGroup = GetComponent<CanvasGroup>();
            myRectTran = transform as RectTransform;
            allGrpUpdateLayout = transform.Find("Scroll View/Viewport/Content").GetComponent<UpdateLayout>();
            submitCurStepBtnHighLighter = submitCurStepBtn.GetComponent<ButtonHighLighter>();

            // Each handler first checks that a current task exists and that CurStepNum still
            // indexes into its steps, so a click after the last step does nothing.
            tipsBtn.onClick.AddListener(delegate ()
            {
                if (taskFlowSrc.CurTask != null && taskFlowSrc.CurTask.CurStepNum < taskFlowSrc.CurTask.steps.Length)
                {
                    taskFlowSrc.CurTask.steps[taskFlowSrc.CurTask.CurStepNum].ShowTips();

                    // For steps that advance only on manual submission, the submit button is
                    // flashed to lead the user to it.
                    if (taskFlowSrc.CurTask.steps[taskFlowSrc.CurTask.CurStepNum].switchNextStepNeedManual)
                    {
                        submitCurStepBtnHighLighter.FlashOn(5f);
                    }
                }
            });

            autoExecuteBtn.onClick.AddListener(delegate ()
            {
                if(taskFlowSrc.CurTask != null && taskFlowSrc.CurTask.CurStepNum < taskFlowSrc.CurTask.steps.Length)
                {
                    Debug.Log("自动完成：当前子任务的第" + taskFlowSrc.CurTask.CurStepNum.ToString() + "步");
                    taskFlowSrc.CurTask.steps[taskFlowSrc.CurTask.CurStepNum].AutoExecute();
                    // The button stays disabled until UpdateFunctionBtnStatus runs again, which
                    // the next step's entering closure triggers.
                    autoExecuteBtn.interactable = false;
                }
            });

            submitCurStepBtn.onClick.AddListener(delegate ()
            {
                if (taskFlowSrc.CurTask != null && taskFlowSrc.CurTask.CurStepNum < taskFlowSrc.CurTask.steps.Length)
                {
                    taskFlowSrc.CurTask.steps[taskFlowSrc.CurTask.CurStepNum].SubmitStepManuall();
                    // Disabled for the same reason; it returns when the next step is entered.
                    submitCurStepBtn.interactable = false;
                }
            });
        }

        /// <summary>
        /// Before the flow starts, this forces all three function buttons off every frame, because
        /// UpdateFunctionBtnStatus takes its first branch whenever Started is false.
        /// </summary>
        private void Update()
        {
            if (taskFlowSrc != null && !taskFlowSrc.Started)
            {
                UpdateFunctionBtnStatus();
            }
        }

        /// <summary>
        /// Sets the function buttons from the flow state: all off when the flow has not started or
        /// has finished, or when there is no valid current step; otherwise tips follows whether
        /// tipsContent is non-empty, submit follows switchNextStepNeedManual, and auto-execute is
        /// on.
        /// </summary>
        void UpdateFunctionBtnStatus()
        {
            if (!taskFlowSrc.Started || taskFlowSrc.FinishedAll)
            {
                tipsBtn.interactable = false;
                submitCurStepBtn.interactable = false;
                autoExecuteBtn.interactable = false;
            }
            else
            {
                if (taskFlowSrc.CurTask != null && taskFlowSrc.CurTask.CurStepNum < taskFlowSrc.CurTask.steps.Length)
                {
                    TFStep curStep = taskFlowSrc.CurTask.steps[taskFlowSrc.CurTask.CurStepNum];
                    // Example: a step with tipsContent "" and switchNextStepNeedManual true
                    // enables submit and auto-execute and disables tips.
                    if (curStep.tipsContent != "")
                    {
                        tipsBtn.interactable = true;
                    }
                    else
                    {
                        tipsBtn.interactable = false;
                    }

                    if (curStep.switchNextStepNeedManual)
                    {
                        submitCurStepBtn.interactable = true;
                    }
                    else
                    {
                        submitCurStepBtn.interactable = false;
                    }

                    autoExecuteBtn.interactable = true;
                }
                else
                {
                    tipsBtn.interactable = false;
                    submitCurStepBtn.interactable = false;
                    autoExecuteBtn.interactable = false;
                }
            }
        }

        /// <summary>
        /// 一旦窗口打开，应当设置激活Object，并加载任务流资源。打开窗口时应该根据窗口的资源路径判断作比对判断是否需要再加载
        /// </summary>
        /// <param name="_taskFlow"></param>
        public void LoadTaskFlowSrc(TFGeneralTaskFlow _taskFlow)
        {
            // The same descriptor object means the resource is already loaded or loading, so the
            // panel is only reopened and the existing root shown again.
            if(myTaskFlow != null && myTaskFlow == _taskFlow)
            {
                OpenWindow();
                ShowTaskFlowSrc();
            }
            else
            {
                // The previous root is destroyed before the new descriptor is stored, so only one
                // source is alive at a time.
                DestroyCurTaskFlow();
                myTaskFlow = _taskFlow;
                _taskFlow.Loading = true;
                // On success LoadUIOfCurTaskFlowSrc is called and progress goes to ProgressWin; on
                // failure the descriptor is marked LoadedFail but also Loaded and not Loading, so
                // it still reads as finished.
                CussesManager.Instance.LoadCussSrc(_taskFlow.Url, true, LoadUIOfCurTaskFlowSrc, ProgressWin.Instance.ShowProgress, (string str) => {
                    _taskFlow.LoadedFail = true;
                    myTaskFlow.Loading = false;
                    myTaskFlow.Loaded = true;
                });
            }
        }

        internal void ShowTaskFlowSrc()
        {
            // 还在载入或载入失败的资源没有物体：再次打开时只显示卡片
            if (myGO != null) myGO.SetActive(true);
        }

        internal void HideTaskFlowSrc()
        {
            // 载入失败的资源没有物体：别的资源获得焦点时也会隐藏它
            if (myGO != null) myGO.SetActive(false);
        }

        /// <summary>
        /// Success callback of the load: it adopts the single TaskFlowSrc in the scene, then either
        /// starts the XML override chain, which ends in InitializeUI, or builds the UI at once when
        /// no descriptor is set.
        /// </summary>
        internal void LoadUIOfCurTaskFlowSrc()
        {
            // FindObjectsOfType searches the whole scene, so a second TaskFlowSrc is reported as
            // an error and the field is left unchanged.
            TaskFlowSrc[] tfc = GameObject.FindObjectsOfType<TaskFlowSrc>();
            if (tfc.Length > 1)
            {
                Debug.LogError("场景中有两个TaskFlowSrc组件，这是不被允许的。");
            }
            else if (tfc.Length == 1)
            {
                taskFlowSrc = tfc[0];
            }
            // If no TaskFlowSrc was found, the field keeps its previous value, which is null after
            // DestroyCurTaskFlow.
            taskFlowSrc.myTaskStepViewer = this; 
            if(myTaskFlow != null)
            {
                myGO = taskFlowSrc.gameObject;
                Debug.Log("taskFlowSrc.name : " + taskFlowSrc.gameObject.name);
                myTaskFlow.MyMainBody = myGO;

                curPara = myTaskFlow.Para;
                taskFlowSrc.srcUrl = myTaskFlow.Url;
                // OverrideInfoOrder starts the override load; InitializeUI runs from its success
                // or failure path, not from here.
                OverrideInfoOrder();
                ParseParameter(curPara);
            }
            else
            {
                Debug.Log("null == myTaskFlow");
                InitializeUI();
            }
        }

        /// <summary>
        /// Variant for a source object already instantiated by the caller; it follows the same
        /// descriptor and override path as LoadUIOfCurTaskFlowSrc.
        /// </summary>
        internal void LoadTaskFlowSrcUI(UnityEngine.Object _srcObj)
        {
            myGO = _srcObj as GameObject;
            taskFlowSrc = myGO.GetComponent<TaskFlowSrc>();
            taskFlowSrc.myTaskStepViewer = this;
            if (myTaskFlow != null)
            {
                myTaskFlow.MyMainBody = myGO;

                curPara = myTaskFlow.Para;
                taskFlowSrc.srcUrl = myTaskFlow.Url;
                OverrideInfoOrder();
                ParseParameter(curPara);
            }
            else
            {
                Debug.Log("myTaskFlow为空");
                InitializeUI();
            }
        }

        /// <summary>
        /// Last step of every load path; it needs myGO and taskFlowSrc to be set and must run after
        /// any XML override so the rows show the overridden names.
        /// </summary>
        void InitializeUI()
        {
            myGO.SetActive(true);
            OpenWindow();
            // Assumes a TFGeneralTaskFlowUICell among the parents; without one
            // GetComponentInParent returns null and this line throws.
            GetComponentInParent<TFGeneralTaskFlowUICell>().curTaskFlowSrc = taskFlowSrc;

            InitializeTaskFlowInfo(taskFlowSrc.taskGroupList);

            myMissionStatusWin = transform.Find("MissionStatusWin").GetComponent<MissionStatusWin>();
            myMissionStatusWin.InitializeMissionStatusUI();

            myReportWin = transform.Find("ReportWin").GetComponent<ReportWin>();
            //有对应的应修课程则生成报告
            myReportWin.InitializeReportWinUI(null != myTaskFlow && !string.IsNullOrEmpty(myTaskFlow.ID));

            if (MyTaskFlowSrc != null)
            {
                MyTaskFlowSrc.AddSrcOpDataContainer();

                //在线任务流，试验幻灯片演示以及考核型任务流
                if(null != myTaskFlow && myTaskFlow.OriUrl.StartsWith("[ISVR]") && !string.IsNullOrEmpty(myTaskFlow.ID))
                {
                    // Marks the descriptor as a scored source only when OriUrl carries the tag
                    // tested above and an ID is present.
                    myTaskFlow.IsScoreSource = true; 
                }
            }

            #region 在线任务流创建本地扩展数据的记录容器。开始使用的侦听数据结构

            // Logs in to the external data server once, skipping it when the adapter reports
            // haveLogined.
            if (SystemSetting.Instance != null)
            {
                DataServerAdapterBase dsab = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                if (dsab != null && !dsab.haveLogined)
                {
                    dsab.LoginExtDataServer();
                }
            }

            #endregion

            // Loading and Loaded are changed only at the very end, so a flow counts as loaded only
            // once its rows exist.
            if (null != myTaskFlow)
            {
                myTaskFlow.Loading = false;
                myTaskFlow.Loaded = true;
            }
        }

        /// <summary>
        /// 初始化学习顺序信息
        /// </summary>
        /// <param name="_tfTaskGroupList"></param>
        internal void InitializeTaskFlowInfo(List<TFTaskGroup> _tfTaskGroupList)
        {
            //1.先清理原来的显示
            taskGroupItemParent = transform.Find("Scroll View/Viewport/Content").GetComponent<RectTransform>();
            // Destroy is deferred to the end of the frame, so childCount is taken once and every
            // old row is removed even though the children are still listed during the loop.
            for (int j = 0, sumChd = taskGroupItemParent.childCount; j < sumChd; j++)
            {
                GameObject.Destroy(taskGroupItemParent.GetChild(j).gameObject);
            }

            transform.Find("TitleBar/MissionText").GetComponent<Text>().text = MyTaskFlowSrc.nameOfMission;
            // A listener is added on each call; the window field it uses is assigned later in
            // InitializeUI, before any click can happen.
            transform.Find("TitleBar/MissionBtn").GetComponent<Button>().onClick.AddListener(delegate ()
            {
                Debug.Log("显示任务说明及状态窗口");
                myMissionStatusWin.OpenWindow(false);
            });

            Debug.Log("任务说明及状态窗口初始化完成");

            //2.根据FrameworkObjectList成员结构生成UI
            for (int i = 0, iMax = _tfTaskGroupList.Count; i < iMax; i++)
            {
                // Rows are named GroupN, TaskN and StepN by index, counted from zero within their
                // parent.
                RectTransform itemRectTran = GameObject.Instantiate(taskGroupItemPrefab, taskGroupItemParent);
                itemRectTran.name = "Group" + i.ToString(); 

                TFTaskGroup taskGroupTemp = _tfTaskGroupList[i];
                
                for(int j = 0, jMax = taskGroupTemp.tasksList.Count; j < jMax; j++)
                {
                    TFTask taskTemp = taskGroupTemp.tasksList[j];

                    RectTransform rtTask = GameObject.Instantiate(taskItemPrefab, itemRectTran);
                    // The task keeps its row so the group fold handler and RefreshUpdateLayout can
                    // find it later.
                    taskTemp.MyRectTransform = rtTask;
                    rtTask.name = "Task" + j.ToString();

                    Button taskNameBtn = rtTask.Find("TitleBar/NameBtn").GetComponent<Button>();
                    taskNameBtn.interactable = false;
                    taskNameBtn.GetComponentInChildren<Text>().text = taskTemp.nameOfTask;

                    // The row background is hidden at first and shown only by UnfoldTaskContent
                    // when the task is entered.
                    taskTemp.MyTaskBG = rtTask.GetComponent<Image>();
                    taskTemp.MyTaskBG.enabled = false;

                    // An empty description removes the description bar outright, so it is never
                    // shown later.
                    if (taskTemp.descriptOfTask != "")
                    {
                        rtTask.Find("TaskContent/DescBar/DescText").GetComponent<Text>().text = taskTemp.descriptOfTask;
                    }
                    else
                    {
                        GameObject.Destroy(rtTask.Find("TaskContent/DescBar").gameObject);
                    }

                    // Total count of extra media items; null arrays count as zero. Example: 2
                    // audios, no pictures, 1 text, null videos gives 3.
                    int mediaCnt = 0;

                    if(null != taskTemp.extAudios && taskTemp.extAudios.Length > 0)
                    {
                        mediaCnt += taskTemp.extAudios.Length;
                    }

                    if (null != taskTemp.extPictures && taskTemp.extPictures.Length > 0)
                    {
                        mediaCnt += taskTemp.extPictures.Length;
                    }

                    if (null != taskTemp.extTexts && taskTemp.extTexts.Length > 0)
                    {
                        mediaCnt += taskTemp.extTexts.Length;
                    }

                    if (null != taskTemp.extVideos && taskTemp.extVideos.Length > 0)
                    {
                        mediaCnt += taskTemp.extVideos.Length;
                    }

                    if (mediaCnt > 0)
                    {
                        // InitializeMedia reads all four arrays without null checks, so it runs
                        // only when at least one array has items.
                        InitializeMedia(taskTemp, rtTask);
                    }
                    else
                    {
                        // Tasks without media lose their MediaBtns child, which is why later
                        // lookups of it use null checks.
                        GameObject.Destroy(rtTask.Find("TaskContent/MediaBtns").gameObject);
                    }

                    #region 操作步骤赋值生成显示
                    // A task with no steps loses its StepList child in the same way.
                    if (null != taskTemp.steps && taskTemp.steps.Length > 0 )
                    {
                        RectTransform stepListRectTran = rtTask.Find("TaskContent/StepList").GetComponent<RectTransform>();
                        for (int k = 0, kMax = taskTemp.steps.Length; k < kMax; k++)
                        {
                            TFStep stepTemp = taskTemp.steps[k];

                            // rtStep is a fresh local on each iteration, so each step's enter/exit
                            // closures recolour their own row.
                            RectTransform rtStep = GameObject.Instantiate(stepItemPrefab, stepListRectTran);
                            rtStep.name = "Step" + k.ToString(); 
                            // Numbers shown to the user start at 1 while row names start at 0.
                            rtStep.Find("NumBG/Num").GetComponent<Text>().text = (k + 1).ToString();
                            rtStep.Find("StepDesc").GetComponent<Text>().text = stepTemp.stepName;

                            //当操作步骤被流程控制执行的时候，响应流程控制器触发的UI变化。
                            stepTemp.uiEventEntering = delegate ()
                            {
                                UpdateFunctionBtnStatus();

                                rtStep.GetComponent<Image>().color = new Color(0f, 0.88f, 0.88f, 0.5f);
                            };

                            stepTemp.uiEventExit = delegate ()
                            {
                                rtStep.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.25f);
                            };
                        }
                    }
                    else
                    {
                        GameObject.Destroy(rtTask.Find("TaskContent/StepList").gameObject);
                    }
                    #endregion


                    // taskTemp, rtTask, mediaCnt and btnTempA are declared inside the loop body,
                    // so every task's closures capture that task's own values.
                    Button btnTempA = rtTask.Find("TitleBar/TipsBtn").GetComponent<Button>();
                    btnTempA.onClick.AddListener(delegate ()
                    {
                        // The TFTask is tested as a Unity object, so the media buttons count as
                        // shown only while the task still exists and it has media.
                        FoldUnfoldTaskContent(rtTask, taskTemp && mediaCnt > 0, btnTempA);
                    });

                    // The flow controller calls these closures as tasks are entered and exited,
                    // which opens the current task and closes the one that was left.
                    taskTemp.uiEventEntering = delegate ()
                    {
                        UnfoldTaskContent(rtTask);
                    };

                    taskTemp.uiEventExit = delegate ()
                    {
                        FoldTaskContent(rtTask);
                    };

                    // Toggles the content once at build time, flipping whatever active state the
                    // prefab's TaskContent starts with.
                    FoldUnfoldTaskContent(rtTask, taskTemp && mediaCnt > 0, btnTempA);
                }

                Button btnTemp = itemRectTran.Find("Title/GroupBtn").GetComponent<Button>();
                Image groupBtnImg = btnTemp.GetComponent<Image>();
                // The stored fold flag picks the first sprite; task rows are not hidden here, only
                // on click.
                if (taskGroupTemp.isFold)
                {
                    groupBtnImg.sprite = foldSprite;
                }
                else
                {
                    groupBtnImg.sprite = unfoldSprite;
                }

                // A click flips the flag, swaps the sprite, shows or hides each task row and then
                // refreshes the layout.
                btnTemp.onClick.AddListener(delegate ()
                {
                    taskGroupTemp.isFold = !taskGroupTemp.isFold;
                    if (taskGroupTemp.isFold)
                    {
                        groupBtnImg.sprite = foldSprite;
                    }
                    else
                    {
                        groupBtnImg.sprite = unfoldSprite;
                    }

                    for (int k = 0, kMax = taskGroupTemp.tasksList.Count; k < kMax; k++)
                    {
                        taskGroupTemp.tasksList[k].MyRectTransform.gameObject.SetActive(!taskGroupTemp.isFold);
                    }

                    StartCoroutine(RefreshUpdateLayout());
                });

                itemRectTran.Find("Title/Name").GetComponentInChildren<Text>().text = _tfTaskGroupList[i].nameOfTaskGroup;
            }

            // One refresh after all rows are built, delayed to the end of the frame so the new
            // objects are present.
            StartCoroutine(RefreshUpdateLayout());
        }

        /// <summary>
        /// Called when the flow ends: the button refresh turns all function buttons off because
        /// FinishedAll is true, and the mission status window opens.
        /// </summary>
        internal void FinishMission()
        {
            UpdateFunctionBtnStatus();

            myMissionStatusWin.OpenWindow(false);
        }

        /// <summary>
        /// Adds one button per media item, in the order texts, pictures, audios, videos; each kind
        /// of button is placed under the task's MediaBtns.
        /// </summary>
        private void InitializeMedia(TFTask targetTask, Transform parentTran)
        {
            RectTransform rt = parentTran.Find("TaskContent/MediaBtns").GetComponent<RectTransform>();

            for (var i = 0; i < targetTask.extTexts.Length; i++)
            {
                // The for loop shares one i across iterations, so each closure captures its own
                // copy in kTemp; otherwise every button would use the final i.
                var kTemp = i;
                CreateExtMediaButton(rt, SrcType.text, targetTask.extTexts[kTemp].mediaName, delegate ()
                {
                    GeneralSourceViewAPI.Instance.OpenText(targetTask.extTexts[kTemp].textAsset);
                });
            }

            for (var i = 0; i < targetTask.extPictures.Length; i++)
            {
                var kTemp = i;
                CreateExtMediaButton(rt, SrcType.Picture, targetTask.extPictures[kTemp].mediaName, delegate ()
                {
                    GeneralSourceViewAPI.Instance.OpenImage(targetTask.extPictures[kTemp].picture);
                });
            }

            for (var i = 0; i < targetTask.extAudios.Length; i++)
            {
                var kTemp = i;
                CreateExtMediaButton(rt, SrcType.audio, targetTask.extAudios[kTemp].mediaName, delegate ()
                {
                    GeneralSourceViewAPI.Instance.OpenAudio(targetTask.extAudios[kTemp].audio);
                });
            }

            for (var i = 0; i < targetTask.extVideos.Length; i++)
            {
                var kTemp = i;
                // The name is read at once with i, while the click handler uses kTemp; the video
                // path is built from myTaskFlow.Url and only the file name of absoluteUrl, e.g.
                // "C:/x/clip.mp4" gives "clip.mp4".
                CreateExtMediaButton(rt, SrcType.video, targetTask.extVideos[i].mediaName, delegate ()
                {
                    string filePath = GeneralUtility.GetBundleSrcExtMediaUrlFromTagPlatformUrl(myTaskFlow.Url, Path.GetFileName(targetTask.extVideos[kTemp].absoluteUrl));
                    GeneralSourceViewAPI.Instance.OpenVideo(filePath);
                });
            }
        }

        private void CreateExtMediaButton(RectTransform _parentRT, SrcType _srcType,string _extMediaName, Action _action)
        {
            RectTransform rt = GameObject.Instantiate(srcBtnPrefab, _parentRT);
            // Without a CourseSrcUtility instance the prefab keeps its default icon.
            if(null != CourseSrcUtility.instance)
                rt.transform.Find("Image").GetComponent<Image>().sprite = CourseSrcUtility.instance.GetIcon(_srcType);
            rt.GetComponentInChildren<Text>().text = _extMediaName;

            // The action is invoked with ?. so a null action makes the button do nothing.
            rt.GetComponent<Button>().onClick.AddListener(delegate () {
                _action?.Invoke();
            });
        }

        /// <summary>
        /// Toggles the content of a task from its own tips button, flips the arrow and refreshes
        /// the layout.
        /// </summary>
        private void FoldUnfoldTaskContent(RectTransform _taksRT, bool showKnowledgePoint, Button _functionBtn)
        {
            GameObject taskContentGO = _taksRT.Find("TaskContent").gameObject;
            // activeInHierarchy also depends on the parents, so for a row whose group is hidden
            // the content reads as inactive and is turned on.
            taskContentGO.SetActive(!taskContentGO.activeInHierarchy);

            if (taskContentGO.activeInHierarchy)
            {
                Transform tran = taskContentGO.transform.Find("MediaBtns");
                if (null != tran)
                {
                    // The three listed modes all set MediaBtns to showKnowledgePoint; any other
                    // mode leaves it as it is.
                    switch (MyTaskFlowSrc.CurModeOfMission)
                    {
                        case ModeOfMission.Demonstrate:
                        case ModeOfMission.Verify:
                            tran.gameObject.SetActive(showKnowledgePoint);
                            break;
                        case ModeOfMission.Examine:
                            tran.gameObject.SetActive(showKnowledgePoint);
                            break;
                    }
                }

                // DOTween rotates the arrow over 0.5 s: 180 degrees while open, 0 while closed.
                _functionBtn.GetComponent<RectTransform>().DOLocalRotate(new Vector3(0f, 0f, 180f), 0.5f);
            }
            else
            {
                _functionBtn.GetComponent<RectTransform>().DOLocalRotate(new Vector3(0f, 0f, 0f), 0.5f);
            }

            StartCoroutine(RefreshUpdateLayout());
        }

        /// <summary>
        /// Called from a task's exit closure: it hides the background and the content and resets
        /// the arrow.
        /// </summary>
        internal void FoldTaskContent(RectTransform _taskRT)
        {
            _taskRT.GetComponent<Image>().enabled = false;
            HideTaskContent(_taskRT.Find("TaskContent").gameObject);

            _taskRT.Find("TitleBar/TipsBtn").GetComponent<RectTransform>().DOLocalRotate(new Vector3(0f, 0f, 0f), 0.5f);

            StartCoroutine(RefreshUpdateLayout());
        }

        /// <summary>
        /// Called from a task's entering closure: it shows the background and opens the content in
        /// the way the mission mode allows.
        /// </summary>
        internal void UnfoldTaskContent(RectTransform _taskRT)
        {
            _taskRT.GetComponent<Image>().enabled = true;
            ShowTaskContent(_taskRT.Find("TaskContent").gameObject);

            _taskRT.Find("TitleBar/TipsBtn").GetComponent<RectTransform>().DOLocalRotate(new Vector3(0f, 0f, 180f), 0.5f);

            StartCoroutine(RefreshUpdateLayout());
        }

        void ShowTaskContent(GameObject taskContentGO)
        {
            taskContentGO.SetActive(true);

            // Demonstrate and Verify show media and steps; Examine hides both, so exam users see
            // only the task title. The ?. covers rows whose MediaBtns or StepList was destroyed at
            // build time.
            switch (MyTaskFlowSrc.CurModeOfMission)
            {
                case ModeOfMission.Demonstrate:
                case ModeOfMission.Verify:
                    taskContentGO.transform.Find("MediaBtns")?.gameObject.SetActive(true);
                    taskContentGO.transform.Find("StepList")?.gameObject.SetActive(true);
                    break;
                case ModeOfMission.Examine:
                    taskContentGO.transform.Find("MediaBtns")?.gameObject.SetActive(false);
                    taskContentGO.transform.Find("StepList")?.gameObject.SetActive(false);
                    break;
            }        
        }

        void HideTaskContent(GameObject taskContentGO)
        {
            taskContentGO.SetActive(false);
        }

        /// <summary>
        /// Refreshes layouts from the inside out, one frame apart: current task content, current
        /// task row, its group, then the whole list, so each outer container refreshes after the
        /// ones inside it.
        /// </summary>
        IEnumerator RefreshUpdateLayout()
        {
            // Waits until the end of the current frame so activation changes made in the same
            // frame are in place first.
            yield return new WaitForEndOfFrame();
            if(taskFlowSrc != null && taskFlowSrc.CurTask != null)
            {
                // 子任务局部刷新
                curTaskUpdateLayout = taskFlowSrc.CurTask.MyRectTransform.GetComponent<UpdateLayout>();
                curTaskContentUpdateLayout = curTaskUpdateLayout.transform.Find("TaskContent").GetComponent<UpdateLayout>();
                // The group layout is taken from the task row's parent, which is the group row
                // built in InitializeTaskFlowInfo.
                curGrpUpdateLayout = curTaskUpdateLayout.transform.parent.GetComponent<UpdateLayout>();

                yield return 0;
                curTaskContentUpdateLayout?.Refresh(true);
                yield return 0;
                curTaskUpdateLayout?.Refresh(true);
                yield return 0;
                curGrpUpdateLayout?.Refresh(true);
            }
            yield return 0;
            // The whole list is refreshed even when there is no current task.
            allGrpUpdateLayout?.Refresh(true);
        }

        /// <summary>
        /// 解析参数
        /// </summary>
        /// <param name="_para"></param>
        private void ParseParameter(string _para)
        {
            // Splits the parameter text on '|' into pieces and each piece on ':'. No key is
            // recognised: single keys and key:value pairs only log that the parameter is
            // undefined, and pieces with more than one ':' are skipped.
            if (_para == "")
                return;

            string[] _singleParas = _para.Split('|');
            if (null != _singleParas)
            {
                for (int i = 0, iMax = _singleParas.Length; i < iMax; i++)
                {
                    string[] keyValue = _singleParas[i].Split(':');

                    if (null == keyValue)
                    {
                        Debug.Log(taskFlowSrc.name + "交互动画的第" + i.ToString() + "个参数用：拆分后为空");
                    }
                    else if (1 == keyValue.Length)
                    {
                        string key = keyValue[0];
                        Debug.Log(keyValue[0] + "参数没有被定义！");
                    }
                    else if (2 == keyValue.Length)
                    {
                        string key = keyValue[0];
                        Debug.Log(keyValue[0] + "参数没有被定义！");
                    }
                }
            }
        }

        /// <summary>
        /// Parameter string copied from the descriptor when loading, and reset to "" by
        /// DestroyCurTaskFlow.
        /// </summary>
        private string curPara = "";

        /// <summary>
        /// 整级式组件的配置参数加载。在TaskFlowSrc之后执行这个方法
        /// </summary>
        /// <param name="_infoUrl"></param>
        private void OverrideInfoOrder(string _infoUrl = "")
        {
            // Works out the override XML path and starts loading it. Both the failure callback and
            // a path without the .xml ending fall back to InitializeUI, so the UI is built whether
            // or not the override exists.
            Debug.Log("外部加载配置文件复写交互动画步骤信息");

            if (_infoUrl == "")
            {
                // Replace changes every ".gtf" in the URL. Example: "dir/a.gtf" becomes
                // "dir/a.xml".
                _infoUrl = myTaskFlow.Url.Replace(".gtf", ".xml");
            }

            _infoUrl = GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl(_infoUrl);
            // For a folder-style path such as "dir/name[gtf]", the file name "name[gtf]" becomes
            // "name.xml", giving "dir/name[gtf]/name.xml".
            if(_infoUrl.EndsWith("[gtf]"))
            {
                _infoUrl = Path.Combine(_infoUrl, Path.GetFileNameWithoutExtension(_infoUrl).Replace("[gtf]", ".xml"));
            }

            //去掉前后空格
            _infoUrl = _infoUrl.Trim();

            Debug.Log("_infoUrl : " + _infoUrl);


            // Only paths ending in .xml after trimming are loaded; any other ending goes straight
            // to InitializeUI.
            if (_infoUrl.EndsWith(".xml"))
            {
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(_infoUrl, OverrideTaskStepInfo, (string msg) => {
                    Debug.Log(taskFlowSrc.name + "的复写配置文件不存在！" + msg);
                    InitializeUI();
                }));
            }
            else
            {
                Debug.Log("配置文件扩展名不正确");
                InitializeUI();
            }
        }

        /// <summary>
        /// Applies the override XML to the loaded source, matching groups, tasks, steps and media
        /// by the tranPath attribute, and always ends by calling InitializeUI unless parsing
        /// throws.
        /// </summary>
        private void OverrideTaskStepInfo(string xmlContent)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed text; nothing after it runs then, including
            // InitializeUI.
            doc.LoadXml(xmlContent);

            List<TFTaskGroup> tfTaskGroupList = taskFlowSrc.taskGroupList;

            XmlElement ele = doc.SelectSingleNode("taskflowSrc") as XmlElement;

            // A version warning is shown when the platform version is not higher than the version
            // that made the file, but loading carries on.
            if (null != ele && ele.HasAttribute("editorVersion"))
            {
                if (!GeneralUtility.PlatformVersionIsHigherThanVersion(ele.Attributes["editorVersion"].Value))
                {
                    TipsWinManager.Instance.ShowTips("本资源用较高版本编辑器制作，若运行有误或兼容性存在问题，请升级ISVR客户端（本程序）", 0f);
                }
            }
            // 根元素不对的配置文件不复写，同配置文件不存在时一样直接初始化界面
            if (null == ele)
            {
                // A file without the root element changes nothing.
                InitializeUI();
                return;
            }

            // missionDescription is copied whenever nameOfMission exists; GetAttribute returns ""
            // for a missing attribute, so the description can be cleared.
            if (ele.HasAttribute("nameOfMission"))
            {
                taskFlowSrc.nameOfMission = ele.GetAttribute("nameOfMission");
                taskFlowSrc.missionDescription = ele.GetAttribute("missionDescription");
            }

            //任务组
            for (int i = 0, iMax = tfTaskGroupList.Count; i < iMax; i++)
            {
                // Groups are matched by the full path: a group transform named "G1" looks up
                // taskflowSrc/taskGroup[@tranPath='TaskGroupContent/G1'].
                TFTaskGroup tfTaskGroup = tfTaskGroupList[i];
                XmlElement ele2 = doc.SelectSingleNode("taskflowSrc/taskGroup[@"
                    + "tranPath='TaskGroupContent/" + tfTaskGroup.transform.name + "']") as XmlElement;

                if (null != ele2 && ele2.HasAttribute("nameOfTaskGroup"))
                {
                    tfTaskGroup.nameOfTaskGroup = ele2.GetAttribute("nameOfTaskGroup");
                }

                //任务组内的任务
                for (int j = 0, jMax = tfTaskGroup.tasksList.Count; j < jMax; j++)
                {
                    TFTask tfTask = tfTaskGroup.tasksList[j];
                    // If the group element is missing, ele2 is null and ?. makes every task in
                    // that group skip its override.
                    XmlElement ele3 = ele2?.SelectSingleNode("task[@tranPath='" + tfTask.transform.name + "']") as XmlElement;
                    if (null != ele3)
                    {

                        if (ele3.HasAttribute("nameOfTask"))
                        {
                            tfTask.nameOfTask = ele3.GetAttribute("nameOfTask");
                        }

                        if (ele3.HasAttribute("descriptOfTask"))
                        {
                            tfTask.descriptOfTask = ele3.GetAttribute("descriptOfTask");
                        }

                        //任务中的步骤
                        if (ele3.SelectNodes("steps/step").Count > 0)
                        {
                            // Steps are looked up by transform name only when the task has at
                            // least one steps/step node; steps with no match keep their values.
                            foreach(var step in tfTask.steps)
                            {
                                XmlElement ele4 = ele3.SelectSingleNode("steps/step[@"
                                        + "tranPath='" + step.transform.name + "']") as XmlElement;

                                if (null != ele4)
                                {
                                    if (ele4.HasAttribute("stepName"))
                                    {
                                        step.stepName = ele4.GetAttribute("stepName");
                                    }

                                    if (ele4.HasAttribute("tipsContent"))
                                    {
                                        step.tipsContent = ele4.GetAttribute("tipsContent");
                                    }
                                }

                            }
                        }

                        //任务中的媒体源
                        XmlNode mediaNode = ele3.SelectSingleNode("medias");
                        if (mediaNode != null && mediaNode.ChildNodes.Count > 0)
                        {
                            for (int k = 0, kMax = mediaNode.ChildNodes.Count; k < kMax; k++)
                            {
                                // Each child of medias is cast to XmlElement; its tranPath is
                                // resolved from the loaded root myGO, and children whose path
                                // finds nothing are skipped.
                                XmlElement mediaNodeItem = mediaNode.ChildNodes[k] as XmlElement;

                                if (mediaNodeItem.HasAttribute("tranPath"))
                                {
                                    string nodeTran = mediaNodeItem.GetAttribute("tranPath");

                                    Transform tran = myGO.transform.Find(nodeTran);

                                    if (null != tran)
                                    {
                                        // The element name picks the actor type; each case sets
                                        // the actor name and mediaName only when the attribute is
                                        // non-empty.
                                        switch (mediaNodeItem.Name)
                                        {
                                            case "extAudioActor":
                                                GeneralExtAudioActor extAudioActor = tran.GetComponent<GeneralExtAudioActor>();
                                                if (null != extAudioActor)
                                                {
                                                    string _actorName = mediaNodeItem.GetAttribute("actorName");
                                                    string _mediaName = mediaNodeItem.GetAttribute("mediaName");
                                                    if (!string.IsNullOrEmpty(_actorName))
                                                    {
                                                        extAudioActor.SetName(_actorName);
                                                    }

                                                    if (!string.IsNullOrEmpty(_mediaName))
                                                    {
                                                        extAudioActor.extAudio.mediaName = _mediaName;
                                                    }
                                                }

                                                break;
                                            case "extPictureActor":
                                                GeneralExtPictureActor extPictureActor = tran.GetComponent<GeneralExtPictureActor>();
                                                if (null != extPictureActor)
                                                {
                                                    string _actorName = mediaNodeItem.GetAttribute("actorName");
                                                    string _mediaName = mediaNodeItem.GetAttribute("mediaName");
                                                    if (!string.IsNullOrEmpty(_actorName))
                                                    {
                                                        extPictureActor.SetName(_actorName);
                                                    }

                                                    if (!string.IsNullOrEmpty(_mediaName))
                                                    {
                                                        extPictureActor.extPicture.mediaName = _mediaName;
                                                    }
                                                }
                                                break;
                                            case "extPicturesActor":
                                                GeneralExtPicturesActor extPicturesActor = tran.GetComponent<GeneralExtPicturesActor>();
                                                if (null != extPicturesActor)
                                                {
                                                    string _actorName = mediaNodeItem.GetAttribute("actorName");
                                                    string _mediaName = mediaNodeItem.GetAttribute("mediaName");
                                                    if (!string.IsNullOrEmpty(_actorName))
                                                    {
                                                        extPicturesActor.SetName(_actorName);
                                                    }

                                                    if (!string.IsNullOrEmpty(_mediaName))
                                                    {
                                                        extPicturesActor.extPictures.mediaName = _mediaName;
                                                    }
                                                }
                                                break;
                                            case "extTextActor":
                                                GeneralExtTextActor extTextActor = tran.GetComponent<GeneralExtTextActor>();
                                                if (null != extTextActor)
                                                {
                                                    string _actorName = mediaNodeItem.GetAttribute("actorName");
                                                    string _mediaName = mediaNodeItem.GetAttribute("mediaName");
                                                    if (!string.IsNullOrEmpty(_actorName))
                                                    {
                                                        extTextActor.SetName(_actorName);
                                                    }

                                                    if (!string.IsNullOrEmpty(_mediaName))
                                                    {
                                                        extTextActor.extText.mediaName = _mediaName;
                                                    }
                                                }
                                                break;
                                            case "extVideoActor":
                                                GeneralExtVideoActor extVideoActor = tran.GetComponent<GeneralExtVideoActor>();
                                                if (null != extVideoActor)
                                                {
                                                    string _actorName = mediaNodeItem.GetAttribute("actorName");
                                                    string _mediaName = mediaNodeItem.GetAttribute("mediaName");
                                                    if (!string.IsNullOrEmpty(_actorName))
                                                    {
                                                        extVideoActor.SetName(_actorName);
                                                    }

                                                    if (!string.IsNullOrEmpty(_mediaName))
                                                    {
                                                        extVideoActor.extVideo.mediaName = _mediaName;
                                                    }
                                                    // absoluteUrl is always overwritten, with "" when
                                                    // the fileName attribute is missing; InitializeMedia
                                                    // later takes the file name from it for video
                                                    // playback.
                                                    extVideoActor.extVideo.absoluteUrl = mediaNodeItem.GetAttribute("fileName");
                                                }
                                                break;
                                        }
                                    }

                                }
                            }
                        }
                    }

                }
            }



            #region 解析外部数据服务器组件中的角色的远程交互配置信息

            // Only direct srcInfoForExtDataServer children of the root are handed, with the source
            // root, to the data server adapter.
            XmlNodeList xnl = ele.SelectNodes("srcInfoForExtDataServer");

            if (null != xnl && xnl.Count > 0 && null != SystemSetting.Instance)
            {
                DataServerAdapterBase dsab = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                if (dsab != null)
                {
                    dsab.GetSrcInfoForExtDataServer(taskFlowSrc.gameObject, xnl);
                }
                else
                {
                    Debug.Log("dsab == null");
                }
            }
            else
            {
                Debug.Log("配置文件中没有找到srcInfoForExtDataServer。");
            }
            #endregion

            // The UI is built only after every override is applied, so rows show the overridden
            // names.
            InitializeUI();
        }

        /// <summary>
        /// Destroys the loaded root and clears the references to it. myTaskFlow is left for the
        /// caller to replace.
        /// </summary>
        void DestroyCurTaskFlow()
        {
            // Nothing is loaded, for example on the first load or after a failed one, so there is
            // nothing to destroy.
            if (taskFlowSrc == null) return;

            GameObject.Destroy(myGO);
            taskFlowSrc = null;
            myGO = null;
            curPara = "";
        }

        #region [窗口开关的逻辑]
        /// <summary>
        /// Activates the panel, then fades and scales it to full over 0.3 s with DOTween, starting
        /// from wherever CloseWindow left alpha and scale.
        /// </summary>
        public void OpenWindow()
        {
            this.gameObject.SetActive(true);

            myCanvasGroup.DOFade(1f, 0.3f);
            myRectTran.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
        }

        /// <summary>
        /// Fades to 0 and shrinks to 0.1 scale over 0.3 s, then deactivates the panel through a
        /// coroutine with the same delay so the tween is seen first.
        /// </summary>
        public void CloseWindow()
        {
            myCanvasGroup.DOFade(0f, 0.3f);
            myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);

            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }

        /// <summary>
        /// Runs on this object, so the delayed deactivation happens only while the panel stays
        /// active until the delay ends.
        /// </summary>
        IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            gameObject.SetActive(false);
        }
        #endregion

    }
}
