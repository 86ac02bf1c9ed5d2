/*
 * Shows the elapsed time and score of the task flow held by the parent TaskStepViewer, refreshing
 * both texts every frame.
 */
using UnityEngine;
using UnityEngine.UI;


namespace NorriVan.TaskFlow
{
    public class SimpleInfoViewer : MonoBehaviour
    {
        private TaskStepViewer myTaskStepViewer;

        public Text timeText;
        public Text scoreText;

        private void Start()
        {
            // These lookups replace any Text assigned in the inspector.
            timeText = transform.Find("TimePanel/Text").GetComponent<Text>();
            scoreText = transform.Find("ScorePanel/Text").GetComponent<Text>();

            myTaskStepViewer = GetComponentInParent<TaskStepViewer>();

            scoreText.text = "0";
        }

        private void Update()
        {
            if (myTaskStepViewer.MyTaskFlowSrc != null)
            {
                if (myTaskStepViewer.MyTaskFlowSrc.FinishedAll)
                {
                    timeText.text = ParseTime(myTaskStepViewer.MyTaskFlowSrc.TotalUsedTime);
                    scoreText.text = myTaskStepViewer.MyTaskFlowSrc.Score.ToString();
                }
                else
                {
                    // Before the flow is finished, values update only while StatTimeTemp is
                    // positive; otherwise the last shown text stays.
                    if (myTaskStepViewer.MyTaskFlowSrc.StatTimeTemp > 0)
                    {
                        timeText.text = ParseTime(myTaskStepViewer.MyTaskFlowSrc.PastTime);
                        scoreText.text = myTaskStepViewer.MyTaskFlowSrc.Score.ToString();
                    }
                }
            }
        }

        private string ParseTime(float timeBySeconds)
        {
            // Seconds are floored before splitting: 3725.9 becomes 3725, giving 01:02:05; hours
            // above 99 print with more than two digits.
            var timeTrunc = Mathf.FloorToInt(timeBySeconds);
            //时
            var hour = string.Format("{0:00}", timeTrunc / 3600) + ":";
            //分
            var minute = string.Format("{0:00}", (timeTrunc % 3600) / 60);
            //秒
            var sec = string.Format("{0:00}", (timeTrunc % 3600) % 60);

            return hour + minute + ":" + sec;
        }

    }



}
