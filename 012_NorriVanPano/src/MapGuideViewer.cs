/*
 * Shows a pop-up guide map for a tour or for one group. The panel fades and scales in, loads the
 * map image from a path resolved against the loaded source, and places one button per map point
 * that moves the player to that point's node. InitializeMap sets the title and starts the loading
 * coroutine, which opens the window, rebuilds the point buttons and then waits for the image. The
 * panel starts hidden through its CanvasGroup, and CloseWindow fades it out before deactivating
 * the object.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using NorriVan.Pano;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace NorriVan.Pano
{
    public class MapGuideViewer : MonoBehaviour
    {
        public Image targetImage;
        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;
        public Transform mapPointPrefab;
        public Transform mapPointParent;
        public Text mapNameText;
        public Button closeBtn;
        /// <summary>
        /// True for as long as any part of a fade is visible, including the 0.3 s open or close
        /// tween.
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
            // Starts invisible and ignoring clicks; OpenWindow reverses these three settings.
            myCanvasGroup.alpha = 0;
            myCanvasGroup.interactable = false;
            myCanvasGroup.blocksRaycasts = false;
            //缩小自身
            myRectTran.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            closeBtn?.onClick.AddListener(CloseWindow);
        }

        internal void InitializeMap(PanoSrc ps)
        {
            if (ps.panoMap != null)
            {
                // An empty map name leaves the previous title in place.
                if (!string.IsNullOrEmpty(ps.panoMap.name))
                {
                    mapNameText.text = ps.panoMap.name;
                }
                gameObject.SetActive(true);
                StartCoroutine(InitializePanoMap(ps.panoMap));
            }
        }

        internal void InitializeMap(PanoGroup pg)
        {
            if (pg.panoMap != null)
            {
                if (!string.IsNullOrEmpty(pg.panoMap.name))
                {
                    mapNameText.text = pg.panoMap.name;
                }
                gameObject.SetActive(true);
                StartCoroutine(InitializePanoMap(pg.panoMap));
            }
        }


        IEnumerator InitializePanoMap(PanoMap pm)
        {

            OpenWindow();

            // The point buttons are built before the image request, so they can be clicked while
            // the image is still downloading.
            InitializeMapPoint(pm);
            string filePath = PanoUtility.GetFullPath(pm.mapImageUrl);
            Debug.Log("mapImageUrl:" + filePath);

            if (!string.IsNullOrEmpty(filePath))
            {
                using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(filePath))
                {
                    yield return www.SendWebRequest();
                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        Texture2D loadedTexture = DownloadHandlerTexture.GetContent(www);
                        // The sprite covers the whole texture with a centred pivot; on failure the
                        // previously shown sprite stays.
                        Sprite loadedSprite = Sprite.Create(loadedTexture, new Rect(0, 0, loadedTexture.width, loadedTexture.height), new Vector2(0.5f, 0.5f));
                        targetImage.sprite = loadedSprite;
                    }
                    else
                    {
                        Debug.LogError("加载地图图片失败: " + www.error);
                    }
                }
            }
            yield return null;
        }
        public void InitializeMapPoint(PanoMap pmp)
        {
            foreach (Transform child in mapPointParent)
            {
                // Destroy is deferred to frame end, so the old buttons are still children while
                // the new ones are added.
                Destroy(child.gameObject);
            }
            foreach (var point in pmp.panoMapPoints)
            {
                Transform target = Instantiate(mapPointPrefab, mapPointParent);
                target.localPosition = new Vector3(point.posX, point.posY, 0);
                target.localEulerAngles = new Vector3(0, 0, point.rot);
                // point.targetNode is filled by PanoUtility.ParsePanoSrc only when the point's id
                // names a known node.
                target.GetComponent<Button>().onClick.AddListener(()=> {
                    Debug.Log("进入目标位置point:" + point.name + ";ID:" + point.targetNodeID);
                    PanoSourcePlayer.Instance.InitializePanoNode(point.targetNode);
                    CloseWindow();
                });
                // The prefab must carry a Button on its root and a Text among its children, or
                // these lookups return null.
                target.GetComponentInChildren<Text>().text = point.name;
            }
        }

        public void OpenWindow()
        {

            // Reactivates first, since CloseWindow deactivates the object once its fade ends.
            gameObject.SetActive(true);
            myCanvasGroup.DOFade(1, 0.3f);
            myRectTran.DOScale(new Vector3(1, 1, 1), 0.3f);
            myCanvasGroup.interactable = true;
            myCanvasGroup.blocksRaycasts = true;
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            if (parentCanvas != null)
            {
                RectTransform canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
                // Centres the panel on the parent canvas.
                myRectTran.position = canvasRectTransform.position;

            }
        }

        public void CloseWindow()
        {

            myCanvasGroup.DOFade(0, 0.3f);
            myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);
            myCanvasGroup.interactable = false;
            myCanvasGroup.blocksRaycasts = false;
            // The delay matches the 0.3 s fade and shrink, so the object is turned off only after
            // both tweens finish.
            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }

        IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            this.gameObject.SetActive(false);
        }


    }
}
