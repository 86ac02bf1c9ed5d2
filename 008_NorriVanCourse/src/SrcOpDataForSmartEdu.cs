    /*
     * Serializable records for resource operation results, and their conversion into POST
     * parameter text for an external platform. A resource component derives from
     * SrcOpDataContainer and builds a SrcOpData holding its SrcOpStep entries.
     * SrcOpDataTransferForSmartEdu.TransformDataToHTTPPostPara turns that record into step JSON
     * (type 1) or into a whole-resource parameter string. Millisecond timestamps are written as
     * UTC+8 ISO 8601 text.
     */
    using UnityEngine;
    using System;

    namespace NorriVan.Course
    {
        [Serializable]//上报用数据结构
        public class SrcOpData
        {
            public string username;
            public string title;
            /// <summary>
            /// Only 1 sets both isEnd and isSuccess to 1 in the whole-resource payload; 0, 2 and
            /// any other value send 0.
            /// </summary>
            public int status;//素材操作状态(0：未完成，1：完成，2：太难了，请继续探索迎接挑战)
            public int score;//综合素养素材得分；
            public long startTime;//素材开始毫秒时间戳；
            /// <summary>
            /// Sent raw as timeStamp, and as UTC+8 ISO text as endTime, in the whole-resource
            /// payload.
            /// </summary>
            public long endTime;//素材完成毫秒时间戳；
            public int timeUsed;//素材耗时(秒：对于操作类，应该是从点击开始到完成的耗时)
            public string appid;
            /// <summary>
            /// Sent URL-encoded as trainingId in the whole-resource payload; null becomes an empty
            /// value.
            /// </summary>
            public string originId;
            public string group_id;//小组id
            public string group_name;//小组名
            public string role_in_group;//小组里的身份
            public string group_members;//小组成员，以“；”为间隔，拼在一起的一个字符串	
            /// <summary>
            /// Array order decides isStart, isEnd and percentage in the type-1 payload, which use
            /// the raw index of each entry.
            /// </summary>
            public SrcOpStep[] steps;//各操作步骤数据
            /// <summary>
            /// Excluded from serialization, so code must set it; the type-1 payload divides by it
            /// for percentage and compares the index against it to mark the last step.
            /// </summary>
            [NonSerialized]
            public int stepsCount;
            public string report;
        }
        [Serializable]//上报用数据结构
        public class SrcOpStep//数据结构
        {
            /// <summary>
            /// Left at -1, a step counts as a control point and is omitted from the step payload,
            /// though its oriScore still adds to the running total.
            /// </summary>
            public int seq = -1;//操作顺序序号

            public string title;//操作步骤名称；
            public long startTime;//操作开始时间
            public long endTime;//操作结束时间
            public int timeUsed;//操作耗时(秒)；
            public int expectTime;//标准作答时间（秒）
            public int maxScore;//最高分值
            public int score;//操作得分；
            public int repeatCount;//重复作答次数
            public string evaluation;//三级评价语（优秀，良好，不达标）
            public string remarks;//备注，一段文字，描述完成状态

            #region for NEW系统，暂时简单仿真
            public string scoringModel = ""; //暂不需要值
            public string ext_data;//暂空
            public float oriScore; //0~1的得分，用于NEW系统
            public float oriMaxScore; //0~1的得分，用于NEW系统
            #endregion
        }

        [Serializable]
        public class SrcSimpleOpStep
        {
            public int seq;//序号
            public string title;//标题
            /// <summary>
            /// Unlike SrcOpStep, times here are DateTime values rather than millisecond timestamps.
            /// </summary>
            public DateTime startTime;//开始时间
            public DateTime endTime;//结束时间
            public string evaluation;//结果评价
            public string opDesc;//所有操作。 操作中以分号表示用户的一次操作，该次操作的描述中：“-”这个符号表示回退操作。 举例：旋转-放大-回退-荡漾水波-移动
        }

        [Serializable]
        public class ReportText
        {
            public string srcPath;
            public string report;
        }



        /// <summary>
        /// 提供教学资源操作的基本数据定义，所有教学资源都继承这个类
        /// </summary>
        public abstract class SrcOpDataContainer : MonoBehaviour, ISrcOpData
        {
            protected SrcOpData opData { get; set; }
            /*操作开始时间*/
            public long StartTimeStamp { get; set; }

            /*输出包含资源相关操作数据的SrcOpData*/
            public abstract SrcOpData GetSrcOpData();

            /*获取操作数据的Report*/
            public abstract string GetReportText();
        }

        /*对接外部平台的资源交互数据转换*/
        public class SrcOpDataTransferForSmartEdu : SrcOpDataTransfer
        {
            /// <summary>
            /// obj must be a SrcOpData, since a failed cast leaves null and the first member access
            /// throws; type 1 returns step objects joined by commas with no enclosing brackets, and
            /// any other type returns a parameter string that starts with '&amp;'.
            /// </summary>
            public override string TransformDataToHTTPPostPara(object obj, int type)
            {
                string rtnString = "";

                SrcOpData opData = obj as SrcOpData;

                if (type == 1)//操作步骤JASON数据
                {
                    // Summed over every entry in order, so each emitted totalScore is the clamped
                    // sum up to that entry; e.g. oriScores 60, then 30 on a control point, then 20
                    // give totalScore 60 and then 100 (110 clamped).
                    double sumScore = 0;

                    for (int i = 0, length = opData.steps.Length; i < length; i++)
                    {
                        SrcOpStep opStep = opData.steps[i];
                        sumScore += opStep.oriScore;

                        if (opStep.seq >= 0)//序号小于0的是控制点操作，不算操作步骤
                        {
                            // Double quotes, question marks and ampersands in text are replaced
                            // with full-width or Chinese characters, so a quote cannot close the
                            // JSON string early; title, remarks and evaluation must be non-null
                            // because Replace is called on each. percentage is cut to two
                            // decimals: i = 1 with stepsCount 3 gives 33.33, then 33, then 0.33.
                            rtnString +=
                                 (rtnString == "" ? "" : ",") +
                                 "{" +
                                     "\"operationTime\":" + opStep.endTime.ToString() + "," +
                                     "\"stepOrder\":" + opStep.seq.ToString() + "," +
                                     "\"stepName\":" + "\"" + opStep.title.Replace("\"", "”").Replace("?", "？").Replace("&", "和") + "\"" + "," +
                                     "\"position\":" + opStep.seq.ToString() + "," +
                                     "\"stepDescription\":" + "\"" + opStep.title.Replace("\"", "”").Replace("?", "？").Replace("&", "和") + "\"" + "," +
                                     "\"maxScore\":" + opStep.oriMaxScore.ToString() + "," +
                                     "\"isStart\":" + (i == 0 ? 1 : 0).ToString() + "," +
                                     "\"isEnd\":" + (i == opData.stepsCount - 1 ? 1 : 0).ToString() + "," +
                                     "\"duration\":" + opStep.timeUsed.ToString() + "," +
                                     "\"stepScore\":" + opStep.oriScore.ToString() + "," +
                                     "\"totalScore\":" + ((double)Mathf.Clamp((float)sumScore, 0f, 100f)).ToString() + "," +
                                     "\"describe\":" + "\"" + opStep.remarks.Replace("\"", "”").Replace("?", "？").Replace("&", "和") + "\"" + "," +
                                     "\"evaluation\":" + "\"" + opStep.evaluation.Replace("\"", "”").Replace("?", "？").Replace("&", "和") + "\"" + "," +
                                     "\"percentage\":" + ((int)(((float)i / (float)opData.stepsCount) * 100) / 100f).ToString() + "," +
                                     "\"startTime\":" + "\"" + ConvertTimestampToISO8601(opStep.startTime) + "\"" + "," +
                                     "\"endTime\":" + "\"" + ConvertTimestampToISO8601(opStep.endTime) + "\"" + "" +
                                 "}"
                            ;
                        }
                    }

                }
                else //整个资源的数据
                {
                    // maxScore is always 100 here, and description carries the title; text values are
                    // URL-encoded, as the receiver decodes the parameters as a form.
                    rtnString = "&trainingId=" + Uri.EscapeDataString(opData.originId ?? "")
                        + "&timeStamp=" + (opData.endTime).ToString()
                        + "&startTime=" + Uri.EscapeDataString(ConvertTimestampToISO8601(opData.startTime))
                        + "&endTime=" + Uri.EscapeDataString(ConvertTimestampToISO8601(opData.endTime))
                        + "&isEnd=" + (opData.status == 1 ? 1 : 0).ToString()
                        + "&isSuccess=" + (opData.status == 1 ? 1 : 0).ToString()
                        + "&description=" + Uri.EscapeDataString(opData.title ?? "")
                        + "&maxScore=" + (100).ToString()
                        + "&score=" + (opData.score).ToString()
                    ;

                    // Writes the whole parameter string to the Unity console on each
                    // whole-resource call.
                    Debug.Log("rtnString:" + rtnString);
                }

                return rtnString;
            }

            /// <summary>
            /// Reads timestamp as Unix milliseconds and writes the +08:00 offset literally; e.g. 0
            /// becomes 1970-01-01T08:00:00+08:00.
            /// </summary>
            public static string ConvertTimestampToISO8601(long timestamp)
            {
                // 将毫秒时间戳转换为东八区 (UTC+8) 的时间
                DateTimeOffset dateTimeWithOffset = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).ToOffset(TimeSpan.FromHours(8));

                // 格式化为 ISO8601 格式的字符串
                string iso8601Timestamp = dateTimeWithOffset.ToString("yyyy-MM-ddTHH:mm:ss+08:00");

                return iso8601Timestamp;
            }
        }



        /*-----
         * 上报数据结构
         * ----*/
        internal class SrcOpDataForSmartEdu
        {
        }
        /// <summary>
        /// Names trainingId and timeStamp match parameters of the whole-resource payload.
        /// </summary>
        internal class SrcOpStepForSmartEdu
        {
            public string resourceCode;
            public string trainingId;
            public long timeStamp;
            public string accessToken;
            public string operationRecords;
        }
        /// <summary>
        /// Each field name matches a key written per step by the type-1 payload, except reserve1 to
        /// reserve3, which that payload does not write.
        /// </summary>
        internal class OperationRecord
        {
            public long operationTime;
            public int stepOrder;
            public string stepName;
            public int position;
            public string stepDescription;
            public double maxScore;
            public int isStart;
            public int isEnd;
            public int duration;
            public double stepScore;
            public double totalScore;
            public string describe;
            public string evaluation;
            public double percentage;
            public string startTime;
            public string endTime;
            public string reserve1;
            public string reserve2;
            public string reserve3;
        }
    }
