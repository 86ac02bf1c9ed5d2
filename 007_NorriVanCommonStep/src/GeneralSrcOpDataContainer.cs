/*
 * Builds the operation data and the report text for the GeneralSrcInfo on the same GameObject.
 * Start finds that component and records the start stamp, so both methods depend on Start having
 * run. Both results are cached, the data in opData and the report in the info's reportContent.
 * Calls after the first therefore return the earlier result even if progress has changed since.
 */
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.CommonStep
{
    public class GeneralSrcOpDataContainer : SrcOpDataContainer
    {
        GeneralSrcInfo generalSrcInfo;

        void Start()
        {
            generalSrcInfo = GetComponent<GeneralSrcInfo>();
            StartTimeStamp = GeneralUtility.GetLongTimeStamp();
        }


        public override SrcOpData GetSrcOpData()
        {
            if (opData != null)
                return opData;

            if (generalSrcInfo == null)
            {
                Debug.Log("数据容器TaskFlowOpDataContainer没有找到taskFlowSrc");
                return null;
            }

            opData = new SrcOpData();
            opData.username = SystemSetting.userAcount;
            opData.title = generalSrcInfo.nameOfSource;
            // Status is 2 while any tracked step is unfinished and 1 once all of them are
            // finished.
            opData.status = generalSrcInfo.HaveFinishedStepsCount < generalSrcInfo.TrackedObjectsCount
                ? 2
                : 1;
            opData.score = Mathf.RoundToInt(generalSrcInfo.Score);
            opData.startTime = StartTimeStamp;
            opData.endTime = GeneralUtility.GetLongTimeStamp();
            // The stamp difference is divided by 1000 and truncated, so 65,400 gives 65.
            opData.timeUsed = (int)((opData.endTime - StartTimeStamp) / 1000);

            var stepFootList = new System.Collections.Generic.List<SrcOpStep>();
            for (int i = 0, coreTrackedObjectsCount = generalSrcInfo.coreTrackedObjects.Count;
                 i < coreTrackedObjectsCount;
                 i++)
            {
                // Steps with a negative seq are left out of the submitted steps.
                if (generalSrcInfo.coreTrackedObjects[i].objOpStep.seq >= 0)
                {
                    stepFootList.Add(generalSrcInfo.coreTrackedObjects[i].objOpStep);
                }
            }

            opData.steps = stepFootList.ToArray();

            return opData;
        }


        public override string GetReportText()
        {
            if (!string.IsNullOrEmpty(generalSrcInfo.reportContent))
                return generalSrcInfo.reportContent;

            var reportStr = generalSrcInfo.nameOfSource + "·学习报告";
            // "\\n" puts a backslash followed by n into the string, not a line break.
            reportStr += ("\\n账号：" + SystemSetting.userAcount);
            reportStr += ("\\n姓名：" + SystemSetting.userName);

            //学习足迹
            reportStr += ("\\n【【学习足迹】】");
            for (int i = 0, osLen = generalSrcInfo.coreTrackedObjects.Count; i < osLen; i++)
            {
                int iTemp = i + 1;
                reportStr +=
                    "\\n【" + iTemp.ToString() + "】" +
                    generalSrcInfo.coreTrackedObjects[i].stepName +
                    "——" + generalSrcInfo.coreTrackedObjects[i].objOpStep.evaluation +
                    generalSrcInfo.coreTrackedObjects[i].objOpStep.scoringModel;
            }

            reportStr += ("\\n【【总结】】");
            reportStr += ("\\n完成度：" +
                          (generalSrcInfo.HaveFinishedStepsCount * 100 / generalSrcInfo.TrackedObjectsCount)
                          .ToString() + "%");
            reportStr += ("\\n得分：" + generalSrcInfo.Score.ToString());
            reportStr += ("\\n日期：" + System.DateTime.Now.ToShortDateString());
            reportStr += ("\\n【本报告由EldaLia自动生成】");

            Debug.Log("reportStr");
            generalSrcInfo.SetReportContent(reportStr);
            return generalSrcInfo.reportContent;
        }
    }
}
