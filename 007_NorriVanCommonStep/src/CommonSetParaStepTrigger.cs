/*
 * Step trigger for choosing one of several preset parameter options. An option's release calls
 * Choose, which highlights that option and asks for confirmation. Confirming runs ExecuteTrigger,
 * which stores the chosen option's index in triggerDatum and stops the options from taking clicks.
 * Automatic execution stores option 0.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    public class CommonSetParaStepTrigger : CommonStepTrigger
    {

        [Header("参数设置选项列表")]
        public CommonSetParaStepTriggerOption[] options = null;


        [Header("参数选择后所选数据的存储点,整型，0、1、2……分别对应不一样的预置参数项")]
        public CommonIntDatum triggerDatum = null;

        /// <summary>
        /// Index in options of the last chosen option. It keeps its previous value if Choose is
        /// passed an option that is not in the array.
        /// </summary>
        int sltNum = 0;  //选项编号

        protected override void Awake()
        {
            base.Awake();
            if (options == null)
            {
                options = GetComponentsInChildren<CommonSetParaStepTriggerOption>();
            }

            if (options != null)
            {
                foreach (var option in options)
                {
                    option.mySetParaTrigger = this;
                }
            }
        }
        /// <summary>
        /// Marks the chosen option and clears the highlight on all others, so only one stays
        /// selected. Cancelling the message leaves the choice open for another pick.
        /// </summary>
        internal void Choose(Hand _hand, CommonSetParaStepTriggerOption _option)
        {
            for (int i = 0, len = options.Length; i < len; i++)
            {
                if (options[i] == _option)
                {
                    sltNum = i;

                    _option.isSelected = true;
                }
                else
                {
                    options[i].ClearHighLighter();
                }
            }
            MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新选择。", "确定", () =>
            {
                ExecuteTrigger(_hand);
                SetTriggerActive(allwaysActive); //是否需要永远激活
            });
        }

        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            if (triggerDatum != null && !this.triggered)
            {
                // Stores the index as text; for example, the third option gives "2". This is
                // skipped once the trigger has been triggered.
                triggerDatum.SetValue(sltNum.ToString());
            }

            SetTriggerActive(allwaysActive); //是否需要永远激活

            //点击之后禁用掉
            foreach (var option in options)
            {
                // Disables the option colliders so the locked choice can no longer change.
                option.SetColliderActive(false);
            }

        }

        //如果步骤自动化执行时执行
        protected override void OnAutoExecute()
        {
            base.ShowHighlight(3, 1);
            if (triggerDatum != null && !this.triggered)
            {
                // Automatic execution always picks the first option.
                triggerDatum.SetValue(0.ToString());
            }
        }
    }

}
