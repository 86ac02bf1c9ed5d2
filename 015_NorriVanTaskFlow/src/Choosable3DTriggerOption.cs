/*
 * Represents one answer tile: it shows a spawned preview model fitted to a fixed size, toggles its
 * selection on a press and release that both happen over itself, and redraws that selection each
 * frame. ShowResult locks input, colours the tile by correctness and sets the flags the owning
 * trigger reads for scoring.
 */
using DG.Tweening;
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow {
public class Choosable3DTriggerOption : Actor {
    public TextMesh optionText;

    public Transform optionTranRoot;
    private Transform optionTran;

    internal Choosable3DTriggerOptionInfo optionInfo { get; private set; }

    internal bool IsSelected { get; private set; }

    internal bool SelectWrongAnswer { get; private set; }
    internal bool UnselectRightAnswer { get; private set; }

    private bool isAnswer;

    private bool showResult;
    
    protected override void Awake() {
        base.Awake();
        //如果提供了名称，则按提供的展示，如果没有提供但是文本中有字，则以文本为名称，否则该物体就没有名称。
        if (actorName != "") { optionText.text = actorName;return; }
        if (optionText.text!="") { actorName = optionText.text; }
    }

    protected override void Start() {
        base.Start();
    }

    internal void InitializeOption(Choosable3DTriggerOptionInfo _option) {
        optionInfo = _option;
        optionText.text = optionInfo.optionText;

        // A fresh copy of the option's model is placed under the preview root.
        optionTran = Instantiate(optionInfo.optionGameObject).transform;
        optionTran.SetParent(optionTranRoot);

        isAnswer = optionInfo.isAnswer;
    
        var bounds = GeneralUtility.GetBounds(optionTran.gameObject);
        // Scales the longest bounds side to 0.6; bounds of 2 x 1 x 0.5 give a factor of 0.3.
        float maxScale = Mathf.Max(new[] {bounds.size.x, bounds.size.y, bounds.size.z});
        maxScale = 0.6f / maxScale;
        // Offset of the bounds centre from the pivot, measured before rescaling; negated and
        // scaled, it puts the visual centre on the root.
        var vOffest = bounds.center - optionTran.position;
        // Starts at zero so the model grows in over half a second.
        optionTran.localScale = Vector3.zero;

        optionTran.DOScale(new Vector3(maxScale,maxScale,maxScale), 0.5f);

        optionTran.localPosition = -vOffest*maxScale;
    }


    internal void ShowResult() {
        // From here on LateUpdate and the button handlers stop reacting, so the result colours
        // stay in place.
        showResult = true;

        // Selected and right shows selection colours, selected and wrong shows error colours,
        // right but unselected shows yellow, and anything else clears the highlight.
        if (IsSelected) {
            if (isAnswer) {
                highlighter.BackParameters.Color = Actor.selectedBackColor;
                highlighter.FrontParameters.Color = Actor.selectedColor;
                highlighter.enabled = true;
            } else {
                Debug.Log($"{optionText} 选项不是正确选项，但你做了选择。");
                highlighter.BackParameters.Color = Actor.errorHighlightBackColor;
                highlighter.FrontParameters.Color = Actor.errorHighlightColor;
                highlighter.enabled = true;
                SelectWrongAnswer = true;
            }
        } else {
            if (isAnswer) {
                Debug.Log($"{optionText} 选项应该选择，但你没有选。");
                highlighter.BackParameters.Color = Actor.yellowHighlightBackColor;
                highlighter.FrontParameters.Color = Actor.yellowHighlightColor;
                highlighter.enabled = true;
                UnselectRightAnswer = true;
            } else {
                highlighter.enabled = false;
            }
        }
    }

    protected override void Update() {
        base.Update();
    }

    private void LateUpdate() {
        if (showResult) { return; }
        if (IsSelected) {
                highlighter.BackParameters.Color = Actor.selectedBackColor;
                highlighter.FrontParameters.Color = Actor.selectedColor;
                highlighter.enabled = true;
        } else {
            highlighter.enabled = false;
        }

        // Clears the press flag whenever the main hand's button comes up, so a press that left
        // this tile cannot toggle it later.
        if (funcBtnDownAtThis&&CtrllerManager.instance.myCtrller.mainHand.HandInput.funcBtnUp) { funcBtnDownAtThis = false; }
    }

    bool funcBtnDownAtThis;
    public override void DoWnFuncBtnDn(Hand hand) {
        base.DoWnFuncBtnDn(hand);
        if (showResult) { return; }
        funcBtnDownAtThis = true;
    }

    //按钮抬起勾选当前项，如果本选项按下时就已经处于选择状态则取消选择。
    public override void DoWnFuncBtnUp(Hand hand) {
        base.DoWnFuncBtnUp(hand);
        if (showResult) { return; }
        // Toggles only when the press also began on this tile.
        if (funcBtnDownAtThis) {
            IsSelected = !IsSelected; 
        }
    }
}
}
