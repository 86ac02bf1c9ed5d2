/*
 * Runs the mission status window. Start finds its controls by path and disables them;
 * InitializeMissionStatusUI later fills in the mission's name, image and description, enables the
 * controls and wires them to the TaskFlowSrc of the parent cell. UpdateDymStatusUI refreshes
 * progress and score on setup and at each opening. Start and close both treat StatTimeTemp == 0 as
 * "not yet timed". The start button records the time and begins the first task. The close button
 * records a time shifted back by PastTime.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.TaskFlow
{
    public class MissionStatusWin : GeneralBehaviour.TFStaticWindow
    {
        TaskFlowSrc taskFlowSrc;
        Button startBtn;
        Toggle practiceToggle;
        Button modeChangeBtn;
        Button reportBtn;


        protected override void Awake()
        {
            base.Awake();
        }

        void Start()
        {
            // An assigned closeBtn keeps its state; only a looked-up one is disabled until setup.
            if (closeBtn == null)
            {
                closeBtn = transform.Find("TitleBar/CloseBtn").GetComponent<Button>();
                closeBtn.interactable = false;
            }

            startBtn = transform.Find("Result/StartBtn").GetComponent<Button>();
            startBtn.interactable = false;

            // The layout has either a practice toggle or a mode-change button; without the toggle,
            // Result/ModeChangeBtn must exist.
            Transform practiceToggleT = transform.Find("Result/ISPracticeToggle");

            if (practiceToggleT != null)
            {
                practiceToggle = practiceToggleT.GetComponent<Toggle>();
                practiceToggle.interactable = false;
            }
            else
            {
                practiceToggleT = transform.Find("Result/ModeChangeBtn");
                modeChangeBtn = practiceToggleT.GetComponent<Button>();
                modeChangeBtn.interactable = false;
            }


            // The report button is optional and is skipped when absent.
            Transform reportBtnT = transform.Find("Result/ReportBtn");

            if (reportBtnT != null)
            {
                reportBtn = reportBtnT.GetComponent<Button>();
                reportBtn.interactable = false;
            }

        }

        /// <summary>
        /// Needs Start to have run first, since startBtn and the other controls are found there.
        /// </summary>
        internal void InitializeMissionStatusUI()
        {
            // The window must sit under a TFGeneralTaskFlowUICell, whose curTaskFlowSrc supplies
            // every value shown.
            taskFlowSrc = GetComponentInParent<TFGeneralTaskFlowUICell>().curTaskFlowSrc;

            transform.Find("TitleBar/Text").GetComponent<Text>().text = taskFlowSrc.nameOfMission;
            if (taskFlowSrc.missionImage != null)
            {
                // The sprite spans the whole texture, with its pivot at the bottom-left corner.
                transform.Find("Desc/Image").GetComponent<Image>().sprite = Sprite.Create(taskFlowSrc.missionImage, new Rect(0, 0, taskFlowSrc.missionImage.width, taskFlowSrc.missionImage.height), new Vector2());
            }
            transform.Find("Result/MissionDesc/Text").GetComponent<Text>().text = taskFlowSrc.missionDescription;

            UpdateDymStatusUI();
            startBtn.interactable = true;
            startBtn.onClick.AddListener(()=> {
                CloseWindow();
                // Only a start while StatTimeTemp is zero records a time and initializes the first
                // task; later presses just close the window.
                if (taskFlowSrc.StatTimeTemp == 0)
                {
                    taskFlowSrc.StatTimeTemp = Time.time;
                    taskFlowSrc.InitializeFirstTask();
                }
            });

            closeBtn.interactable = true;
            closeBtn.onClick.AddListener(()=> {
                CloseWindow();
                // For example, Time.time 100 and PastTime 30 store 70; a nonzero result also stops
                // a later start from initializing the first task.
                if (taskFlowSrc.StatTimeTemp == 0)
                {
                    taskFlowSrc.StatTimeTemp = Time.time - taskFlowSrc.PastTime;
                }
            });


            if (practiceToggle != null)
            {
                practiceToggle.interactable = true;
                // On selects Practise, off selects Examine.
                practiceToggle.onValueChanged.AddListener((b) => {
                    if (b)
                    {
                        taskFlowSrc.SetCurModeOfMission(ModeOfMission.Practise);
                    }
                    else
                    {
                        taskFlowSrc.SetCurModeOfMission(ModeOfMission.Examine);
                    }
                });
            }
            else if (modeChangeBtn != null)
            {
                modeChangeBtn.interactable = true;
                modeChangeBtn.onClick.AddListener(() => {
                    // Flips between modes; any mode other than Examine switches to Examine.
                    if (taskFlowSrc.CurModeOfMission == ModeOfMission.Examine)
                    {
                        taskFlowSrc.SetCurModeOfMission(ModeOfMission.Practise);
                    }
                    else
                    {
                        taskFlowSrc.SetCurModeOfMission(ModeOfMission.Examine);
                    }
                });
            }


            if (reportBtn != null)
            {
                reportBtn.interactable = true;
                reportBtn?.onClick.AddListener(() => {
                    ReportWin.Instance.OpenWindow();
                });
            }
        }

        /// <summary>
        /// The handle label shows finished over total steps, e.g. "3/10", and the score is rounded
        /// to a whole number.
        /// </summary>
        internal void UpdateDymStatusUI()
        {
            transform.Find("Result/Progress/Slider").GetComponent<Slider>().value = taskFlowSrc.ProgressValue;
            transform.Find("Result/Progress/Slider/Handle Slide Area/Handle/Text").GetComponent<Text>().text = taskFlowSrc.HaveFinishedStepsCount.ToString() + "/" + taskFlowSrc.StepsCount.ToString();
            transform.Find("Result/MissionResult/Text").GetComponent<Text>().text = Mathf.Round(taskFlowSrc.Score).ToString();
        }

        /// <summary>
        /// The immediatly argument is not passed on to the base call; after opening, the start
        /// button is relabelled as continuing the task.
        /// </summary>
        public override void OpenWindow(bool immediatly = false)
        {
            base.OpenWindow();
            UpdateDymStatusUI();
            transform.Find("Result/StartBtn").GetComponentInChildren<Text>().text = "继续任务";
        }
    }
}
