/*
 * Pop-up panel that goes with a model loaded from an asset bundle. It fades in below the canvas
 * centre. Closing it destroys the model that PanoSourcePlayer holds in curABModelObj, then fades
 * the panel out and deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NorriVan.Pano;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.Pano
{
    public class PanoABModelViewer : MonoBehaviour
    {
        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;
        public Button closeBtn;
        /// <summary>
        /// Also true during fades, since alpha stays above zero for the whole tween.
        /// </summary>
        internal bool IsOpen => myCanvasGroup.alpha > 0;

        void Awake()
        {
            myRectTran = GetComponent<RectTransform>();
            myCanvasGroup = GetComponent<CanvasGroup>();
            if (myCanvasGroup == null)
            {
                myCanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            // Hidden and click-through until InitializeABModelUI opens it.
            myCanvasGroup.alpha = 0;
            myCanvasGroup.interactable = false;
            myCanvasGroup.blocksRaycasts = false;
            closeBtn?.onClick.AddListener(CloseWindow);
        }

        internal void InitializeABModelUI()
        {
            Debug.Log("InitializeABModelUI");
            OpenWindow();
        }
        private void DestroyABModel()
        {
            if (PanoSourcePlayer.Instance.curABModelObj != null)
            {
                Destroy(PanoSourcePlayer.Instance.curABModelObj);
                // The field is cleared so the player no longer holds the destroyed model.
                PanoSourcePlayer.Instance.curABModelObj = null;
            }
        }
        public void OpenWindow()
        {

            gameObject.SetActive(true);
            myCanvasGroup.DOFade(1, 0.3f);
            myCanvasGroup.interactable = true;
            myCanvasGroup.blocksRaycasts = true;
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            if (parentCanvas != null)
            {
                RectTransform canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
                // Placed 480 units below the parent canvas's position on the world y axis.
                myRectTran.position = canvasRectTransform.position - new Vector3(0,480,0);

            }
            else
            {
                Debug.Log("PanoABModelViewer不在任何画布上");
            }
        }

        public void CloseWindow()
        {
            // The model disappears at once, while the panel fades over 0.3 s and
            // DelaySetActiveBeFalse deactivates it after the same delay.
            DestroyABModel();
            myCanvasGroup.DOFade(0, 0.3f);
            myCanvasGroup.interactable = false;
            myCanvasGroup.blocksRaycasts = false;
            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }

        IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            this.gameObject.SetActive(false);
        }


    }
}
