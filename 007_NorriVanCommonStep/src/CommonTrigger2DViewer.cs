/*
 * Shows a world-space UI panel that starts fully transparent and non-interactive, then fades in or
 * out over 0.3 seconds through DOTween. While the panel is even partly visible, Update moves it
 * every frame: on WebGl it sits in front of the controller head, and elsewhere it snaps to its
 * parent canvas with local z flattened to 0.
 */
using UnityEngine;
using DG.Tweening;
using GeneralCtrller;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于显示碰撞光线提示的对应参考UI
    /// </summary>
    public class CommonTrigger2DViewer : MonoBehaviour
    {
        private Canvas myCanvas;
        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;

        private void Awake()
        {
            myCanvasGroup = GetComponent<CanvasGroup>();
            myRectTran = transform.GetComponent<RectTransform>();
            myCanvas = myRectTran.GetComponentInParent<Canvas>();
            myCanvasGroup.alpha = 0;
            myCanvasGroup.interactable = false;
            myCanvasGroup.blocksRaycasts = false;
        }

        private void Update()
        {
            if (myCanvasGroup.alpha > 0)
            {
                if (CtrllerManager.instance.screenType == ScreenType.WebGl)
                {
                    // The panel sits 80% of the way from the head toward the head's parent. For
                    // example, with the head at (0,0,0) and its parent at (0,0,-1), it lands at
                    // (0,0,-0.8).
                    myRectTran.position = CtrllerManager.instance.myCtrller.head.transform.position + (CtrllerManager.instance.myCtrller.head.transform.parent.position - CtrllerManager.instance.myCtrller.head.transform.position) * .8f;
                }
                else
                {
                    myRectTran.position = myCanvas.transform.position;
                    myRectTran.localPosition = new Vector3(myRectTran.localPosition.x, myRectTran.localPosition.y, 0);
                }
            }
        }

        public void OpenWindow()
        {
            gameObject.SetActive(true);
            // The panel takes clicks and raycasts only after the fade-in finishes, so it cannot be
            // clicked while still half-transparent.
            myCanvasGroup.DOFade(1, .3f).onComplete = delegate
            {
                myCanvasGroup.interactable = true;
                myCanvasGroup.blocksRaycasts = true;
            };
        }

        public void CloseWindow()
        {
            // The GameObject stays active after fading out; with alpha back at 0, Update stops
            // repositioning it.
            myCanvasGroup.DOFade(0, .3f).onComplete = delegate
            {
                myCanvasGroup.interactable = false;
                myCanvasGroup.blocksRaycasts = false;
            };
        }
    }
}
