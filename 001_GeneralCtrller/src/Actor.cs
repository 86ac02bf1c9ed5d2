/*
 * Gives an interactive scene object a common base: an EPOOutline outline highlight, a recorded
 * original pose, and a way to switch its interaction off and on through its colliders. Awake
 * reuses or adds the Outlinable, covers the child renderers with it, starts it hidden, gathers the
 * colliders with their layers, and records the current local pose, so it must run before any pose
 * or collider call. Hand and button events arrive through virtual methods for subclasses to
 * override, and hovering shows the actor's name and a highlight. Touch interaction types disable
 * collision by moving colliders to layer 2; other types disable the Collider components, and both
 * paths then run the shared UI-updating callback.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EPOOutline;

namespace GeneralCtrller
{
    /* 挂在交互物体上，提供交互物体通用属性和方法，自动添加一个高亮层
    */
    [DisallowMultipleComponent]
    public class Actor : MonoBehaviour
    {
        protected EPOOutline.Outlinable highlighter;
        protected int highlighterColorType = 0;
        [Header("交互物体对应的碰撞体组，用于忽略碰撞暂停交互，一般不指定的话，脚本会默认到该组件的子物体中遍历")]
        public Collider[] colliders; //交互物体对应的碰撞体组，用于忽略碰撞暂停交互，一般不指定的话，脚本会默认到该组件的子物体中遍历
        /// <summary>
        /// Index i always matches colliders[i] as it was in Awake, and ActiveCols restores layers
        /// by that index, so the colliders array must not be replaced or reordered after Awake.
        /// </summary>
        int[] oriLayerNumOfColliders;//用于保存交互物体对应的碰撞体组的原始层级，在忽略碰撞时避免丢失原始层级
        public string actorName = "";//交互物体的名字，用于高亮提示显示
        protected Vector3 oriPos;
        protected Vector3 oriEulur;
        protected Vector3 oriScale;
        protected Transform oriParent;
        //侧刀瞬间同时触发射线中心选中的Actor的范围选取，需要将UI更新方法外包给这些Actor，以共享传递给这些Actor触发更新，避免类似单个Actor射线按钮后对被范围选择的Actor的UI更新无效
        protected Action uiUpdatingAction;

        /// <summary>
        /// These colours are static, so changing one affects every Actor the next time
        /// ShowHighlight picks that colour pair; the back colours are the front colour at 25%
        /// alpha.
        /// </summary>
        public static Color highlightColor = Color.white;
        public static Color highlightBackColor = new Color(1f, 1f, 1f, 0.25f);
        public static Color selectedColor = Color.green;
        public static Color selectedBackColor = new Color(0, 1, 0, 0.25f);
        public static Color errorHighlightColor = Color.red;
        public static Color errorHighlightBackColor = new Color(1, 0, 0, 0.25f);
        public static Color yellowHighlightColor = Color.yellow;
        public static Color yellowHighlightBackColor = new Color(1, 1, 0, 0.25f);

        /// <summary>
        /// Invoked from DoWnFuncBtnUp, so a subclass override that skips the base call also skips
        /// this callback.
        /// </summary>
        [HideInInspector]
        public Action trackingAction;
        /// <summary>
        /// Only this class and its subclasses can set this; nothing in this class sets or reads it.
        /// </summary>
        public bool pausingMouseRotViewWhenHolding { get; protected set; }

        protected virtual void Awake()
        {
            //初始化交互物体上添加高亮显示
            highlighter = gameObject.GetComponent<Outlinable>();
            //以防高亮组件丢失
            if (highlighter == null)
            {
                // A missing outline is added rather than treated as an error, so each Actor ends
                // up with exactly one Outlinable for the highlight methods to toggle.
                highlighter = gameObject.AddComponent<Outlinable>();
            }
            highlighter.RenderStyle = RenderStyle.FrontBack;
            // An exception while collecting child renderers is swallowed, so Awake still goes on
            // to set up the colours, colliders and pose; the outline may then cover fewer
            // renderers or none.
            try
            {
                highlighter.AddAllChildRenderersToRenderingList(RenderersAddingMode.All);
            }
            catch (Exception)
            {

            }
            highlighter.BackParameters.Color = highlightBackColor;
            highlighter.FrontParameters.Color = highlightColor;
            // The highlight starts off and is shown only by ShowHighlight, for example on hover
            // from DoWnHandEnter.
            highlighter.enabled = false;
            //获取交互物体内所有的碰撞体组
            if (colliders == null || colliders.Length == 0)
            {
                // Only an empty or unset inspector array is filled here. GetComponentsInChildren
                // without arguments skips inactive children, and includes a collider on this
                // object itself.
                colliders = GetComponentsInChildren<Collider>();
            }
            //记录每个碰撞体对应的层级
            oriLayerNumOfColliders = new int[colliders.Length];
            for (int i = 0, ni = oriLayerNumOfColliders.Length; i < ni; i++)
            {
                oriLayerNumOfColliders[i] = colliders[i].gameObject.layer;
            }
            //记录初始位姿
            SetCurPoseToOriPose();
        }

        /// <summary>
        /// Runs after every Awake, so a name given by SetName or in the inspector is kept and only
        /// an empty name falls back to the GameObject's name.
        /// </summary>
        protected virtual void Start()
        {
            if (actorName == "")
            {
                actorName = transform.name;
            }
        }

        protected virtual void Update()
        {
        }

        public void SetName(string _name)
        {
            actorName = _name;
        }

        //按下手柄功能键事件方法，供外界调用
        public virtual void DoWnFuncBtnDn(Hand hand)
        {
        }

        //保持按住手柄功能键事件方法，供外界调用
        public virtual void DoWnFuncBtnHold(Hand hand)
        {

        }

        //松开手柄功能键事件方法，供外界调用
        public virtual void DoWnFuncBtnUp(Hand hand)
        {
            // Only the release of the function button fires trackingAction; press, hold and double
            // click do nothing in this base class.
            trackingAction?.Invoke();
        }

        public virtual void DoWnFuncBtnDoubleClick(Hand hand)
        {
        }

        //按下手柄菜单键事件方法，供外界调用
        public virtual void DoWnMenuBtnDn(Hand hand)
        {
        }

        //保持按住手柄菜单键事件方法，供外界调用
        public virtual void DoWnMenuBtnHold(Hand hand)
        {

        }

        //松开手柄菜单键事件方法，供外界调用
        public virtual void DoWnMenuBtnUp(Hand hand)
        {
        }

        public virtual void Select(Hand hand)
        {
        }

        public virtual void Unselect(Hand hand)
        {
        }


        /// <summary>
        /// The name goes to the hand's own hit-info text when it has one, using a TextMesh if one
        /// is found and a UGUI Text otherwise; without that text it goes to the global HoverTips.
        /// Both cases then show the default white highlight.
        /// </summary>
        public virtual void DoWnHandEnter(Hand hand)
        {
            if (hand.hitInfoTextTran != null)
            {
                hand.hitInfoTextTran.gameObject.SetActive(true);
                //兼容估计的文字组件3Dtextmesh，还是UGUI的txet
                TextMesh textMesh = hand.hitInfoTextTran.GetComponentInChildren<TextMesh>();
                if (textMesh != null)
                {
                    textMesh.text = actorName;
                }
                else
                {
                    Text text = hand.hitInfoTextTran.GetComponentInChildren<Text>();
                    text.text = actorName;
                }
            }
            else if (HoverTips.Instance != null)
            {
                HoverTips.Instance.ShowTips(actorName, false);
            }
            ShowHighlight();

        }

        /// <summary>
        /// Reverses DoWnHandEnter: it hides whichever tip display that method used and turns the
        /// outline off.
        /// </summary>
        public virtual void DoWnHandExit(Hand hand)
        {
            if (hand.hitInfoTextTran != null)
            {
                hand.hitInfoTextTran.gameObject.SetActive(false);
            }
            else if (HoverTips.Instance != null)
            {
                HoverTips.Instance.HideTips();
            }
            HideHighlight();
        }

        /// <summary>
        /// Both tweens run for 0.5 s in world space and leave the parent unchanged; the original
        /// pose is not updated.
        /// </summary>
        public void GoTo(Transform refTran)
        {
            transform.DOMove(refTran.position, 0.5f);
            transform.DORotate(refTran.eulerAngles, 0.5f);
        }

        public void GoToAndSetParent(Transform refTran)
        {
            // The parent changes only when the move tween completes, and SetParent keeps the world
            // pose, so the object stays where it arrived while its local values are rebased onto
            // refTran.
            transform.DOMove(refTran.position, 0.5f).onComplete = () =>
            {
                transform.SetParent(refTran);
            };
            transform.DORotate(refTran.eulerAngles, 0.5f);
        }

        public void GoToAndSetOriPose(Transform refTran)
        {
            transform.DOMove(refTran.position, 0.5f);
            // The pose is recorded only when the rotation finishes, so the new original pose is
            // the arrived local pose under whatever parent the object has at that moment.
            transform.DORotate(refTran.eulerAngles, 0.5f).onComplete = SetCurPoseToOriPose;
        }

        /// <summary>
        /// Stores local values together with the parent, because BackToOri first restores this
        /// parent and then applies these local values; they would mean nothing under another
        /// parent.
        /// </summary>
        public void SetCurPoseToOriPose()
        {
            oriPos = transform.localPosition;
            oriEulur = transform.localEulerAngles;
            oriScale = transform.localScale;
            oriParent = transform.parent;
        }

        public void BackToOri(bool lerp = false)
        {
            // With lerp, the parent switches at once and the local pose tweens back over 0.3 s;
            // collision returns only when the move tween completes, so the object cannot be hit
            // while still moving. Without lerp, the pose snaps back and collision returns
            // immediately.
            if (lerp)
            {
                transform.SetParent(oriParent);
                transform.DOLocalMove(oriPos, 0.3f).onComplete += () =>
                {
                    ActiveCols();
                };
                transform.DOLocalRotate(oriEulur, 0.3f);
                transform.DOScale(oriScale, 0.3f);
            }
            else
            {
                transform.SetParent(oriParent);
                transform.localPosition = oriPos;
                transform.localEulerAngles = oriEulur;
                transform.localScale = oriScale;
                ActiveCols();
            }
        }

        public void DestroyActorComponent()
        {
            // Removes only this component; the GameObject, its Outlinable and its colliders
            // remain.
            Destroy(this);
        }

        public void SetColliderActive(bool v)
        {
            if (v)
            {
                ActiveCols();
            }
            else
            {
                IgnoreCols();
            }
        }


        /// <summary>
        /// Matches the disabling method used by IgnoreCols. In touch modes an actor counts as
        /// active if any collider is off layer 2; in other modes it counts as active if any
        /// collider is enabled. With no colliders the result is false.
        /// </summary>
        public bool IsActive()
        {
            if (CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.TouchCtrller
                || CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.TouchCtrller3rdPSAtPad)
            {
                foreach (Collider c in colliders)
                {
                    if (c.gameObject.layer != 2)
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (Collider c in colliders)
                {
                    if (c.enabled)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //外部若要禁用交互物体的交互，通过这个方法，方便重写，避免外部一直设置碰撞体是否关闭
        protected void IgnoreCols()
        {
            if (CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.TouchCtrller
                || CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.TouchCtrller3rdPSAtPad)
            {
                foreach (Collider c in colliders)
                {
                    // In touch modes the colliders stay enabled but move to layer 2, Unity's
                    // built-in Ignore Raycast layer, so the pointer ray passes through them.
                    // ActiveCols puts back the layers recorded in Awake.
                    c.gameObject.layer = 2; //IgnoreRaycast层
                }
            }
            else
            {
                foreach (Collider c in colliders)
                {
                    c.enabled = false;
                }
            }
            // Runs after every state change, so UI shared across a range selection is refreshed
            // through the callback set by SetUIUpdatingAction.
            uiUpdatingAction?.Invoke();
        }
        //外部若要开启交互物体的交互，通过这个方法，方便重写，避免外部一直设置碰撞体是否关闭
        protected void ActiveCols()
        {
            if (CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.TouchCtrller
                || CtrllerManager.instance.myCtrller.mInteractiveType == InteractiveType.TouchCtrller3rdPSAtPad)
            {
                for (int i = 0, ni = colliders.Length; i < ni; i++)
                {
                    // Restores the layer each collider had in Awake, not the one it had before
                    // IgnoreCols, so a layer change made later to a collider is overwritten here.
                    colliders[i].gameObject.layer = oriLayerNumOfColliders[i];
                }
            }
            else
            {
                foreach (Collider c in colliders)
                {
                    c.enabled = true;
                }
            }
            uiUpdatingAction?.Invoke();
        }

        public void GoAheadOfView()
        {
            if (CtrllerManager.instance != null)
            {
                // Runs only when a controller manager exists; the placement itself is done by the
                // head object.
                CtrllerManager.instance.myCtrller.head.AlignGameObjectAheadOfView(gameObject);
            }
        }

        public virtual void ShowBody()
        {
            // Only this object's own Renderer and Collider are switched; children are shown by
            // activating the direct children, and deeper descendants follow their parents' active
            // state.
            Renderer superRenderer = GetComponent<Renderer>();
            if (superRenderer != null)
            {
                superRenderer.enabled = true;
            }
            Collider superCollider = GetComponent<Collider>();
            if (superCollider != null)
            {
                superCollider.enabled = true;
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        public virtual void HideBody()
        {
            Renderer superRenderer = GetComponent<Renderer>();
            if (superRenderer != null)
            {
                superRenderer.enabled = false;
            }
            Collider superCollider = GetComponent<Collider>();
            if (superCollider != null)
            {
                // The collider is disabled directly rather than through IgnoreCols, so the
                // UI-updating callback does not run and the collider layers are left unchanged.
                superCollider.enabled = false;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// type 0 or unknown is white, 1 green, 2 red, 3 yellow; each pairs its solid front colour
        /// with its translucent back colour.
        /// </summary>
        public void ShowHighlight(float duration = 0.0f, int type = 0)
        {
            if (highlighter != null)
            {
                switch (type)
                {
                    case 1:
                        highlighter.BackParameters.Color = selectedBackColor;
                        highlighter.FrontParameters.Color = selectedColor;
                        break;
                    case 2:
                        highlighter.BackParameters.Color = errorHighlightBackColor;
                        highlighter.FrontParameters.Color = errorHighlightColor;
                        break;
                    case 3:
                        highlighter.BackParameters.Color = yellowHighlightBackColor;
                        highlighter.FrontParameters.Color = yellowHighlightColor;
                        break;
                    default:
                        highlighter.BackParameters.Color = highlightBackColor;
                        highlighter.FrontParameters.Color = highlightColor;
                        break;
                }

                highlighter.enabled = true;
                if (duration > 0.0f)
                {
                    // A positive duration hides the highlight again after that many seconds; the
                    // colour chosen by type is kept until a later ShowHighlight call.
                    StartCoroutine(DelayToHideHighlight(duration, 0));
                }
            }
        }

        protected IEnumerator DelayToHideHighlight(float duration = 0.0f, int type = 0)
        {
            yield return new WaitForSeconds(duration);
            HideHighlight();
        }

        public void HideHighlight()
        {
            if (highlighter != null)
            {
                highlighter.enabled = false;
            }
        }

        public void SetUIUpdatingAction(Action action)
        {
            // Replaces any callback set before it rather than adding to it; IgnoreCols and
            // ActiveCols invoke whichever callback is current.
            uiUpdatingAction = action;
        }
    }
}
