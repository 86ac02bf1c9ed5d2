/*
 * Lets the user drag an object with the hand ray along a set of path colliders, and completes the
 * step only when every collider has been touched and the release is judged on the path. The press
 * records the grab depth and shows an optional trail. Each held frame eases the object toward the
 * ray's hit point while the ray is over a path collider, marking that collider as visited. Off the
 * path, the drag is either aborted or the object follows the ray at the last depth. On release,
 * JudgeSpecialCondition docks or hides the object, or deducts score and drops it; auto execution
 * tweens through the colliders instead.
 */
using System.Collections;
using DG.Tweening;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 可拖动的按照约定路径进行操作的可拖动的触发器。
    /// </summary>
    public class CommonHoldableTriggerForPath : CommonHoldableTrigger
    {
        /// <summary>
        /// An array with no colliders can never be finished, since IsFinishingDefinedPath returns
        /// false for it.
        /// </summary>
        [Header("目标碰撞体序列，按顺序碰撞完所有指定的碰撞体即判定为成功")] 
        public Collider[] pathColliders;

        /// <summary>
        /// 对应碰撞体数组中的碰撞体，用于标记是否被飞扳机经过。
        /// </summary>
        private bool[] overTargetColliders;

        /// <summary>
        /// 拖动完成路径并到达均点且释放时，是否要求此物体的位置恢复到某个引用的物体。
        /// </summary>
        [Header("路径全部掠过后，是否停留在某个参考物体的位置上，为空则本物体消失")]
        public Transform targetPoseRefTran;

        [Header("是否要求拖拽过程中始终严格限制在目标碰撞体范围内，true则任意时刻脱离targetColliders就中止拖动，false的话只要碰过即可，不管中间过程")]
        public bool overSeriously;
        [Header("没有严格在碰撞体范围内造成错误时的提示信息,置空则程序自行提示")]
        public string wrongMsgNotOverSeriously="";
        [Header("是否严格要求在路径最末端的碰撞体上松开手，true的话不在最末碰撞体松手都算失败")]
        public bool releaseAtEndSeriously;
        [Header("没有严格在最末端碰撞体上松开手所造成错误时的提示信息,置空则程序自行提示")]
        public string wrongMsgNotReleaseAtEnd = "";
        /// <summary>
        /// 按下时触发交互时的射线距离，跟随射线到触发器的位置来移动。
        /// </summary>
        private float distanceWnFuncBtnDown;
        /// <summary>
        /// 避免刚启动时脱离路径造成bug。
        /// </summary>
        private bool overSelf;

        [Header("路径拖尾材质")]
        public Material pathTrailMaterial;
        /// <summary>
        /// Added on the first drag that has a material and reused afterwards; later drags only
        /// re-enable it and assign the material again.
        /// </summary>
        private TrailRenderer trailRender;
        /// <summary>
        /// End width is half of this, and the trail fades to transparent over 2 seconds.
        /// </summary>
        public float trailWidth=0.2f;

        [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空")]
        public CommonBoolDatum triggerDatum;


        protected override void Awake()
        {
            base.Awake();

            // Sized from pathColliders in Awake, because both arrays are walked with the same
            // index.
            overTargetColliders =new bool[pathColliders.Length];
        }




        protected override void OnStartDraggingTrigger(Hand hand)
        {
            IgnoreCols();
            base.OnStartDraggingTrigger(hand);

            // The object's distance in front of the ray root along its local z, for example 1.5
            // when it sits 1.5 units ahead.
            distanceWnFuncBtnDown = hand.myRayRootTran.InverseTransformPoint(transform.position).z;

            if (pathTrailMaterial != null)
            {
                if (trailRender == null)
                {
                    trailRender = gameObject.AddComponent<TrailRenderer>();
                    trailRender.startWidth = trailWidth;
                    trailRender.endWidth = trailWidth / 2;
                    trailRender.endColor=new Color(0,0,0,0);
                    trailRender.time = 2;
                    
                }
                trailRender.enabled = true;
                trailRender.material = pathTrailMaterial;
            }

            // Gives the first held frame a pass: if the ray isn't over a path collider yet, that
            // frame neither aborts the drag nor moves the object.
            overSelf = true;
        }
        protected override void OnHoldingTrigger(Hand hand)
        {
            //若攫取该物体的射线覆盖于碰撞体之上，正常移动，否则就中止扳机，并立刻返回到初始位置
            if (IsOverDefinedPath(hand))
            {
                // Lerp factor Time.deltaTime*10: at 60 fps this covers about 0.17 of the remaining
                // gap per frame, so the object eases toward the hit point rather than jumping.
                transform.position = Vector3.Lerp(transform.position, hand.HitInfo.point, Time.deltaTime * 10);
                
                // Kept current so that an off-path frame holds the object at this depth rather
                // than the depth from the press.
                distanceWnFuncBtnDown = hand.myRayRootTran.InverseTransformPoint(transform.position).z;
            }
            else if (!overSelf)
            {
                if (overSeriously)
                {
                    // The else pairs with the inner if, so without a target step the tip appears
                    // only when curHand is set. UnholdMe runs in every strict off-path case.
                    if(curHand!=null)
                        if (targetStep!=null)
                            targetStep.MinusOperateScoreOfStepByRatio(0.25f, wrongMsgNotOverSeriously!=""?wrongMsgNotOverSeriously: "超出要求的路径范围，扣除本步骤四分之一的分数");
                        else
                            TipsWinManager.Instance?.ShowTips("超出要求的路径范围,触发器回到了原位。");

                    UnholdMe();
                }
                else
                {
                    // Lenient mode: the object follows the ray at the stored depth, so leaving the
                    // path is allowed and only the visited flags count at the end.
                    Vector3 tagPos = hand.GetPoint(distanceWnFuncBtnDown);
                    transform.position = Vector3.Lerp(transform.position, tagPos, Time.deltaTime * 10);
                }

            }

            overSelf = false;
        }

        private bool IsOverDefinedPath(Hand _hand)
        {
            // True only while the ray hits one of the path colliders; each match also sets the
            // flag at that collider's index.
            if (_hand.hittingObj)
            {
                for (int i = 0, length = pathColliders.Length; i < length; i++)
                    if (_hand.HitInfo.collider == pathColliders[i])
                    {
                        overTargetColliders[i] = true;
                        return true;
                    }
                return false;
            }
            return false;
        }

        protected override void OnEndDrag(Hand hand)
        {
            
            // Colliders are restored before the base release handling and the trigger execution
            // run.
            ActiveCols();
            base.OnEndDrag(hand);
            
            ExecuteTrigger(hand);

            
        }
        protected override bool JudgeSpecialCondition(Hand hand)
        {
            if (!base.JudgeSpecialCondition(hand))
                return false;
            else if (IsFinishingDefinedPath(hand))
            {
                // On success the object is docked under targetPoseRefTran with zero local position
                // and rotation, or hidden when no reference is set.
                if (targetPoseRefTran != null)
                {
                    transform.SetParent(targetPoseRefTran);
                    transform.localPosition = Vector3.zero;
                    transform.localEulerAngles = Vector3.zero;
                }
                else
                    HideBody();

                return true;
            }
            else
            {
                // A release that fails the path check deducts half the step score, or shows a tip
                // when there is no target step; then the object is dropped.
                if (targetStep != null)
                    targetStep.MinusOperateScoreOfStepByRatio(0.5f, wrongMsgNotReleaseAtEnd != "" ? wrongMsgNotReleaseAtEnd : "该位置不是该物体的目标终点位置，扣除本步骤一半分数。");
                else
                    TipsWinManager.Instance?.ShowTips("该位置不是该物体的目标终点位置，物体回到原位了。");
            }
            // Reached only after a failed path check; a failed base check returns earlier without
            // releasing the hold.
            UnholdMe();
            return false;
        }

        /// <summary>
        /// 结束拖动如果在按要求的路径经过的碰撞体范围内则为true。
        /// </summary>
        /// <param name="_hand"></param>
        /// <returns></returns>
        private bool IsFinishingDefinedPath(Hand _hand)
        {

            if (_hand.hittingObj)
            {
                //如果路径经过的物体是空的，说明传参出错，返回否定。
                if (pathColliders.Length == 0)
                    return false;
                //若路径上某个碰撞体没被扳机的射线掠过，就不算。
                for (int i = 0, length = overTargetColliders.Length; i < length; i++)
                {
                    if (!overTargetColliders[i])
                        return false;
                }

                ///如果开启了最末碰撞体的超级检测，则进入此逻辑。
                if (releaseAtEndSeriously)
                {
                    // With strict release, the last collider in the array must be under the ray.
                    // For example, with three colliders, releasing over the second fails even
                    // after all three were touched.
                    return _hand.HitInfo.collider == pathColliders[pathColliders.Length - 1];
                }
                else
                    return true;
            }
            return false;
        }

        protected override void OnExecuteTrigger()
        {
			base.OnExecuteTrigger();

			// The bool datum is set straight to its right value; no wrong-value penalty is applied
			// in this class.
			if (triggerDatum != null&&!triggered)
			{
				triggerDatum.SetRightValue();
			}
		}
		protected override void OnAutoExecute()
        {
            // Starts the tweened walk. The coroutine runs over later frames, so the datum below is
            // set before the movement ends.
            StartCoroutine(AutoMoveAlongColPath());
                
                Debug.Log("待实现");

            if (triggerDatum != null && !triggered)
            {
                triggerDatum.SetRightValue();
            }
        }

        IEnumerator AutoMoveAlongColPath()
        {
            // Walks the path the learner has to drag along, collider by collider.
            for (int i = 0, length = pathColliders.Length; i < length; i++)
            {
                // Each tween lasts 0.5 s and the wait matches it, so the moves run one after
                // another: three colliders take 1.5 s before docking.
                transform.DOMove(pathColliders[i].transform.position, 0.5f);
                yield return new WaitForSeconds(0.5f);
            }

            // Ends the same way as a successful manual drag: docks at targetPoseRefTran over 1 s,
            // or hides the object.
            if (targetPoseRefTran != null)
            {
                transform.SetParent(targetPoseRefTran);
                transform.DOLocalMove(Vector3.zero,1);
                transform.DOLocalRotate(Vector3.zero,1);
            }
            else
            {
                HideBody();
            }
        }
        
    }
}
