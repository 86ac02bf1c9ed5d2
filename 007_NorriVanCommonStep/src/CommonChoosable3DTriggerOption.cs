/*
 * One answer in the 3D choosing trigger, shown as a selectable actor holding a scaled copy of the
 * option's model. A press and a release of the function button on the same option toggle
 * IsSelected, and LateUpdate keeps the highlight matching the selection. ShowResult, called by the
 * trigger when grading, freezes the option. It colours the highlight by correctness and sets the
 * SelectWrongAnswer and UnselectRightAnswer flags that the trigger reads immediately afterwards.
 */
using DG.Tweening;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于三维选择触发器的具体每个选项的脚本
    /// </summary>
    public class CommonChoosable3DTriggerOption : Actor
    {
        /// <summary> 选项的文本组件 </summary>
        public TextMesh optionText;
        /// <summary> 选项的位置 </summary>
        public Transform optionTranRoot;
        /// <summary> 选项的模型 </summary>
        private Transform optionTran;
        /// <summary> 是否是正确答案 </summary>
        private bool isAnswer;
        /// <summary> 是否被选择 </summary>
        internal bool IsSelected { get; private set; } = false;
        /// <summary> 是否展示答案 </summary>
        private bool showResult = false;
        /// <summary> 当前按下按键的cube </summary>
        private bool funcBtnDownAtThis;
        /// <summary> 选择错误答案 </summary>
        internal bool SelectWrongAnswer { get; private set; } = false;
        /// <summary> 未选择的正确答案 </summary>
        internal bool UnselectRightAnswer { get; private set; } = false;
        /// <summary> 选择每个选项的相关信息 </summary>
        public Choosable3DTriggerOptionInfo optionInfo { get; protected set; }

        /// <summary>
        /// 初始化步骤
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Keeps actorName and the label in step: a non-empty actorName overrides the label,
            // otherwise a non-empty label becomes actorName. InitializeOption later replaces the
            // label with the option's text.
            if (actorName != "")
            {
                optionText.text = actorName;
            }
            else
            {
                if (optionText.text != "")
                {
                    actorName = optionText.text;
                }
            }
        }
        /// <summary>
        /// 开始步骤
        /// </summary>
        protected override void Start()
        {
            base.Start();

        }
        /// <summary>
        /// 初始化每个选项
        /// </summary>
        /// <param name="_option"></param>
        internal void InitializeOption(Choosable3DTriggerOptionInfo _option)
        {
            optionInfo = _option;
            optionText.text = optionInfo.optionText;

            //实例化对象
            optionTran = Instantiate(optionInfo.optionGameObject).transform;
            optionTran.SetParent(optionTranRoot);
            isAnswer = optionInfo.isAnswer;
            Bounds bounds = GeneralUtility.GetBounds(optionTran.gameObject);
            float maxScale = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            // The factor is 0.5 divided by the largest side of the bounds; for example, bounds of
            // 2 by 1 by 0.5 give 0.25.
            maxScale = 0.5f / maxScale;//将最大宽度缩小到固定比例
            Vector3 boundsOffset = bounds.center - optionTran.position;

            optionTran.localScale = Vector3.zero;
            optionTran.DOScale(new Vector3(maxScale, maxScale, maxScale), 0.5f);
            // The scale grows from zero to the factor over 0.5 seconds. The negated bounds-center
            // offset, scaled by the same factor, shifts the model so its visual center sits at
            // optionTranRoot.
            optionTran.localPosition = -boundsOffset * maxScale;
            // The configured rotation offset is added to the model's current local rotation.
            optionTran.localEulerAngles += optionInfo.optionObjRotOffset;
        }

        /// <summary>
        /// 展示结果
        /// </summary>
        internal void ShowResult()
        {
            // showResult is set first, so LateUpdate stops repainting the highlight and further
            // button presses are ignored.
            showResult = true;
            if (IsSelected == true)
            {
                if (isAnswer == true)
                {

                    highlighter.BackParameters.Color = GeneralCtrller.Actor.selectedBackColor;
                    highlighter.FrontParameters.Color = GeneralCtrller.Actor.selectedColor;
                    highlighter.enabled = true;
                }
                else
                {
                    Debug.Log(optionText + " 选项不是正确选项，但你做了选择。");

                    highlighter.BackParameters.Color = GeneralCtrller.Actor.errorHighlightBackColor;
                    highlighter.FrontParameters.Color = GeneralCtrller.Actor.errorHighlightColor;
                    highlighter.enabled = true;
                    SelectWrongAnswer = true;

                }
            }
            else
            {
                // An unselected correct option is highlighted yellow as a missed answer; an
                // unselected wrong option loses its highlight.
                if (isAnswer == true)
                {
                    Debug.Log(optionText + " 选项应该选择，但你没有选。");
                    highlighter.BackParameters.Color = GeneralCtrller.Actor.yellowHighlightBackColor;
                    highlighter.FrontParameters.Color = GeneralCtrller.Actor.yellowHighlightColor;
                    highlighter.enabled = true;
                    UnselectRightAnswer = true;
                }
                else
                {
                    highlighter.enabled = false;
                }
            }
        }
        /// <summary>
        /// 迭代事件
        /// </summary>
        protected override void Update()
        {
            base.Update();
        }

        private void LateUpdate()
        {
            // Once results are shown, the grading colours stay as ShowResult set them.
            if (showResult == true)
            {
                return;
            }
            if (IsSelected)
            {
                highlighter.BackParameters.Color = GeneralCtrller.Actor.selectedBackColor;
                highlighter.FrontParameters.Color = GeneralCtrller.Actor.selectedColor;
                highlighter.enabled = true;
            }
            else
            {
                highlighter.enabled = false;
            }

            //刷新了一圈这里了
            if (funcBtnDownAtThis)
            {
                // funcBtnDownAtThis is cleared on the frame the main hand reports a function
                // button release, so a press that began here cannot carry over to a later release.
                if (CtrllerManager.instance.myCtrller.mainHand.HandInput.funcBtnUp)
                {
                    funcBtnDownAtThis = false;
                }
            }
        }

        /// <summary>
        /// 按下功能键
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnFuncBtnDn(Hand hand)
        {
            base.DoWnFuncBtnDn(hand);
            if (showResult == true)
            {
                return;
            }
            // Records that the press began on this option; presses after grading are ignored.
            funcBtnDownAtThis = true;
        }

        /// <summary>
        /// 松开功能键
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            if (showResult == true)
            {
                return;
            }
            // The toggle happens only if the press also began on this option, so pressing
            // elsewhere and releasing here changes nothing.
            if (funcBtnDownAtThis)
            {
                IsSelected = !IsSelected;
            }
        }


    }
}
