/*
 * Runs two kinds of course steps: one that scores a spoken answer and one that finishes when any
 * wired event fires. In CommonVoiceJudgeStep, a recorded clip is kept by
 * SaveTempAudioClip_ByWmhMicrophoneToMulti and uploaded by UploadAudioClipDataToServer. Its URL is
 * then handed to the sibling WmhAudioFileUrlToStringByAliSenseVoice. Recognized text enters
 * ProcessRecognizedResultText_ByWmhAudioFileUrlToStringByAliSenseVoice, which scores it against
 * standard answers by normalized Levenshtein distance or passes it to an AI prompt wormhole, whose
 * reply enters JudgeScoreBy_ByWmhQStringToAStringByAli. These methods share voiceAudioClip,
 * resultStr, analysisStr and judged. CommonWormHoleStep funnels every event-typed entry point into
 * one finishing path, with optional confirmation and an optional response behaviour.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

using GeneralBehaviour;

using GeneralCtrller;

using UnityEngine;

using Wormhole;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// Guarantees the recognizer component exists on the same GameObject, because
    /// UploadAudioClipDataToServer fetches it with GetComponent instead of a serialized reference.
    /// </summary>
    [RequireComponent(typeof(WmhAudioFileUrlToStringByAliSenseVoice))]
    public class CommonVoiceJudgeStep : CommonStepBase
    {
        /// <summary>
        /// When left empty, TrigerIsActive reports true, and ShowStepTips opens the trigger window
        /// directly instead of highlighting this pickup.
        /// </summary>
        [Header("触发显示选项的触发器")]
        public CommonVoicePickupActor myCommonVoicePickup;

        /// <summary>
        /// With true, any standard-answer score not approximately 1 deducts the whole step; with
        /// false, the deduction ratio is 1 minus the score.
        /// </summary>
        [Header("标记是否要求至少跟其中一个标准答案完全相同才得分，false的时候会按照编辑距离进行评分")]
        public bool sameAsTheLeastOne = false;
        [Header("是否显示判别解析结果,为true则判别后会显示解析结果，为false则判别后不显示解析结果只在背后计分")]
        public bool showAnalysis = false;

        /// <summary>
        /// Consulted only when standardAnswers is null or empty, and the reply is parsed by the
        /// "得分" and "解析" patterns in JudgeScoreBy_ByWmhQStringToAStringByAli.
        /// </summary>
        [Header("未设置标准答案时有效，若需AI进行评分则配置，否则置空。配置其参数合成AI提示词,该虫洞的" +
            "drivingEventByLastDatum事件直接指向AI问答虫洞WmhQStringToAStringByAli的StartTransData方法，" +
            "※AI提示语要明确说明返回格式为【得分：XXX；解析：YYYYYY】")]
        public WmhParamListToString aiQAPromptCreator = null;

        /// <summary>
        /// Set only for clips that are non-null and at least one second long; shorter or null clips
        /// leave the previous value in place.
        /// </summary>
        internal AudioClip voiceAudioClip;
        internal string resultStr;
        /// <summary>
        /// Becomes true after a successful score from either the standard-answer or the AI path;
        /// nothing in this class sets it back to false.
        /// </summary>
        internal bool judged = false;
        internal string analysisStr;

        public override bool TrigerIsActive
        {
            get
            {
                // With no pickup assigned the step is always active; otherwise activity follows
                // the pickup's own IsActive.
                return !myCommonVoicePickup || myCommonVoicePickup.IsActive();//拾音器激活才能算active
            }
        }

        /// <summary>
        /// 指定标准答案，要求文本至少符合标准答案列表中的至少一个,置空则用AI进行判断，无AI配置则自动按照已操作但没分进行处理
        /// </summary>
        [Header("指定标准答案，要求文本至少符合标准答案列表中的至少一个,置空则用AI进行判断，无AI配置则自动按照已操作但没分进行处理")]
        public List<string> standardAnswers = new List<string>();

        protected override void Awake()
        {
            base.Awake();
            // Links the pickup back to this step so it can reach it later; a missing pickup only
            // logs a warning and the step still runs.
            if (myCommonVoicePickup)
            {
                myCommonVoicePickup.targetStep = this;
            }
            else
            {
                Debug.LogWarning("没有为" + stepName + "（" + gameObject.name + ")步骤指定必要的拾音器myCommonVoicePickup");
            }
        }

        protected override void OnAutoExecuteStep()
        {
            // Auto-execution opens the same window a user would get, so completion still needs the
            // confirm click.
            ShowTrigger();
            TipsWinManager.Instance.ShowTips("点击确定即自动完成");
        }

        [Header("选择完毕显示答案后点击确定执行的行为")]
        public CommonResponseBehaviour responseBehaviourWhenTrigger;

        [Header("输入的数据最终对应的目标数据，CommonStringDatum")]
        public CommonDatum targetDatum;

        [Header("窗口需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，添加CanvasShowCtrl设为WorldPos模式，调成1920*1080，在场景中摆好位置")]
        public Canvas winParentWorldCanvas;
        [Header("勾选的话窗口会始终生成在windParentWorldCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在windParentWorldCanvas画布中")]
        public bool viewerWillBeInWinParentWorldCanvasAllways = false;

        /// <summary>
        /// Caches the instantiated window so later ShowTrigger calls reactivate it instead of
        /// creating a second copy.
        /// </summary>
        RectTransform triggerTran;
        internal CommonVoiceJudgeTrigger myStepTrigger;

        internal override void ShowStepTips()
        {
            // Aligns the head only when both a tip camera and a controller manager exist, then
            // signals the pickup or window and deducts a quarter of the step score on every call.
            if (tipCamera != null && CtrllerManager.instance != null)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera, tipCameraTarget);
            }
            if (myCommonVoicePickup == null)
            {
                ShowTrigger();
            }
            else
            {
                myCommonVoicePickup.ShowHighlight(3);
            }
            MinusOperateScoreOfStepByRatio(0.25f, tipsContent + "【显示提示,扣1/4的分数】");
        }

        /// <summary>
        /// 输入源填写完毕，显示答案触发之后
        /// </summary>
        public void ShowTrigger()
        {
            // After the first call only this branch runs: the cached window is shown and the 2D
            // viewer is reopened even when the window was parented to the world canvas.
            if (triggerTran != null)
            {
                triggerTran.gameObject.SetActive(true);
                MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                return;
            }
            // The window prefab is loaded from Resources by name only on the first show.
            RectTransform triggerPre = Resources.Load<RectTransform>("CommonVoiceJudgeWinPrefab");
            // Parent choice: the world canvas always when the flag is set, otherwise only for HMD,
            // Viewer or VR screens; without a world canvas the 2D viewer is always used.
            if (winParentWorldCanvas != null)
            {
                if (viewerWillBeInWinParentWorldCanvasAllways)
                {
                    triggerTran = Instantiate(triggerPre, winParentWorldCanvas.transform);
                    SetWorldCanvasForTriggerWin(triggerTran);
                }
                else
                {
                    if (CtrllerManager.instance != null
                        && (CtrllerManager.instance.screenType == ScreenType.HMD || CtrllerManager.instance.screenType == ScreenType.Viewer || CtrllerManager.instance.screenType == ScreenType.VR))
                    {
                        triggerTran = Instantiate(triggerPre, winParentWorldCanvas.transform);
                        SetWorldCanvasForTriggerWin(triggerTran);
                    }
                    else
                    {
                        triggerTran = Instantiate(triggerPre, MyCommonMissionSrc.trigger2DViewer.transform);
                        MyCommonMissionSrc.trigger2DViewer.OpenWindow();//编辑界面是弹出的，不一定会初始化时弹出
                    }
                }
            }
            else
            {
                triggerTran = Instantiate(triggerPre, MyCommonMissionSrc.trigger2DViewer.transform);
                MyCommonMissionSrc.trigger2DViewer.OpenWindow();//编辑界面是弹出的，不一定会初始化时弹出
            }
            // The window's CommonVoiceJudgeTrigger is given this step both through
            // InitializeTrigger and as the target GameObject.
            myStepTrigger = triggerTran.GetComponent<CommonVoiceJudgeTrigger>();
            myStepTrigger.InitializeTrigger(this);
            if (myStepTrigger != null)
            {
                myStepTrigger.SetTargetStep(this.gameObject);
            }
            else
            {
                Debug.Log("没有为" + stepName + "（" + gameObject.name + "）指定相应的触发器物体（stepTriggerGameObject）");
            }
        }

        public override void SetStepActive(bool v)
        {
            // The pickup's collider is toggled together with the step so it cannot be used while
            // the step is inactive.
            if (myCommonVoicePickup != null)
            {
                myCommonVoicePickup.SetColliderActive(v);
            }
            base.SetStepActive(v);
        }

        internal void ClearTrigger()
        {
            // Drops the driver and trigger references; triggerTran stays cached, so ShowTrigger
            // will still reuse the old window.
            myDriver = null;
            myStepTrigger = null;
        }
        /// <summary>
        /// 使触发窗口在场景中正确明显
        /// </summary>
        /// <param name="triggerTran"></param>
        private void SetWorldCanvasForTriggerWin(RectTransform triggerTran)
        {
            // Resetting local scale, rotation and position makes the window take the canvas's own
            // scale and sit at its origin.
            triggerTran.localScale = Vector3.one;
            triggerTran.localEulerAngles = Vector3.zero;
            triggerTran.localPosition = Vector3.zero;

            // The HTC 3D pointer can only hit a canvas carrying CanvasRaycastTarget, so it is
            // added on demand.
            if (winParentWorldCanvas.GetComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>() == null)
            {
                winParentWorldCanvas.gameObject.AddComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>();
            }
            CanvasShowCtrl canvasCtrl = winParentWorldCanvas.gameObject.GetComponent<CanvasShowCtrl>();
            if (canvasCtrl == null)
            {
                canvasCtrl = winParentWorldCanvas.gameObject.AddComponent<CanvasShowCtrl>();
            }
            if (canvasCtrl != null)
            {
                // WorldPos mode keeps the canvas at its placed scene position.
                canvasCtrl.myShowType = UIShowType.WorldPos;
            }
        }
        public void SaveTempAudioClip_ByWmhMicrophoneToMulti(AudioClip audioClip)
        {
            // A null clip shows a tip; a clip under one second, for example 0.8 s, is logged and
            // rejected, and neither replaces the stored clip.
            if (audioClip == null)
            {
                TipsWinManager.Instance?.ShowTips("未成功录制音频提交");
                return;
            }
            else if (audioClip.length < 1)
            {
                Debug.Log("audioClip.length：" + audioClip.length);
                TipsWinManager.Instance?.ShowTips("音频数据太短，作为无效数据中断");
                return;
            }
            voiceAudioClip = audioClip;
        }

        public void UploadAudioClipDataToServer()
        {
            // Needs a clip already saved by SaveTempAudioClip_ByWmhMicrophoneToMulti; upload
            // progress is reported to ProgressWin, and failures show the server message as a tip.
            if (voiceAudioClip == null)
            {
                TipsWinManager.Instance?.ShowTips("没有录制待用音频");
                return;
            }
            if (SoundManager.Instance != null)//由于使用的是AwakeToWake框架，所以只在启动时生成一个，编辑器模式下就录制不了声音
            {
                SoundManager.Instance.StartUploadAudioClipDataToServer(voiceAudioClip, ProgressWin.Instance.ShowProgress, (string _audioUrl) =>
                  {
                      // Recognition starts only when the post mission has a post datum in its
                      // write transform; otherwise the uploaded URL is dropped silently.
                      if (MyCourseSystem.MyCommonPostMissionSrc.HasPostDatumInWriteTransform)
                      {
                          // 识别刚上传的这段录音
                          WmhAudioFileUrlToStringByAliSenseVoice myVoiceToStr = GetComponent<WmhAudioFileUrlToStringByAliSenseVoice>();
                          if (myVoiceToStr != null)
                          {
                              // Only starts recognition; this method does not wait for the text,
                              // which arrives later through
                              // ProcessRecognizedResultText_ByWmhAudioFileUrlToStringByAliSenseVoice.
                              myVoiceToStr.StartTransData(_audioUrl);
                          }
                          else
                          {
                              TipsWinManager.Instance.ShowTips("未设置声音识别文本的必要数据虫洞WmhAudioFileUrlToStringByAliSenseVoice");
                          }
                      }
                  }, (msg) =>
                  {
                      TipsWinManager.Instance.ShowTips("上传录音到云临时文件待识别出错。" + msg);
                  });
            }
            else
            {
                TipsWinManager.Instance.ShowTips("编辑器模式下不支持上传音频进行判断和转换");
            }
        }
        /// <summary>
        /// 这里如果识别出文本就进行（AI或者与标准答案的比较，根据配置）自动判分。
        /// </summary>
        /// <param name="_resultStr"></param>
        public void ProcessRecognizedResultText_ByWmhAudioFileUrlToStringByAliSenseVoice(string _resultStr)
        {
            if (string.IsNullOrEmpty(_resultStr))
            {
                TipsWinManager.Instance.ShowTips("语音没有识别出文本");
                return;
            }
            else if (_resultStr.StartsWith("failed"))
            {
                // Strips the first seven characters, so "failed:timeout" is shown as "timeout".
                string learnHttpContent = _resultStr.Remove(0, 7);
                TipsWinManager.Instance.ShowTips("语音识别文本失败." + learnHttpContent);
                return;
            }
            Debug.Log("识别到的文本:" + _resultStr);
            // Each recognized result overwrites resultStr and restarts analysisStr with the
            // recognized text.
            resultStr = _resultStr;
            analysisStr = "语音识别结果：" + resultStr + "；\n";
            // Standard answers take priority; AI scoring runs only without them, and with neither
            // nothing is deducted and judged keeps its value.
            if (standardAnswers != null && standardAnswers.Count > 0)
            {
                float standardAnswerScore = JudgeScoreByStandardAnswer(resultStr);
                if (sameAsTheLeastOne)
                {
                    // Example: a score of 0.9 deducts ratio 1 in this branch, but only 0.1 in the
                    // else branch.
                    if (!Mathf.Approximately(standardAnswerScore, 1))
                    {
                        MinusOperateScoreOfStepByRatio(1, "语音判定不符合参考答案要求");
                    }
                }
                else
                {
                    Debug.Log("得分：" + standardAnswerScore);
                    if (!Mathf.Approximately(standardAnswerScore, 1)) 
                    {
                        MinusOperateScoreOfStepByRatio(1 - standardAnswerScore, "");
                    }
                }
                // Truncates to one decimal: 0.8765 becomes (int)876.5 = 876, then 87.6%; the line
                // is appended in both modes.
                analysisStr += ("根据与参考答案之间存在的最小编辑距离评价得分：" + ((int)(standardAnswerScore * 1000) / 10f) + "%.");
                judged = true;
            }
            else if (aiQAPromptCreator != null)
            {
                // Scoring then continues asynchronously: judged and analysisStr change only when
                // the AI reply reaches JudgeScoreBy_ByWmhQStringToAStringByAli.
                aiQAPromptCreator.SetActiveParamItem();
                aiQAPromptCreator.StartTransStringData(resultStr);//触发后续内部执行流程
            }
            else
            {
                Debug.Log("没有标准答案，也不用AI评分，直接跳过判断步骤");
            }
        }
        /// <summary>
        /// 使用AI评分，评分回答需要满足相应的LLM回答格式
        /// </summary>
        public void JudgeScoreBy_ByWmhQStringToAStringByAli(string aiAnswer)
        {
            try
            {
                if (string.IsNullOrEmpty(aiAnswer))
                {
                    Debug.LogError("AI答案为空");
                    return;
                }
                // 统一大小写和冒号格式，例如将全角冒号替换为半角冒号
                string normalized = aiAnswer.Replace("：", ":").Replace("；", ";").Replace("％","%");
                // 正则表达式匹配：  允许得分后跟百分比符号，例如 "得分：88%"
                string scorePattern = @"得分:[ ]*(\d+\.?\d*%?)";
                // Without Multiline, "." cannot cross a newline and "$" needs the end of the text,
                // so the analysis is captured only when it ends the reply, for example
                // "得分:80;解析:good" gives "good".
                string analysisPattern = @"解析:[ ]*(.+)$";
                Match scoreMatch = Regex.Match(normalized, scorePattern);
                Match analysisMatch = Regex.Match(normalized, analysisPattern);
                if (scoreMatch.Success)
                {
                    // Example: "得分:88%" captures "88%", trimmed to 88, giving 0.88 and a deduction
                    // of 0.12; the number is always read as a percentage.
                    string scoreStr = scoreMatch.Groups[1].Value;

					scoreStr = scoreStr.TrimEnd('%');
					if (float.TryParse(scoreStr, out float scoreValue))
					{
						float scoreResult = scoreValue / 100f;
						Debug.Log("得分：" + scoreResult);
						if (!Mathf.Approximately(scoreResult, 1))
						{
							MinusOperateScoreOfStepByRatio(1 - scoreResult, "");
						}
						// judged is set even for a full score where nothing is deducted.
						judged = true;
					}
					else
					{
						Debug.LogError("分数转换失败：" + scoreStr);
					}
				}
                else
                {
                    Debug.LogError("未找到得分信息");
                }
                if (analysisMatch.Success)
                {
                    string analysisText = analysisMatch.Groups[1].Value.Trim();
                    // Replaces analysisStr entirely, so the recognized-text prefix set earlier is
                    // dropped from the shown analysis.
                    analysisStr = analysisText;
                    Debug.Log("解析出的文本：" + analysisText);
                }
                else
                {
                    Debug.LogError("未找到解析文本");
                }
            }
            catch (Exception e)
            {
                // A score deduction already applied stays in effect if a later step throws.
                Debug.LogError("AI答案解析失败：" + e.Message);
            }

        }

        private float JudgeScoreByStandardAnswer(string value)
        {
            // Returns 1 minus the smallest length-normalized distance over non-empty answers; an
            // empty input scores 0.
            if (value.Length == 0)
                return 0;
            float standardAnswerScore = 0;//连比较的值都没有就不比较了
            if (standardAnswers != null && standardAnswers.Count > 0)
            {
                // Starts at the worst ratio, so if every answer is an empty string the result
                // stays 0.
                float maxDistanceRatio = 1;
                for (int i = 0, length = standardAnswers.Count; i < length; i++)
                {
                    if (standardAnswers[i].Length == 0)
                        continue;
                    int maxLength = Mathf.Max(value.Length, standardAnswers[i].Length);
                    // Dividing by the longer length keeps the ratio in 0..1; example: "abc"
                    // against "abd" gives 1/3 and against "xyz" gives 3/3, so the minimum 1/3
                    // scores about 0.667.
                    float tempDiscitanceRatio = (float)LevenshteinDistance(value, standardAnswers[i]) / maxLength;//距离越大，不相似度越高,比较完一次不相似度就会减小
                    Debug.Log("第" + (i + 1) + "个标准答案的编辑距离为:" + tempDiscitanceRatio);
                    maxDistanceRatio = Mathf.Min(maxDistanceRatio, tempDiscitanceRatio);
                }
                standardAnswerScore = 1 - maxDistanceRatio;
            }
            else
            {//没有标准答案的时候默认就是1
                standardAnswerScore = 1;
            }
            return standardAnswerScore;
        }
        /// <summary>
        /// Classic dynamic-programming edit distance with case-sensitive char comparison, using
        /// (tLen+1)*(sLen+1) cells; "kitten" to "sitting" gives 3.
        /// </summary>
        public static int LevenshteinDistance(string source, string target)
        {
            int sLen = source.Length;
            int tLen = target.Length;
            if (sLen == 0) { return tLen; }
            if (tLen == 0) { return sLen; }
            // Rows follow prefixes of target and columns prefixes of source; row 0 and column 0
            // hold the cost of building from an empty string.
            int[,] matrix = new int[tLen + 1, sLen + 1];

            for (int i = 0; i <= sLen; i++)
            {
                matrix[0, i] = i;
            }
            for (int j = 1; j <= tLen; j++)
            {
                matrix[j, 0] = j;
            }
            for (int j = 0; j < tLen; j++)
            {
                for (int i = 0; i < sLen; i++)
                {
                    int temp;
                    if (source[i].Equals(target[j]))
                    {
                        temp = 0;
                    }
                    else
                    {
                        temp = 1;
                    }
                    // Each cell takes the cheapest of substituting or matching (diagonal plus 0 or
                    // 1), inserting (left plus 1) and deleting (above plus 1).
                    matrix[j + 1, i + 1] = Math.Min(Math.Min(matrix[j, i] + temp, matrix[j + 1, i] + 1), matrix[j, i + 1] + 1);
                }
            }
            return matrix[tLen, sLen];
        }

        public override void LockStep()
        {
            base.LockStep();
            if (myCommonVoicePickup != null)
            {
                // Locking hides the whole pickup object, not just its collider as SetStepActive
                // does.
                myCommonVoicePickup.gameObject.SetActive(false);
            }
        }
        public override void UnlockStep()
        {
            base.UnlockStep();
            // Unlocking always shows the trigger window before reactivating the pickup.
            ShowTrigger();
            if (myCommonVoicePickup != null)
            {
                myCommonVoicePickup.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// 播报判定信息
    /// </summary>
    [Serializable]
    public class CommonVoiceJudgeInfo
    {
        [Header("是否显示判别解析结果,为true则判别后会显示解析结果，为false则判别后不显示解析结果只在背后计分")]
        public bool showAnalysis = false;
        [Header("输入的数据最终对应的目标数据，CommonStringDatum")]
        [SerializeField]
        public CommonDatum targetDatum;

        /// <summary>
        /// Internal fields are not serialized by Unity, so only showAnalysis, targetDatum and
        /// standardAnswers are kept in the inspector.
        /// </summary>
        internal AudioClip voiceAudioClip;
        internal bool judged = false;
        internal string resultStr;
        internal string analysisStr;

        /// <summary>
        /// 指定标准答案，要求文本至少符合标准答案列表中的至少一个,置空则用AI进行判断，无AI配置则自动按照已操作但没分进行处理
        /// </summary>
        [Header("指定标准答案，要求文本至少符合标准答案列表中的至少一个,置空则用AI进行判断，无AI配置则自动按照已操作但没分进行处理")]
        public List<string> standardAnswers = new List<string>();
    }

	/// <summary>
	/// 虫洞数据自动赋予标准化步骤会完成所有实际的分数扣除，所有穿过它的分数最后加起来最多不超过100%。
	/// </summary>
	public class CommonWormHoleStep : CommonStepBase
	{
        /// <summary>
        /// LockStep and UnlockStep toggle every element, so each element must be non-null when the
        /// array is set.
        /// </summary>
        [Header("会驱动完成该步骤的虫洞GameObject列表，非必需，在需要初始的时候隐藏所有交互体，过程中逐步解锁的情况下需要指定")]
        public GameObject[] targetWormholeGameObjects = null;
        [Header("虫洞驱动后，完成本步骤之前是否需要确认")]
		public bool needConfirmBeforeFinishing = false;
        [Header("虫洞触发后执行的行为")]
        public CommonResponseBehaviour responseBehaviourWhenTrigger;

        public override bool TrigerIsActive
        {
            // Both TrigerIsActive and IsActive simply report IsActiveStep.
            get { return IsActiveStep; }
        }

        public bool IsActive
        {
            get { return IsActiveStep; }
        }
        protected override void OnAutoExecuteStep()
        {
            // Auto-execution goes straight to OnDriveStep and skips the confirmation dialog.
            OnDriveStep();
        }
        internal override void ShowStepTips()
        {
            if (tipCamera != null && CtrllerManager.instance != null)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera, tipCameraTarget);
            }

            // Unlike the voice step, tips here show no highlight or window; they only align the
            // camera and deduct a quarter.
            MinusOperateScoreOfStepByRatio(0.25f, tipsContent + "【显示提示,扣1/4的分数】");
        }

        /// <summary>
        /// These entry points ignore their argument so UnityEvents of different payload types can
        /// all be wired to DriveStep; the XmlNode overload is told apart from the float one only by
        /// its parameter type.
        /// </summary>
        public void DriveFinishStep()
        {
            DriveStep();
        }
        public void DriveFinishStepByBoolEvent(bool v)
        {
            DriveStep();
        }
        public void DriveFinishStepByIntEvent(int v)
        {
            DriveStep();
        }
        public void DriveFinishStepByFloatEvent(float v)
        {
            DriveStep();
        }
        public void DriveFinishStepByStringEvent(string v)
        {
            DriveStep();
        }
        public void DriveFinishStepByAudioClipEvent(AudioClip v)
        {
            DriveStep();
        }
        public void DriveFinishStepByTextureEvent(Texture v)
        {
            DriveStep();
        }
        public void DriveFinishStepByFloatEvent(XmlNode v)
        {
            DriveStep();
        }
        private void DriveStep()
        {
            if (needConfirmBeforeFinishing)
            {
                // On cancel the empty callback leaves the step unfinished, so a later event can
                // drive it again.
                MsgWinManager.Instance.ShowMsg("步骤【" + stepName + "】将按当前的操作提交数据，是否确定", "确定", () =>
                {
                    OnDriveStep();
                }, () =>
                {

                });
            }
            else
            {
                OnDriveStep();
            }
        }
        private void OnDriveStep()
        {
            if (responseBehaviourWhenTrigger != null)
            {
                // FinishSelf is reached through the response's callback, or at once without one.
                responseBehaviourWhenTrigger.Execute(FinishSelf);//响应行为要指向回调方法FinishSelf
            }
            else
            {
                FinishSelf();
            }
        }
        /// <summary>
        /// 给当前步骤直接分配扣分比例(自动扣分比例最小版),目前由数据助产（虫洞和组件）步骤调用
        /// </summary>
        /// <param name="_score"></param>
        public void SetNormalizationScore(float _score)
        {
            // Example: 1.3 clamps to 1 and deducts nothing, 0.7 deducts 0.3, and -0.5 clamps to 0
            // and deducts the whole step.
            _score = Mathf.Clamp(_score, 0, 1);
            if(!Mathf.Approximately(_score ,1))
            {
                MinusOperateScoreOfStepByRatio(1 - _score, "数据虫洞自动按规则计算赋值扣分。");
            }
        }
        public override void LockStep()
        {
            base.LockStep();
            if (targetWormholeGameObjects != null)
            {
                for (int i = 0, length = targetWormholeGameObjects.Length; i < length; i++)
                {
                    // Hides every listed interaction object so the step cannot be driven while it
                    // is locked.
                    targetWormholeGameObjects[i].SetActive(false);
                }
            }
        }
        public override void UnlockStep()
        {
            base.UnlockStep();
            if (targetWormholeGameObjects != null)
            {
                for (int i = 0, length = targetWormholeGameObjects.Length; i < length; i++)
                {
                    targetWormholeGameObjects[i].SetActive(true);
                }
            }
        }
    }

}
