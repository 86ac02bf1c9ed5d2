/*
 * Builds the operation record submitted for a finished or partial task flow, and the plain-text
 * report. Start caches the TaskFlowSrc on the same object and the start timestamp. GetSrcOpData
 * assembles a SrcOpData once and returns that same object on later calls. GetReportText builds the
 * text once, stores it on the TaskFlowSrc and returns the stored text afterwards.
 */
using System;
using System.Collections.Generic;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskFlowOpDataContainer : SrcOpDataContainer
    {
        private TaskFlowSrc taskFlowSrc;

        private void Start()
        {
            taskFlowSrc = GetComponent<TaskFlowSrc>();
            // The start timestamp is taken here, so timing counts from this component's first
            // frame.
            StartTimeStamp = GeneralUtility.GetLongTimeStamp();
        }

        /// <summary>
        /// 创建并获取实验操作数据
        /// </summary>
        /// <returns></returns>
        public override SrcOpData GetSrcOpData()
        {
            // The first built record is reused, so later score or progress changes are not
            // reflected in it.
            if (opData != null)
            {
                return opData;
            }

            if (taskFlowSrc == null)
            {
                Debug.Log("数据容器TaskFlowOpDataContainer没有找到taskFlowSrc");
                return null;
            }

            opData = new SrcOpData();
            opData.username = SystemSetting.userAcount;
            opData.title = taskFlowSrc.nameOfMission;
            // Status is 2 while any step is unfinished and 1 once the finished count reaches the
            // total.
            opData.status = taskFlowSrc.HaveFinishedStepsCount < taskFlowSrc.StepsCount ? 2 : 1;
            // The score is rounded to the nearest integer, for example 86.4 becomes 86.
            opData.score = Mathf.RoundToInt(taskFlowSrc.Score);
            opData.startTime = StartTimeStamp;
            opData.endTime = GeneralUtility.GetLongTimeStamp();
            // The timestamp difference is divided by 1000 and truncated: a difference of 95400
            // gives 95.
            opData.timeUsed = (int)((opData.endTime - StartTimeStamp) / 1000);
            List<SrcOpStep> stepList = new List<SrcOpStep>();
            // Steps come from taskGroupList rather than the taskList used for the report text;
            // only steps with a seq of 0 or more are included, in group, task, step order.
            for (int i = 0, j = taskFlowSrc.taskGroupList.Count; i < j; i++)
            {
                for (int k = 0, l = taskFlowSrc.taskGroupList[i].tasksList.Count; k < l; k++)
                {
                    for (int m = 0, n = taskFlowSrc.taskGroupList[i].tasksList[k].steps.Length; m < n; m++)
                    {
                        if (taskFlowSrc.taskGroupList[i].tasksList[k].steps[m].srcOpStep.seq >= 0)
                        {
                            stepList.Add(taskFlowSrc.taskGroupList[i].tasksList[k].steps[m].srcOpStep);
                        }
                    }
                }
            }

            opData.steps = stepList.ToArray();
            return opData;
        }

        /// <summary>
        /// 获取实验报告文本，可以发送到服务器，也可以生成html页面后发送到服务器
        /// </summary>
        /// <returns></returns>
        public override string GetReportText()
        {
            // Once stored on the flow, the report text is returned unchanged on every later call.
            if (!string.IsNullOrEmpty(taskFlowSrc.reportContent))
            {
                return taskFlowSrc.reportContent;
            }

            // Line breaks are written as the two characters backslash and n, not as newline
            // characters.
            string reportContent = taskFlowSrc.nameOfMission + "·学习报告";
            reportContent += "\\n账号：" + SystemSetting.userAcount;
            reportContent += "\\n姓名：" + SystemSetting.userName;

            reportContent += "\\n【【教学目标】】\\n";
            reportContent += taskFlowSrc.missionDescription;

            reportContent += "\\n【【操作步骤】】";
            for (int i = 0, j = taskFlowSrc.taskList.Count; i < j; i++)
            {
                TFTask task = taskFlowSrc.taskList[i];
                reportContent += "\\n【子任务" + (i + 1) + "】" + task.nameOfTask;
                var taskOrder = i + 1;
                for (int k = 0, n = task.steps.Length; k < n; k++)
                {
                    reportContent += "\\n【" + taskOrder + "." + (k + 1) + "】" + task.steps[k].stepName + "——" + task.steps[k].srcOpStep.evaluation + task.steps[k].srcOpStep.scoringModel;
                }
            }

            // The data section is omitted entirely when there is no data.
            if (taskFlowSrc.taskDatasList.Count > 0)
            {
                reportContent += "\\n【【相关数据】】";
                for (int i = 0, j = taskFlowSrc.taskDatasList.Count; i < j; i++)
                {
                    TaskDatum taskDatum = taskFlowSrc.taskDatasList[i];
                    reportContent += "\\n【" + taskDatum.showName + "】" + taskDatum.GetValueString() + "（参考：" + taskDatum.GetRightValueString() + "）；" + taskDatum.OperationRecord + "；";
                }
            }

            reportContent += "\\n【【总结】】";
            // Uses the same truncating completion formula as the report window, so 7 of 9 steps
            // gives 77%.
            reportContent += "\\n完成度：" + (taskFlowSrc.StepsCount > 0 ? taskFlowSrc.HaveFinishedStepsCount * 100 / taskFlowSrc.StepsCount : 0).ToString() + "%";
            reportContent += "\\n得分：" + taskFlowSrc.Score.ToString();
            reportContent += "\\n日期：" + DateTime.Now.ToShortDateString();
            reportContent += "\\n【本报告由EldaLia自动生成】";
            taskFlowSrc.SetReportContent(reportContent);

            return taskFlowSrc.reportContent;
        }
    }


}
