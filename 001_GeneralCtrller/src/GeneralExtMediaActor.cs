/*
 * Base class for actors that open attached media through the platform when clicked, or when
 * auto-executed by a tutorial step. Subclasses implement SetClickAction to build clickAction, and
 * Start calls it after the Actor base has started. Load runs clickEvent, then the media request in
 * clickAction, then aims the head at the trigger camera and drives the linked step, all gated on
 * that step being active. Hover and exit raise their UnityEvents, and the IStepDriver members
 * report interactability and link the step.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace GeneralCtrller
{
    /// <summary>
    /// 附加媒体触发物体的基类，点击后交由平台加载附加媒体
    /// </summary>
    public abstract class GeneralExtMediaActor:Actor,IStepDriver
    {

        /// <summary>
        /// 标记是否显示在UI列表里，打勾即要求显示
        /// </summary>
        [Header("标记是否显示在UI列表里，打勾即要求显示")]
        public bool showUIInViewList = true;

        /// <summary>
        /// 触发器感应到手柄进入后指定要执行的操作
        /// </summary>
        [Header("鼠标或射线进入该物体的时候执行的行为")]
        public UnityEvent enterEvent;
 

        /// <summary>
        /// 触发后的摄像机机位
        /// </summary>
        [Header("点击时摄像机的位置及摄像机目标点位置")]
        public Camera triggerCam;

        /// <summary>
        /// 触发后的摄像机目标点
        /// </summary>
        Transform triggerCamTarget;

        /// <summary>
        /// 需要教程物体被激活的情况下用户点击操作后要执行的事件
        /// </summary>
        public UnityEvent clickEvent;

        /// <summary>
        /// 附加媒体的具体执行事件
        /// </summary>
        protected Action clickAction;

        /// <summary>
        /// 关闭附加媒体的时候要执行的事件
        /// </summary>
        [Header("附加媒体关闭后自动执行的事件")]
        public UnityEvent closeExtMediaEvent;
  
        /// <summary>
        /// 触发器感应到手柄离开后指定要执行的操作
        /// </summary>
        [Header("鼠标或射线离开该物体的时候执行的行为")]
        public UnityEvent exitEvent;


        /// <summary>
        /// 物体引导关联的步骤引导的步骤接口，用于交互式教程
        /// </summary>
        IStep step;


        /// <summary>
        /// Must assign clickAction. The base Start calls it once, after base.Start.
        /// </summary>
        protected abstract void SetClickAction();


        protected override void Awake()
        {
            base.Awake();

            //若没指定动作执行时摄像机的位置，那么默认为其父物体，若指定了则按指定的摄像机，默认第一个相机为触发摄像机
            if (null == triggerCam)
            {
                triggerCam = CtrllerUtility.ParsePreCam(transform);
            }
            //由于场景中摄像机及其子物体不得包含音频监听器，所以需要VIU这样做
            else if (triggerCam.GetComponent<AudioListener>() != null)
            {
                // Only an assigned camera loses its AudioListener; a parsed one is left unchanged.
                Destroy(triggerCam.GetComponent<AudioListener>());
            }

            //定义摄像机的对焦目标,本程序中摄像机都是对这一段平面对焦,防摄像机引导手对触发物体
            if (triggerCamTarget == null && null != triggerCam)
            {
                triggerCamTarget = CtrllerUtility.ParsePreCamTarget(triggerCam, 1);
            }
   
        }

        protected override void Start()
        {
            // clickAction is null until this line runs. A Load before Start fires clickEvent and
            // aligns the camera but requests no media.
            base.Start();

            //设置点击时的处理方式
            SetClickAction();


        }


        #region Tracker Handling 手柄上Tracker的状态处理

        /// <summary>
        /// 射线第一次击中触发器
        /// </summary>
        public override void DoWnHandEnter(Hand hand)
        {
            base.DoWnHandEnter(hand);

            enterEvent?.Invoke();

        }

        /// <summary>
        /// 射线离开触发器
        /// </summary>
        public override void DoWnHandExit(Hand hand)
        {
            base.DoWnHandExit(hand);

            exitEvent?.Invoke();
        }

        /// <summary>
        /// 点击触发器
        /// </summary>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);


            // A click loads media through the same path that AutoExecute uses.
            Load();
        }

        /// <summary>
        /// 加载附加媒体，同时其他时候需要执行该操作时也可以调用该函数
        /// </summary>
        public virtual void Load()
        {
            //触发后的机位调整及触发时的触发事件执行
            //触发后的镜头显示在物体上

            //若存在关联的步骤则通知该步骤若该触发物体已点击
            if (step != null)
            {
                //若该步骤是正激活的步骤才能操作，非激活的步骤就不能操作，执行激活时的操作
                if (step.IsActive)
                {
                    // Order: the Inspector event runs first, then the media request, then the
                    // camera move, and finally the step advances. An inactive step gets none of
                    // these, only its error message.
                    clickEvent?.Invoke();
                    clickAction?.Invoke();

                    if (triggerCam != null)
                    {
                        CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(triggerCam, triggerCamTarget, null);
                    }

                    step.DriveStep();
                }
                else//非激活时显示出要求先激活的提示信息
                {
                    step.ShowUnactiveError();
                }
            }
            //若不存在关联步骤，则直接执行触发后的事件
            else
            {
                // With no step linked, the media opens on every click without any gating.
                clickEvent?.Invoke();
                clickAction?.Invoke();


                if (triggerCam != null)
                {
                    CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(triggerCam, triggerCamTarget, null);
                }
            }

        }


        #endregion


        #region IStepDriver Memebers IStepDriver接口成员

        public GameObject MyGameObject
        {
            get => this.gameObject;
        }

        public string MyTriggerName
        {
            get => actorName;
        }

        /// <summary>
        /// 当步骤的AutoMode字段设置为true时，步骤自动驱动时将会调用该函数依次完成某种行为的模拟
        /// <para>该函数中需要检测当对象处于AutoExecuted状态时才开始执行接下来的函数</para>
        /// </summary>
        public void AutoExecute(GameObject stepGObj)
        {
            // SetTargetStep must have linked a step before this is called, because step is read
            // without a null check.
            if (step.IsActive)
            {
                //正确的步骤触发之后的机位切换正常执行,层级顺序：必须先执行机位的切换，再执行步骤到下一步的驱动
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
                // Colliders on layer 2, Unity's built-in Ignore Raycast layer, do not make the
                // actor interactable. An empty collider set returns false.
                if (collider.enabled && collider.gameObject.activeInHierarchy && collider.gameObject.layer != 2)
                {
                    return true;
                }
            }
            return false;

        }

        public void SetTargetStep(GameObject _stepGObj)
        {
            // A target without an IStep component leaves step null, and Load then runs ungated.
            step = _stepGObj.GetComponent<IStep>();
        }

        /// <summary>
        /// 设置碰撞体是否可触发
        /// </summary>
        /// <param name="v"></param>
        public void SetTriggerActive(bool v)
        {
            SetColliderActive(v);
        }


        #endregion

    }////////////End Class/////////
}
