/*
 * Represents one part in a tree of parts under a StructSrcBody, tracking its visibility, focus
 * highlight, name text colour and exploded-view target position. Awake syncs the two names, finds
 * the owning StructSrcBody and records the starting visibility. StructSrcBody then links the tree
 * through SetSons, and Start computes explodePos from the owner's root center, which the owner set
 * in its own Awake. Explode and unexplode calls start at the root and recurse through sonsList,
 * but only leaf parts actually move. Showing a part re-activates its ancestors, while ResetVisible
 * walks back down the tree restoring each baseline.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using GeneralCtrller;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NorriVan.Struct
{
    public class PartBody : Actor
    {
        // 当前零件的名称
        [HideInInspector]
        public string showName = "";
        /// <summary>
        /// Filled only through SetSons; an empty list marks a leaf, and leaves are the only parts
        /// the explode methods move.
        /// </summary>
        internal List<PartBody> sonsList = new List<PartBody>();    // 所有子part
        protected StructSrcBody myStructSrc = null;     // 所属assemblyBody
        private Text myUIText = null;   // 条目名称，可以提升拣选效果的反馈
        /// <summary>
        /// Number of ExtMediaContainer components found on this GameObject in Awake; it stays 0
        /// when none are attached.
        /// </summary>
        internal int extMediaCnt = 0;
        internal ExtMediaContainer[] extMedias = null;
        internal Button myVisibleBtn = null;
        internal Toggle myVisibleToggle = null;
        internal Text MyUIText { set { myUIText = value; } }
        private PartBody parentPart = null;     // 父part
        /// <summary>
        /// Set by Focus and cleared by Unfocus; while it is set, Update re-applies the selected
        /// highlight every frame.
        /// </summary>
        private bool isFocus;
        public PartBody ParentPart { get { return parentPart; } set { parentPart = value; } }
        /// <summary>
        /// Visibility captured in Awake; ResetVisible restores it.
        /// </summary>
        protected bool oriVisible = true;
        protected bool visible;
        /// <summary>
        /// Showing a part also activates every linked ancestor through SetParentsVisible, so an
        /// inactive parent cannot keep it hidden. Hiding only deactivates this GameObject, which in
        /// Unity also hides its whole subtree without changing the children's own flags.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                // The sprite swap applies only to a plain button with no toggle, and it needs a
                // StructViewer above the button to supply both sprites.
                if (myVisibleToggle == null && myVisibleBtn != null)
                {
                    StructViewer uiViewer = myVisibleBtn.GetComponentInParent<StructViewer>();
                    myVisibleBtn.GetComponent<Image>().sprite = visible ? uiViewer.visibleSprite : uiViewer.unvisibleSprite;
                }
                if (visible)
                {
                    this.gameObject.SetActive(true);
                    SetParentsVisible(parentPart, true);
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
        }
        internal void ResetVisible()
        {
            // Going through the property means a part whose baseline is visible also re-shows its
            // ancestors; the lines below then repeat the sprite and active-state update.
            Visible = oriVisible;
            if (myVisibleToggle == null && myVisibleBtn != null)
            {
                StructViewer uiViewer = myVisibleBtn.GetComponentInParent<StructViewer>();
                myVisibleBtn.GetComponent<Image>().sprite = visible ? uiViewer.visibleSprite : uiViewer.unvisibleSprite;
            }
            if (visible)
            {
                this.gameObject.SetActive(true);
            }
            else
            {
                this.gameObject.SetActive(false);
            }

            // Recurses down the linked tree, so a single call on the root restores every part's
            // baseline.
            if (this.sonsList != null && this.sonsList.Count > 0)
            {
                for (int i = 0, count = this.sonsList.Count; i < count; i++)
                {
                    this.sonsList[i].ResetVisible();
                }
            }
        }
        /// <summary>
        /// Walks up from paPart to the top-most linked ancestor, setting each one's Visible; with
        /// null it does nothing.
        /// </summary>
        internal void SetParentsVisible(PartBody paPart, bool _visibleValue)
        {
            if (paPart != null)
            {
                paPart.Visible = _visibleValue;
                if (paPart.parentPart != null)
                {
                    SetParentsVisible(paPart.parentPart, _visibleValue);
                }
            }
        }
        internal bool isFolding;
        /// <summary>
        /// Set by SetSons and never cleared here.
        /// </summary>
        internal bool haveSons = false;     // 标识当前是否存在子part
        internal bool HaveSons { get { return haveSons; } }

        [Header("指定爆炸的目标位置参考物体")]
        private Vector3 explodePos;
        [Header("指定爆炸的目标位置参考物体")]
        private Vector3 v3FromRootToPivot = Vector3.zero;
        private Vector3 v3FromRootToCenter = Vector3.zero;

        protected override void Awake()
        {
            base.Awake();

            // 确保零件编号名、显示名保持一致
            if (!string.IsNullOrEmpty(showName) && string.IsNullOrEmpty(actorName)) { actorName = showName; }
            // If both names are empty they stay empty; if both are set, neither is changed.
            if (!string.IsNullOrEmpty(actorName) && string.IsNullOrEmpty(showName)) { showName = actorName; }

            // Unity's GetComponents returns an empty array rather than null when no component is
            // attached, so the count then becomes 0.
            extMedias = GetComponents<ExtMediaContainer>();
            if (extMedias != null)
            {
                extMediaCnt = extMedias.Length;
            }

            // 构建父子链
            if (myStructSrc == null)
            {
                // GetComponentInParent also searches this GameObject, so a root part living on the
                // StructSrcBody object finds its owner too.
                myStructSrc = GetComponentInParent<StructSrcBody>();
            }

            visible = gameObject.activeInHierarchy;
            oriVisible = visible;
        }
        public void InitializeAtAwake()
        {

        }
        protected override void Start()
        {
            base.Start();
            #region 根据采集时途中设置的爆炸参考点，生成爆炸目标位置
            // Without an owning StructSrcBody, or without a parent transform, explodePos keeps its
            // default of Vector3.zero.
            if (myStructSrc != null)
            {
                PartBodyExplodePos bodyExplodePos = GetComponent<PartBodyExplodePos>();
                // A reference transform set during authoring takes priority: its world position,
                // converted into the parent's local space, becomes the target directly.
                if (bodyExplodePos != null && bodyExplodePos.explodePosRefTransform != null)
                {
                    if (transform.parent != null)
                    {
                        explodePos = transform.parent.InverseTransformPoint(bodyExplodePos.explodePosRefTransform.position);
                    }
                }
                else
                {
                    // Otherwise the part is pushed outward from the root center. In the owner's
                    // local space the target is rootCenter + 2 × (partCenter − rootCenter) +
                    // (pivot − partCenter), so the bounds center ends up twice as far from the
                    // root center. Example: root center (0,0,0), part center (1,0,0) and pivot
                    // (1,0.5,0) give a target of (2,0.5,0), which moves the center to (2,0,0).
                    Bounds partBounds = GeneralUtility.GetBounds(this.gameObject);
                    // 以part的外包盒中心为起点，爆炸位置为终点，结构可见化中心位置为关键中心点，计算爆炸目标位置
                    Vector3 v3FromPartToRoot = myStructSrc.transform.InverseTransformVector(partBounds.center - myStructSrc.transform.TransformPoint(myStructSrc.rootCenterV3OffsetRoot));
                    // 以爆炸运动方向矢量为指导方向，part的pivot与外包盒中心的偏移矢量为方向向量
                    Vector3 v3FromCenterToPivot = myStructSrc.transform.InverseTransformVector(transform.position - partBounds.center);
                    if (transform.parent != null)
                    {
                        // Stored in the parent's local space because the explode methods move
                        // localPosition.
                        explodePos = transform.parent.InverseTransformPoint(myStructSrc.transform.TransformPoint(myStructSrc.rootCenterV3OffsetRoot + v3FromPartToRoot * 2f + v3FromCenterToPivot));
                    }
                }
            }
            #endregion
        }
        protected override void Update()
        {
            base.Update();
            // Re-applied every frame while focused, so the selected colours and the enabled state
            // override any change made elsewhere between frames.
            if (isFocus && highlighter != null)
            {
                highlighter.BackParameters.Color = Actor.selectedBackColor;
                highlighter.FrontParameters.Color = Actor.selectedColor;
                highlighter.enabled = true;
            }
        }

        public static Color tipsHighlightColor = Color.red;

        /// <summary>
        /// 手柄进入
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnHandEnter(Hand hand)
        {
            base.DoWnHandEnter(hand);
        }

        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            // A function-button release asks the owner to select this part through the
            // controller's main hand, so myStructSrc must already have been found in Awake.
            myStructSrc.SelectPart(this);
            Debug.Log("选中零件：" + (actorName == "" ? this.transform.name : actorName));
        }

        /// <summary>
        /// 添加子part，期间会自动建立父子链
        /// </summary>
        /// <param name="_p"></param>
        internal void SetSons(PartBody _p)
        {
            // The Contains check stops a part from being linked twice if the tree is parsed again;
            // haveSons is set to true either way.
            if (!sonsList.Contains(_p))
            {
                sonsList.Add(_p);
                _p.ParentPart = this;
            }
            haveSons = true;
        }

        #region 视线进入、指向游戏对象、离开事件
        public override void Select(Hand hand)
        {
            base.Select(hand);
            Focus();

            if (myStructSrc != null)
            {
                myStructSrc.curFocusPart = this;
            }
        }
        public override void Unselect(Hand hand)
        {
            base.Unselect(hand);
            Unfocus();

            if (myStructSrc != null)
            {
                // Cleared unconditionally, even if another part has become the current focus in
                // the meantime.
                myStructSrc.curFocusPart = null;
            }
        }
        #endregion

        #region 聚焦、解聚
        protected void Focus()
        {
            isFocus = true;
            if (highlighter != null)
            {
                highlighter.enabled = true;
                highlighter.BackParameters.Color = Actor.selectedBackColor;
                highlighter.FrontParameters.Color = Actor.selectedColor;
            }
            if (myUIText != null)
            {
                myUIText.color = Actor.selectedColor;
            }
        }
        protected void Unfocus()
        {
            isFocus = false;
            if (highlighter != null)
            {
                highlighter.FrontParameters.Color = Actor.selectedColor;
                highlighter.enabled = false;
            }
            if (myUIText != null)
            {
                myUIText.color = Color.white;
            }
        }
        #endregion

        #region 爆炸相关函数 
        internal void ExplodeSelf()
        {
            // Only leaves move. A part with sons just forwards the call, so parent transforms stay
            // put while each leaf tweens its localPosition to explodePos over 0.5 s.
            if (this.sonsList != null)
            {
                if (this.sonsList.Count == 0)
                {
                    transform.DOLocalMove(explodePos, 0.5f);
                    return;
                }
                for (int i = 0, count = this.sonsList.Count; i < count; i++)
                {
                    this.sonsList[i].ExplodeSelf();
                }
            }
        }
        /// <summary>
        /// Places leaves immediately at the ratio point between oriPos and explodePos, with no
        /// tween; explodePos is the absolute local target, as in the tweened version.
        /// </summary>
        internal void ExplodeSelf(float ritio)
        {
            if (this.sonsList != null)
            {
                if (this.sonsList.Count == 0)
                {
                    // Vector3.Lerp clamps ritio to the range 0 to 1, so 0 puts the leaf at oriPos,
                    // 0.5 puts it halfway and 1 puts it at explodePos.
                    transform.localPosition = Vector3.Lerp(oriPos, explodePos, ritio);
                    return;
                }
                for (int i = 0, count = this.sonsList.Count; i < count; i++)
                {
                    this.sonsList[i].ExplodeSelf(ritio);
                }
            }
        }
        internal void UnexplodeSelf()
        {
            if (this.sonsList != null)
            {
                if (this.sonsList.Count == 0)
                {
                    // Tweens back over the same 0.5 s as ExplodeSelf; StructSrcBody.ResetStatus
                    // waits that long before it realigns the view.
                    transform.DOLocalMove(oriPos, 0.5f);
                    return;
                }
                for (int i = 0, count = this.sonsList.Count; i < count; i++)
                {
                    this.sonsList[i].UnexplodeSelf();
                }
            }
        }
        #endregion
    }
}
