/*
 * A clickable actor that asks the platform to open another resource link. Releasing the function
 * button calls Load, which first checks that the component is enabled. When SetTargetStep has
 * attached a tutorial step, Load requires that step to be active, then opens the link and advances
 * the step. OpenSrc resolves relative links against urlPrefix, and the IStepDriver members let the
 * step system auto-run, highlight, test and enable this trigger.
 */
using UnityEngine;

namespace GeneralCtrller
{
    /// <summary>
    /// 资源链接触发物体，点击后交由平台打开另一个平台资源（.cuss、.gtf为场景跳转）
    /// </summary>
    [DisallowMultipleComponent]
    public class GeneralSourceActor : Actor, IStepDriver
    {
        /// <summary>
        /// 标记是否显示在UI列表里，打勾即要求显示
        /// </summary>
        [Header("标记是否显示在UI列表里，打勾即要求显示")]
        public bool showUIInViewList = true;

        /// <summary>
        /// 要打开的资源链接
        /// </summary>
        [Header("要打开的资源链接")]
        public string srcUrl;

        /// <summary>
        /// 所在资源包的目录（资源根物体 SetSrcUrl 时设置），相对的资源链接相对于它打开
        /// </summary>
        [HideInInspector]
        public string urlPrefix = "";

        /// <summary>
        /// 物体引导关联的步骤接口，用于交互式教程
        /// </summary>
        IStep step;

        /// <summary>
        /// 点击触发器
        /// </summary>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            Load();
        }

        /// <summary>
        /// 打开链接的资源，其他时候需要执行该操作时也可以调用该函数
        /// </summary>
        public void Load()
        {
            if (!enabled) return;
            if (step != null)
            {
                if (!step.IsActive)
                {
                    // An inactive step blocks the open entirely and only reports the error.
                    step.ShowUnactiveError();
                    return;
                }
                OpenSrc();
                // The step is advanced only after the open request has been issued.
                step.DriveStep();
            }
            else
            {
                OpenSrc();
            }
        }

        private void OpenSrc()
        {
            // Links that contain ':' (a scheme or drive letter) or start with [ISVR] are passed as
            // they are. Others are joined to urlPrefix, e.g. prefix 'pkg' and 'a.cuss' become
            // 'pkg/a.cuss' with the platform's separator. An empty prefix leaves srcUrl unchanged.
            if (CtrllerManager.instance.LoadSourceActionByUrlName != null)
                CtrllerManager.instance.LoadSourceActionByUrlName(actorName, srcUrl.Contains(":") || srcUrl.StartsWith("[ISVR]") ? srcUrl : System.IO.Path.Combine(urlPrefix, srcUrl), "", null, null);
            else
                Debug.Log("平台加载资源：" + srcUrl);
        }

        #region IStepDriver Memebers IStepDriver接口成员

        public GameObject MyGameObject
        {
            get => this.gameObject;
        }

        public void AutoExecute(GameObject stepGObj)
        {
            if (step != null && step.IsActive)
            {
                Load();
            }
        }

        public void ShowTips()
        {
            ShowHighlight(3, 3);
        }

        public bool IsInteractable()
        {
            foreach (Collider collider in colliders)
            {
                // Layer 2 is Unity's built-in Ignore Raycast layer, so a collider on it does not
                // count as clickable. With no colliders at all the result is false.
                if (collider.enabled && collider.gameObject.activeInHierarchy && collider.gameObject.layer != 2)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetTargetStep(GameObject _stepGObj)
        {
            // GetComponent returns null when the object has no IStep, which puts Load back on the
            // path without a step.
            step = _stepGObj.GetComponent<IStep>();
        }

        public void SetTriggerActive(bool v)
        {
            SetColliderActive(v);
        }

        #endregion
    }
}
