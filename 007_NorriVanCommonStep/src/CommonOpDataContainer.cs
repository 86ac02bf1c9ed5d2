/*
 * Builds the operation record and the text learning report for the CommonMissionSrc on the same
 * GameObject, reading its counters, score and each step's SrcOpStep. Start must run first: it
 * looks up the mission and stamps the start time that the record's startTime and timeUsed rely on.
 * GetSrcOpData builds the record once and caches it. GetReportText stores its text on the mission
 * through SetReportContent, so later calls of either method return the first result.
 */
using System.Collections.Generic;
using UnityEngine;
using NorriVan.Course;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{
    public class CommonOpDataContainer:SrcOpDataContainer
    {
        CommonMissionSrc commonMissionSrc;
        void Start()
        {
            commonMissionSrc = GetComponent<CommonMissionSrc>();
            StartTimeStamp = GeneralUtility.GetLongTimeStamp();
        }
        public override SrcOpData GetSrcOpData()
        {
            // Later calls get the cached record unchanged, so its endTime, score and step list are
            // those of the first call.
            if(opData!=null) return opData;
            if(commonMissionSrc==null)
            {
                Debug.Log("数据容器TaskFlowOpDataContainer没有找到commonMissionSrc");
                return null;
            }
            opData = new SrcOpData();
            opData.username = SystemSetting.userAcount;
            opData.title = commonMissionSrc.nameOfMission;
            // Any unfinished step gives 2, e.g. 4 of 5 finished; 1 comes only when the finished
            // count reaches StepsCount.
            opData.status = commonMissionSrc.HaveFinishedStepsCount<commonMissionSrc.StepsCount?2:1;//1表示完成 2表示中断
            opData.score = Mathf.RoundToInt(commonMissionSrc.Score);
            opData.startTime = StartTimeStamp;
            opData.endTime = GeneralUtility.GetLongTimeStamp();
            // The stamp difference is divided by 1000 and truncated, so a difference of 65400
            // gives 65.
            opData.timeUsed = (int)((opData.endTime - StartTimeStamp) / 1000);
            List<SrcOpStep> steps = new List<SrcOpStep>();
            for (int i = 0, imax = commonMissionSrc.stepsList.Count; i < imax; i++)
            {
                // Step records with a negative seq are left out; CommonStepBase sets seq when a
                // step is recorded on finishing.
                if(commonMissionSrc.stepsList[i].srcOpStep.seq >=0)
                    steps.Add(commonMissionSrc.stepsList[i].srcOpStep); 
            }
            Debug.Log("添加的总步骤数 ： "+steps.Count);
            opData.steps = steps.ToArray();
            return opData;
        }

        public override string GetReportText()
        {
            // A report already stored on the mission is returned as is, so the text below is built
            // only while reportContent is empty.
            if (!string.IsNullOrEmpty(commonMissionSrc.reportContent))
            {
                return commonMissionSrc.reportContent;
            }
            string reportStr = commonMissionSrc.nameOfMission + "·学习报告";
            // The escaped backslash puts the two characters backslash and n into the text, not a
            // newline character.
            reportStr += "\\n账号：" + SystemSetting.userAcount;
            reportStr += "\\n姓名：" + SystemSetting.userName;
            reportStr += "\\n【【教学目标】】\\n";
            reportStr += commonMissionSrc.missionDescription;
            reportStr += "\\n【【操作步骤】】";
            
            for (int i_group = 0,i_groupMax= commonMissionSrc.StepGroupList.Count; i_group < i_groupMax; i_group++)
            {
                CommonStepGroup tempStepGroup = commonMissionSrc.StepGroupList[i_group];
                reportStr += "\\n【子任务"+(i_group+1)+"】" + tempStepGroup.groupName;
                int tempInt = i_group + 1;
                for (int i_step = 0, i_stepMax = tempStepGroup.steps.Length; i_step < i_stepMax; i_step++)
                {

                    // Each step line joins the step's evaluation grade with its scoringModel text,
                    // both written by CommonStepBase while the step is scored.
                    reportStr += "\\n【" + tempInt + "." + (i_step + 1) + "】" + tempStepGroup.steps[i_step].stepName + "——"
                        + tempStepGroup.steps[i_step].srcOpStep.evaluation+tempStepGroup.steps[i_step].srcOpStep.scoringModel;
                }
            }
            if (commonMissionSrc.commonDatumsList.Count > 0)
            {
                reportStr += "\\n【【相关数据】】";
                for (int i_datum = 0,i_datumMax = commonMissionSrc.commonDatumsList.Count; i_datum < i_datumMax; i_datum++)
                {
                    CommonDatum tempDatum = commonMissionSrc.commonDatumsList[i_datum];
                    reportStr+="\\n【"+tempDatum.showName+"】"+tempDatum.GetValueString()
                        +"（参考："+tempDatum.GetRightValueString()+"）；"+tempDatum.OperationRecord+"；";
                }
            }
            reportStr += "\\n【【总结】】";
            // Integer division truncates: 2 of 3 finished steps gives 66%.
            reportStr += "\\n完成度：" + (commonMissionSrc.HaveFinishedStepsCount * 100 / commonMissionSrc.StepsCount)+"%";
            reportStr += "\\n得分：" + commonMissionSrc.Score;
            reportStr += "\\n日期：" + System.DateTime.Now.ToShortDateString();
            reportStr += "\\n【本报告由ImageSpace自动生成】";
            Debug.Log("reportStr:"+reportStr);
            commonMissionSrc.SetReportContent(reportStr);
            return commonMissionSrc.reportContent;
        }
    }
}
