/*
 * Lets a hand pick up a tool: releasing the button attaches a copy of the tool, or of
 * attachingBodyGameObject, to the hand along with a shared wand model, and can hide the original.
 * While held, Update resizes both copies by camera distance each frame and drops the tool when the
 * hand's menu button is released. Work and Finish let other code show the tool working and decide
 * whether it goes back, is destroyed or stays in hand. A preset camera index, set beforehand,
 * makes the next grab turn the head toward that camera after half a second. The wand and the
 * one-time tip flag are static, so all tools share them.
 */
using GeneralBehaviour;
using GeneralCtrller;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 实现抓取工具的交互机制及功能
    /// </summary>
    public class CommonTool : Actor
    {
        #region 关于 生命周期，与外界调用接口
        protected override void Awake()
        {
            base.Awake();

            // The wand is created once and reused by every tool; the null check also catches a
            // wand whose object Unity has already destroyed.
            if (!toolGrabWandLoaded || toolGrabWand == null)
            {
                toolGrabWandLoaded = true;
                toolGrabWand = Instantiate(Resources.Load<Transform>("CommonToolWand"));
                toolGrabWand.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 工具在手上的缩放比例，这个是通过包盒自动计算出来的
        /// </summary>
        private float scaleRatioInHand = 1;
        /// <summary>
        /// Set in AttachHand from the wand's bounds with a target size of 0.08 and reused by
        /// Update.
        /// </summary>
        private float scaleRatioOfWand = 1;
        /// <summary>
        /// -1 means no pending camera alignment; the index is reset to -1 after the alignment runs.
        /// </summary>
        private int willGetPreCamaraNumAfterGrabbing = -1;

        public override void DoWnHandEnter(Hand hand)
        {
            base.DoWnHandEnter(hand);
            enterEvent?.Invoke();
        }
        public override void DoWnHandExit(Hand hand)
        {
            base.DoWnHandExit(hand);
            exitEvent?.Invoke();
        }
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);

            if (IsExclusivenessRight(hand))
            {
                AttachHand(hand);
                // The flag is static, so the release tip appears once for all tools, not once per
                // tool.
                if (!showedUnattachTips)
                {
                    TipsWinManager.Instance?.ShowTips("已抓取。鼠标右键或手柄抓握键（中、无名指附近的键）可释放.");
                    showedUnattachTips = true;
                }
            }
            else
            {
                TipsWinManager.Instance.ShowTips("请先放下手中既有的工具再抓取该工具。鼠标右键或手柄抓握键（中、无名指附近的键）可释放.");
            }

            // The alignment only starts when the index is inside preCams and that camera exists.
            if (preCams != null && willGetPreCamaraNumAfterGrabbing >= 0 && willGetPreCamaraNumAfterGrabbing < preCams.Length && preCams[willGetPreCamaraNumAfterGrabbing] != null)
            {
                getPreCamRoutine = StartCoroutine(DelayToGetPreCamera());
            }
        }
        IEnumerator DelayToGetPreCamera()
        {
            // After half a second the preset camera is disabled and its target is found at the
            // current head-to-tool distance, using headRootTran when present and the head
            // transform otherwise. The head is aligned and the index cleared so it happens once.
            yield return new WaitForSeconds(.5f);
            preCams[willGetPreCamaraNumAfterGrabbing].enabled = false;
            Transform tranOfTarget;
            if (CtrllerManager.instance.myCtrller.head.headRootTran != null)
                tranOfTarget = CtrllerUtility.ParsePreCamTarget(preCams[willGetPreCamaraNumAfterGrabbing], Vector3.Distance(CtrllerManager.instance.myCtrller.head.headRootTran.position, transform.position));
            else
                tranOfTarget = CtrllerUtility.ParsePreCamTarget(preCams[willGetPreCamaraNumAfterGrabbing], Vector3.Distance(CtrllerManager.instance.myCtrller.head.transform.position, transform.position));
            CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCams[willGetPreCamaraNumAfterGrabbing], tranOfTarget);
            willGetPreCamaraNumAfterGrabbing = -1;
        }
        public void SetPreCamsNumAfterGrabbing(int i)
        {
            willGetPreCamaraNumAfterGrabbing = i;
        }
        protected override void Update()
        {
            if (curHand != null)
            {
                // Menu release drops the tool; the wand is hidden when no held copy remains.
                if (curHand.IsMenuButtonUp())
                {
                    UngrabTool();
                    if (attachingTran == null)
                    {
                        toolGrabWand.gameObject.SetActive(false);
                    }
                }
                else if (attachingTran != null)
                {
                    // The main camera's local z (absolute, capped at 0.5) maps to 0..0.2. At z =
                    // -0.25, scaleF is 0.1 and dis is 0.5, halving the tool scale and its 0.04
                    // offset; at 0.5 or beyond, dis is 1.
                    var scaleF = Mathf.Min(Mathf.Abs(CtrllerManager.instance.myCtrller.head.myMainCam.transform.localPosition.z), 0.5f) / 0.5f * 0.2f;
                    var dis = scaleF / 0.2f;
                    curHand.Grabing(attachingTran, scaleRatioInHand * dis, 0.04f * dis, scaleF);
                    curHand.Grabing(toolGrabWand, scaleRatioOfWand * dis, 0, scaleF);
                }
                else
                {
                    toolGrabWand.gameObject.SetActive(false);
                }
            }
        }
        #endregion

        #region 核心代码
        /// <summary>
        /// 判断排他性：手上已有工具时，若其中任一为排他性工具，则不允许抓取
        /// </summary>
        /// <param name="_hand"></param>
        /// <returns></returns>
        private bool IsExclusivenessRight(Hand _hand)
        {
            // Only another CommonTool in the hand can block a grab, and it blocks when either that
            // tool or this one is exclusive.
            if (_hand.curGrabActor != null && _hand.curGrabActor is CommonTool)
            {
                if ((_hand.curGrabActor as CommonTool).isExclusive)
                {
                    return false;
                }
                if (isExclusive)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 手柄抓取之后，需要把该物体当道表现端的手上去，这个方法就是这个功能
        /// </summary>
        /// <param name="_hand"></param>
        private void AttachHand(Hand _hand)
        {
            // Grabbing again with the same hand only shows a tip; if another hand holds the tool
            // it is released from that hand first.
            if (curHand == _hand)
            {
                TipsWinManager.Instance?.ShowTips("工具已在手上，不必重复拾取。");
                return;
            }

            if (curHand != null)
            {
                UngrabTool();
            }

            curHand = _hand;
            curHand.SetCurGrabActor(this);
            toolGrabWand.gameObject.SetActive(true);


            if (attachingBodyGameObject == null)
            {
                // The copy is the whole object minus this component and all colliders, so only the
                // visible model follows the hand.
                attachingTran = Instantiate(gameObject).transform;
                var tempTrigger = attachingTran.GetComponent<CommonTool>();
                if (tempTrigger != null)
                {
                    Destroy(tempTrigger);
                }
                Collider[] tempCols = attachingTran.GetComponentsInChildren<Collider>();
                foreach (var item in tempCols)
                {
                    if (item != null)
                    {
                        Destroy(item);
                    }
                }

                if (hideOriToolGameObjectAfterGrabbing)
                {
                    HideBody();
                }
            }
            else
            {
                // With a separate body, that body is copied and stripped of colliders instead; the
                // original body is hidden by deactivating it.
                attachingTran = Instantiate(attachingBodyGameObject).transform;
                Collider[] tempCols = attachingTran.GetComponentsInChildren<Collider>();
                foreach (var item in tempCols)
                {
                    if (item != null)
                    {
                        Destroy(item);
                    }
                }

                if (hideOriToolGameObjectAfterGrabbing)
                    attachingBodyGameObject.SetActive(false);
            }




            //根据手柄大小以动态调整不同手柄上的抓具和工具（有的手柄大，有的小，设置一个比较合适的看着舒服的）
            if (CtrllerManager.instance.interactiveType == InteractiveType.Mouse || CtrllerManager.instance.interactiveType == InteractiveType.VRBuildin)
            {
                attachingTran.transform.SetParent(curHand.myRayRootTran);
                attachingTran.localEulerAngles = attachingTranRotation;
                toolGrabWand.SetParent(curHand.myRayRootTran);


                var scaleF = Mathf.Min(Mathf.Abs(CtrllerManager.instance.myCtrller.head.myMainCam.transform.localPosition.z), 0.5f) / 0.5f * 0.2f; ;
                var dis = scaleF / 0.2f;
                scaleRatioInHand = CtrllerUtility.GetScaleFactorInBounds(attachingTran.gameObject, 0.03f);
                curHand.Grabing(attachingTran, scaleRatioInHand * dis, 0.04f * dis, scaleF);

                toolGrabWand.localScale = new Vector3(1, 1, 1);
                scaleRatioOfWand = CtrllerUtility.GetScaleFactorInBounds(toolGrabWand.gameObject, 0.08f);
                curHand.Grabing(toolGrabWand, scaleRatioOfWand * dis, 0, scaleF);
            }
            else
            {
                curHand.AlignGameObjectAheadOfHand(attachingTran.gameObject, 0.25f, 0.025f);
                attachingTran.localEulerAngles = attachingTranRotation;

                curHand.AlignGameObjectAheadOfHand(toolGrabWand.gameObject, 0.25f, 0);
            }

            pickedEvent?.Invoke();
        }
        /// <summary>
        /// 把物体从手里取走
        /// </summary>
        /// <param name="_hand"></param>
        private void UnattachHand(Hand _hand)
        {
            // Release works on curHand; the hand drops this actor before the reference is cleared.
            // The body is shown again, the copy destroyed, the wand hidden, and any pending camera
            // alignment stopped.
            curHand.UnsetCurGrabActor(this);
            curHand = null;


            if (hideOriToolGameObjectAfterGrabbing)
            {
                ShowBody();
            }
            if (attachingTran != null)
            {
                Destroy(attachingTran.gameObject);
            }
            attachingTran = null;
            toolGrabWand.gameObject.SetActive(false);

            if (getPreCamRoutine != null)
                StopCoroutine(getPreCamRoutine);
        }
        /// <summary>
        /// 在手上的工具工作中的表现
        /// </summary>
        internal void Work()
        {
            Debug.Log(actorName + "工具工作中");
            if (hideTool3DIconWhenWorking && toolGrabWand != null)
            {
                toolGrabWand.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// 工作结束，按照约定执行相应操作，取下，销毁或者留在手里
        /// </summary>
        internal void Finish()
        {
            // InHand falls to the default branch, so the tool stays held.
            switch (statusAfterUsing)
            {
                case CommonToolStatus.OriPose:
                    this.UngrabTool();
                    break;
                case CommonToolStatus.Destroy:
                    DestroyTool();
                    break;
                default:
                    break;
            }
        }
        public void UngrabTool()
        {
            this.UnattachHand(curHand);

            // UnattachHand has already shown the body when the hide flag is set; with a separate
            // body, that body is reactivated here.
            if (hideOriToolGameObjectAfterGrabbing)
            {
                if (attachingBodyGameObject == null)
                {
                    ShowBody();
                }
                else
                {
                    attachingBodyGameObject.SetActive(true);
                }
            }
        }
        public void DestroyTool()
        {
            this.UnattachHand(curHand);

            // Without a separate body the whole tool object is destroyed; otherwise only the body
            // is destroyed and this component stays.
            if (attachingBodyGameObject == null)
            {
                Destroy(this.gameObject);
            }
            else
            {
                Destroy(attachingBodyGameObject);
            }
        }
        #endregion

        #region core member
        /// <summary>
        /// 手柄使用的别抓取与持有的工具的 旋转度，位置不随手柄动，和手持姿态有关
        /// </summary>
        private static Transform toolGrabWand;
        private static bool toolGrabWandLoaded;

        [Header("鼠标或射线进入该物体的时候执行的行为")]
        public UnityEvent enterEvent;
        [Header("鼠标或射线离开该物体的时候执行的行为")]
        public UnityEvent exitEvent;

        private Coroutine getPreCamRoutine;
        internal Hand curHand { get; private set; }
        /// <summary>
        /// 		操作工具的第一次，显示提示
        /// </summary>
        public static bool showedUnattachTips = false;
        [Header("跟随手时显示的模型体，为空则默认脚本所在物体本身")]
        public GameObject attachingBodyGameObject;    //导出之后在inspecter面板上赋值，示教端自动克隆该实例
        /// <summary>
        /// The copy currently following the hand; null when the tool is not held.
        /// </summary>
        private Transform attachingTran;


        [Header("工具拾取后的旋转姿态,手柄的本地空间，无手柄在替身头部的本地空间")]
        public Vector3 attachingTranRotation;
        [Header("抓取后，原模型是否隐藏")]
        public bool hideOriToolGameObjectAfterGrabbing = true;

        [Header("用完以后的状态,OriPose归原位，Destroy销毁，InHand留在手里")]
        public CommonToolStatus statusAfterUsing = CommonToolStatus.OriPose;
        [Header("是否在工具工作的时候就隐藏手上的3D工具Icon")]
        public bool hideTool3DIconWhenWorking = false;
        [Header("标记该工具是否是排他性的，排他性意味着抓取它以后，别的都将不能再抓取")]
        public bool isExclusive;
        [Header("工具抓取后的预置机位,调用该脚本上的SetPreCamsNumAfterGrabbing方法设置值后，下一次抓取工具则会自动对齐到指定编号的预置机位处")]
        public Camera[] preCams;
        [Header("拾取的时候执行的事件")]
        public UnityEvent pickedEvent;
        #endregion
    }
}
