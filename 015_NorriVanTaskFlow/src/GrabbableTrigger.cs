/*
 * Lets the user pick an object up with the hand's function button, carry it, and drop it onto a
 * target place hit by the ray. A press and release on the object, or ShowBody, calls GrabMe, which
 * calls IgnoreCols, attaches the object to the hand and sets the stage to IsGrabbing. Update runs
 * a state machine on myGrabStage. While grabbing, it snaps to free places under the ray, follows
 * the hand otherwise, places the object on button release through WorkAtTarget, and returns it
 * with UngrabMe on the menu button. After placement it waits for the response behaviour and then
 * applies grabStatusAfterWorking. Occupancy lives in each place's hasBeenTriggered flag.
 */
using GeneralCtrller;
using GeneralBehaviour;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 物体被射线穿透，并且手柄按住触发键不放则物体被拿起，跟随射线运动
    /// 当被拿起后，发生的一切碰撞和覆盖关系，以及时间接近手柄按键后被拖动物体而非碰撞体被穿透物体的时候物体是否回到原来的位置功能，该脚本没有解决
    /// </summary>
    public class GrabbableTrigger : OperableTrigger
    {
        /// <summary>
        /// Only the Initial and InScene stages accept a new grab. UngrabMe always resets the stage
        /// to Initial, and WorkAtTarget and OnAutoExecute set PlacingTarget.
        /// </summary>
        GrabableStage myGrabStage = GrabableStage.Initial;
        [Header("GrabbableTrigger专有属性区")]
        [Space(10)]
        public GrabbableTriggerTargetPlace[] targetPlaces;
        [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空，一般为TaskBoolDatum")]
        public TaskDatum myTaskDatum;
        /// <summary>
        /// Read once the response behaviour has finished. Initial and InScene both return the
        /// object. IsGrabbing grabs it again while a free place remains. PlacingTarget leaves it in
        /// place.
        /// </summary>
        [Tooltip("标记Grab物体在触发执行完以后，要保持什么状态——回到初始状态，回到场景中的原位置，一直处于工作态（如，放置不动），重新处于鼠标跟随状态")]
        public GrabableStage grabStatusAfterWorking;
        /// <summary>
        /// Set on a qualifying release or in ShowBody, and cleared by UngrabMe. Update does nothing
        /// in IsGrabbing while it is null.
        /// </summary>
        protected Hand curHand;
        /// <summary>
        /// Captured in Awake. OnAutoExecute writes it back to every transform in trans.
        /// </summary>
        int oriLayerNum;            // 初始的遮罩层数，含义：改变遮罩层是为了拿取的时候不被瘦削
        /// <summary>
        /// The forward offset, in ray-root local space, at which a grabbed object is placed in
        /// rocker modes.
        /// </summary>
        const float height = 0.08f;
        /// <summary>
        /// Stays 1 until a rocker-mode grab computes it. It is passed to curHand.Grabing on every
        /// follow frame.
        /// </summary>
        private float grabScaleRatio = 1f;
        /// <summary>
        /// A release only counts when the press was also routed to this trigger. The flag is
        /// cleared on every release, whatever the outcome.
        /// </summary>
        bool funcDownAtMe;          // 在触发器上按功能键
        Vector3 grabbingScaleFactor;
        /// <summary>
        /// Collected once in Awake and includes this transform itself. Children added later are not
        /// in the array.
        /// </summary>
        Transform[] trans;

        protected override void Awake()
        {
            base.Awake();
            trans = transform.GetComponentsInChildren<Transform>();
            oriLayerNum = gameObject.layer;
        }

        public override void DoWnFuncBtnDn(Hand hand)
        {
            base.DoWnFuncBtnDn(hand);
            funcDownAtMe = true;
        }

        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            if (funcDownAtMe)
            {
                // Outside its target steps the release grabs nothing and gives a tip and an error
                // sound instead.
                if (IsInTargetStep())
                {
                    curHand = hand;
                    // A release while the object is already held or placed only updates curHand.
                    if (myGrabStage == GrabableStage.Initial || myGrabStage == GrabableStage.InScene)   //只有初始位置才可以拿起
                    {
                        GrabMe(hand);
                    }
                }
                else 
                {
                    TipsWinManager.Instance?.ShowTips("该步骤不需要抓取该部件", 3);
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    Debug.Log("该步骤不需要抓取该部件:"+transform.name);
                }
            }
            funcDownAtMe = false;
        }

        /// <summary>
        /// Grabs with the main hand directly, without the step check or button press that
        /// DoWnFuncBtnUp requires.
        /// </summary>
        public override void ShowBody()
        {
            base.ShowBody();
            curHand = CtrllerManager.instance.myCtrller.mainHand;
            if (myGrabStage == GrabableStage.Initial || myGrabStage == GrabableStage.InScene)   //只有初始位置才可以拿起
            {
                GrabMe(curHand);
            }
        }

        protected override void Update()
        {
            base.Update();
            switch (myGrabStage)
            {
                case GrabableStage.Initial:
                    break;
                case GrabableStage.InScene:
                    break;
                case GrabableStage.IsGrabbing:          // 此时执行层级——跟随手柄
                    if (curHand != null)
                    {
                        // Releasing the function button ends the carry. A taken place, the wrong
                        // step or a non-target collider only logs, the stage stays IsGrabbing, and
                        // the object remains held for another try.
                        if (curHand.IsFuncButtonUp())              // 若拿起工具时按键弹起——判定是否有合理工作点，有的话置于工作点，无的话回到当初拿起的位置
                        {
                            // With no places at all, the object goes straight back.
                            if (targetPlaces.Length == 0)              //目标数组长度0则原路返回
                            {
                                UngrabMe();
                            }
                            else
                            {
                                RaycastHit rayHit = curHand.HitInfo;
                                GrabbableTriggerTargetPlace reasonableTarget = JudgeTargetCanAttach(rayHit.collider);  //检查是否命中合理目标
                                if (reasonableTarget != null)                                   // 碰到合理目标点的时候——执行对应的行为
                                {
                                    if (reasonableTarget.hasBeenTriggered == true)              //表明本位置已经被处理过——说明被其他物体占掉了
                                    {
                                        Debug.Log("此处已经被处理过了");
                                    }
                                    else
                                    {
                                        if (IsInTargetStep())
                                        {
                                            WorkAtTarget(reasonableTarget); // 置于工作位姿
                                        }
                                        else 
                                        {
                                            TipsWinManager.Instance?.ShowTips("该步骤不需要拖动该部件", 3);
                                            SoundManager.Instance?.PlaySimpleErrorAudioClip();
                                            Debug.Log("这个环节不应该做此操作！通知步骤管理员进行当前步骤的扣分");
                                        }                                        
                                    }
                                }
                                else
                                {
                                    Debug.Log("该物体不能作用在此处");
                                }
                            }
                        }
                        else if (curHand.IsMenuButtonUp())         // 按下取消键
                        {
                            UngrabMe();                             //取消操作只能在前期操作的时候可用，一旦置于工作点就无法打消置工作操作。
                        }
                        else                                        // 按键没弹起的话依然是
                        {
                            // While the button is held, hovering a free place snaps the object
                            // there. Moving the ray off it sends the next frame to FollowingHand,
                            // which puts the object back on the hand.
                            RaycastHit rayHit = curHand.HitInfo;
                            GrabbableTriggerTargetPlace reasonableTarget = JudgeTargetCanAttach(rayHit.collider);         //检查是否命中合理目标
                            if (reasonableTarget != null)                                   // 碰到合理目标点的时候——吸附
                            {
                                if (reasonableTarget.hasBeenTriggered == true)              //若本位置已经被置过，则不能吸附
                                {
                                    Debug.Log("此处已经被处理过了");
                                }
                                else
                                {
                                    if (IsInTargetStep())
                                    {
                                        // Reparenting to oriParent detaches the object from the
                                        // ray root, so the snapped pose does not move with the
                                        // hand. The place's own transform is used, not
                                        // targetPosTran.
                                        transform.SetParent(oriParent);
                                        transform.localScale = oriScale;
                                        transform.eulerAngles = reasonableTarget.transform.eulerAngles;
                                        transform.position = reasonableTarget.transform.position;
                                    }
                                    else 
                                    {
                                        TipsWinManager.Instance?.ShowTips("该步骤不需要拖动该部件", 3);
                                        SoundManager.Instance?.PlaySimpleErrorAudioClip();
                                        Debug.Log("这个环节不应该做此操作！通知步骤管理员进行当前步骤的扣分");
                                    }                                    
                                }
                            }
                            else                                                                    //碰到其他物体的时候——跟随手柄
                            {
                                FollowingHand();
                            }
                        }
                    }
                    break;
                case GrabableStage.PlacingTarget:           // 此时执行层级——工作，归零，
                    // With no response behaviour this is true at once. For the PlacingTarget
                    // choice, SetCurPoseToOriPose runs every frame the stage stays there.
                    if (ResponseBehaviourHaveFinished)
                    {
                        switch (grabStatusAfterWorking)
                        {
                            case GrabableStage.Initial:       // 若工作结束以后要回到最初始的位置
                                UngrabMe();
                                break;
                            case GrabableStage.InScene:       // 若工作结束以后要回到场景中的初始位置
                                UngrabMe();
                                break;
                            case GrabableStage.IsGrabbing:    // 若工作结束以后要回到手柄随动的状态
                                // For example, with three places of which the first two are taken,
                                // this returns 2 and the object is grabbed again for the last
                                // place.
                                int targetNotTigger = JudgeTargetHaveNotBeenTriggered();
                                if (targetNotTigger != -1)
                                {
                                    Debug.Log("当前触发器的还有第" + targetNotTigger + "个位置没有处理。");
                                    GrabMe(curHand);
                                }
                                else
                                {
                                    UngrabMe();
                                }
                                break;
                            case GrabableStage.PlacingTarget: // 若工作结束以后要保持工作状态
                                SetCurPoseToOriPose();
                                break;
                        }
                    }
                    break;
            }
        }

        // 跟随手柄做动作
        void FollowingHand()
        {
            // In rocker modes the mouse position is projected at depth 0.1 from the main camera
            // and stored relative to the ray root. This reads myCtrller.mInteractiveType, while
            // GrabMe reads CtrllerManager.instance.interactiveType.
            if (CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.Rocker ||               // in VR
                CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.VRRocker)               // in VR
            {
                transform.localPosition = curHand.myRayRootTran.InverseTransformPoint(curHand.MyCtrller.head.myMainCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.1f)));
            }
            myGrabStage = GrabableStage.IsGrabbing;
            // Sets the stage to IsGrabbing and hands the transform to curHand.Grabing on every
            // call.
            curHand.Grabing(transform, grabScaleRatio, 0.01f, 0.2f);
        }
        /// <summary>
        /// 拿起工具
        /// </summary>
        /// <param name="hand"></param>
        protected void GrabMe(Hand hand)
        {
            Debug.Log("拿起工具");
            IgnoreCols();                                           //忽略所有碰撞体
            // In rocker modes the ratio replaces localScale outright. Placement or return restores
            // it from oriScale.
            if (CtrllerManager.instance.interactiveType == InteractiveType.Rocker ||               // in VR
                CtrllerManager.instance.interactiveType == InteractiveType.VRRocker)               // in VR
            {
                grabScaleRatio = CtrllerUtility.GetScaleFactorInBounds(gameObject, 0.04f);
                grabbingScaleFactor = new Vector3(grabScaleRatio, grabScaleRatio, grabScaleRatio);
                transform.localScale = grabbingScaleFactor;
                // Position is set before SetParent, which keeps world position by default, so the
                // object ends up 0.08 ahead of the ray root and then moves with it.
                transform.position = hand.myRayRootTran.TransformPoint(new Vector3(0, 0, height));
                transform.SetParent(hand.myRayRootTran);
            }
            else
            {
                hand.AlignGameObjectAheadOfHand(gameObject, 0.25f, 0.025f);                                   //如果没有第三维是按照射线所打到的地方以一定的距离显示
            }
            myGrabStage = GrabableStage.IsGrabbing;
        }

        /// <summary>
        /// 放置在工作点，对应物联网上拖动到合理的部件位置
        /// </summary>
        /// <param name="_targetPlace"></param>
        protected virtual void WorkAtTarget(GrabbableTriggerTargetPlace _targetPlace)
        {
            // The object's colliders are restored before the pose changes.
            ActiveCols();                                           //模型能被射线的碰撞体碰到，否则无法操作
            if (_targetPlace.setParentAfterPlacing)
            {
                transform.SetParent(_targetPlace.targetPosTran);
            }
            else
            {
                transform.SetParent(oriParent);
            }
            transform.localScale = oriScale;
            transform.eulerAngles = _targetPlace.transform.eulerAngles;  //姿态调整到目标姿态
            transform.position = _targetPlace.transform.position;        //位置调整到目标位置
            _targetPlace.hasBeenTriggered = true;                        //标定目标步骤已经被处理过
            // The stage must be PlacingTarget before ExecuteTrigger, because OnExecuteTrigger
            // reads it to write "true". ExecuteTrigger also runs JudgeSpecialCondition, which
            // checks the step again.
            myGrabStage = GrabableStage.PlacingTarget;
            ExecuteTrigger(curHand);
            Debug.Log("已放置");                        
        }
        /// <summary>
        /// Writes "true" when reached from placement and "false" from any other stage.
        /// </summary>
        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            if (myTaskDatum != null)
            {
                if (myGrabStage == GrabableStage.PlacingTarget)                           // 工作在工作点，状态置为true 
                {
                    myTaskDatum.SetValue("true");   //实验数据设值为true
                }
                else                                                        // 反之是false
                {
                    myTaskDatum.SetValue("false");
                }
            }
        }

        /// <summary>
        /// Unlike WorkAtTarget, this always parents to oriParent, applies the pose without
        /// tweening, and does not call ExecuteTrigger. Only the first free place is used, and the
        /// datum gets its right value on every auto-execution.
        /// </summary>
        protected override void OnAutoExecute()
        {
            for (int i = 0, length = targetPlaces.Length; i < length; i++)
            {
                if (targetPlaces[i].hasBeenTriggered == false)              //表明本位置还没有被处理过
                {
                    for (int j = 0; j < trans.Length; j++)                  //射线碰撞物体的遮罩层还原，自动执行的时候无需拿着东西，只是为了展示
                    {
                        trans[j].gameObject.layer = oriLayerNum;
                    }
                    transform.SetParent(oriParent);                         //设置父物体为最开始的父物体
                    transform.localScale = oriScale;
                    transform.eulerAngles = targetPlaces[i].transform.eulerAngles;             //姿态调整到合理姿态
                    transform.position = targetPlaces[i].transform.position;                   //位置调整到合理位置
                    targetPlaces[i].hasBeenTriggered = true;                //标定合理目标已经被处理过
                    myGrabStage = GrabableStage.PlacingTarget;

                    if (myTaskDatum != null)
                    {
                        myTaskDatum.SetRightValue();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Clearing curHand also stops the IsGrabbing branch of Update until a new grab sets a
        /// hand.
        /// </summary>
        protected void UngrabMe()                                                       // 回到初始状态
        {
            BackToOri(false);                                                           //丢失拖放主体，但保持与射线交互的能力
            curHand = null;
            myGrabStage = GrabableStage.Initial;
            Debug.Log("工具回到原位");
            
        }

        /// <summary>
        /// 碰到合理目标需要做的措施
        /// 如果当前碰撞体是目标点的其中之一，则返回为targetplace
        /// 如果当前碰撞体不是拖放组件目标点的话，则返回null
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        GrabbableTriggerTargetPlace JudgeTargetCanAttach(Collider col) 
        {
            // Scans places in array order, so the first place listing the collider wins.
            for (int i = 0, length = targetPlaces.Length; i < length; i++)
            {
                for (int j = 0, length2 = targetPlaces[i].colliders.Length; j < length2; j++)
                {
                    if (col == targetPlaces[i].colliders[j])
                    {
                        Debug.Log(col.name + "——此处属于本物体的目标工作位置");
                        return targetPlaces[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 判定目标对象里面是否存在未触发的部分，即遍历targetPlaces，判定hasBeenTriggered是否为false
        /// </summary>
        /// <returns></returns>
        int JudgeTargetHaveNotBeenTriggered()
        {
            // Returns the index of the first free place, or -1 when all are taken or there are no
            // places.
            for (int i = 0, length = targetPlaces.Length; i < length; i++)
            {
                if (!targetPlaces[i].hasBeenTriggered)
                {
                    return i;
                }
            }
            return -1;
        }


        public void ChangeTargetPlaces(Transform _targetPlaceTransform)
        {
            // Replaces the array with every place component on the transform and its active
            // descendants. Each place keeps its current flag.
            targetPlaces = _targetPlaceTransform.GetComponentsInChildren<GrabbableTriggerTargetPlace>();
        }
    }
}
