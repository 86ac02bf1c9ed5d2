/*
 * Builds and drives the main panorama UI. InitializeMainViewer turns a PanoSrc into a foldable
 * catalogue: one group prefab per PanoGroup, with one node prefab under it per PanoNode. Their
 * buttons are wired to PanoSourcePlayer.Instance and its viewers. It relies on fields filled in
 * Start, so Start must have run first. Update mirrors the current node's progress into the slider
 * without notifying it, so SetCurNodeProgress only reacts to user drags. Thumbnail URLs are
 * collected while building and then loaded one at a time. A layout pass deferred by several frames
 * sizes the catalogue panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace NorriVan.Pano
{
    /// <summary>
    /// 全景源播放器的全局UI控制器
    /// </summary>
    public class PanoSourceMainViewer : MonoBehaviour
    {
        PanoSrc myPanoSrc;
        RectTransform myRectTran;
        CanvasGroup myCanvasGroup;
        /// <summary>
        /// Maps a thumbnail URL to the first Image that requested it. A later node with the same
        /// URL is not added, so only the first node's image receives that sprite.
        /// </summary>
        private Dictionary<string, Image> urlImageKeyValues = new Dictionary<string, Image>();
        /// <summary>
        /// Its alpha doubles as the catalogue's open or closed state, read by CatelogBtnClick.
        /// </summary>
        public CanvasGroup panoNodesViewerCanvasGroup;
        RectTransform nodesViwerTran;
        public RectTransform panoGroupPrefab;
        public RectTransform panoNodePrefab;
        public RectTransform panoGroupsUIParent;
        /// <summary>
        /// Taken from panoGroupsUIParent in Start and refreshed by DelayToUpdateLayout.
        /// </summary>
        UpdateLayout nodesViewerContentUpdateLayout;

        public Slider progressSlide;
        public Toggle playToggle;
        public Toggle bgAudioToggle;

        public Button mapBtn;
        public Button introBtn;
        public Button catelogBtn;

        #region  Main Logic Methods  

        /// <summary>
        /// Wires the global controls to PanoSourcePlayer.Instance, which must already exist when
        /// this runs.
        /// </summary>
        void Start()
        {
            myRectTran = GetComponent<RectTransform>();
            myCanvasGroup = transform.GetComponent<CanvasGroup>();
            nodesViwerTran = panoNodesViewerCanvasGroup.GetComponent<RectTransform>();

            progressSlide.onValueChanged.AddListener(PanoSourcePlayer.Instance.SetCurNodeProgress);
            mapBtn.onClick.AddListener(PanoSourcePlayer.Instance.ShowMapGuideViewer);
            introBtn.onClick.AddListener(PanoSourcePlayer.Instance.ShowMainIntro);
            catelogBtn.onClick.AddListener(CatelogBtnClick);

            playToggle.onValueChanged.AddListener(PanoSourcePlayer.Instance.PlayPausePanoMedia);
            // isOn is set before the listener is added, so this initial value does not call
            // BgAudioToggleClick.
            bgAudioToggle.isOn = PanoSourcePlayer.Instance.canListenAudio;
            bgAudioToggle.onValueChanged.AddListener(PanoSourcePlayer.Instance.BgAudioToggleClick);
            nodesViewerContentUpdateLayout = panoGroupsUIParent.GetComponent<UpdateLayout>();
        }

        void Update()
        {
            if (PanoSourcePlayer.Instance.curPanoNode != null)
            {
                // SetValueWithoutNotify keeps this per-frame sync from feeding back into
                // SetCurNodeProgress. The clamp keeps the value in 0..1; for example, 1.03 becomes
                // 1.
                progressSlide.SetValueWithoutNotify(Mathf.Clamp(PanoSourcePlayer.Instance.GetCurNodeProgress(), 0f, 1f));
            }
        }

        /// <summary>
        /// Rebuilds the whole catalogue from panoSrc. It shows the window, removes the old group
        /// UI, optionally shows the main intro, creates group and node items, starts the thumbnail
        /// loads and schedules the layout pass. The main intro only shows when showIntroAtStart is
        /// set.
        /// </summary>
        public void InitializeMainViewer(PanoSrc panoSrc)
        {
            myPanoSrc = panoSrc;
            OpenWindow();

            // Destroy takes effect at the end of the frame, so the count is captured first and
            // every old child is visited. The old items still exist this frame, which is why
            // DelayToUpdateLayout waits a frame before measuring.
            for (int i = 0, count = panoGroupsUIParent.childCount; i < count; i++)
            {
                Destroy(panoGroupsUIParent.GetChild(i).gameObject);
            }

            if (myPanoSrc != null)
            {
                //播放介绍
                if (myPanoSrc.showIntroAtStart)
                {
                    PanoSourcePlayer.Instance.ShowMainIntro();
                }
                //生成全景组和节点
                if (myPanoSrc.panoGroups != null && myPanoSrc.panoGroups.Count > 0)
                {
                    urlImageKeyValues.Clear();
                    for (int i = 0, count = myPanoSrc.panoGroups.Count; i < count; i++)
                    {
                        PanoGroup pg = myPanoSrc.panoGroups[i];
                        // Each group looks up its MapBtn, AudioBtn, IntroBtn and name Text by
                        // fixed paths inside panoGroupPrefab.
                        RectTransform nodeGroupRectTran = Instantiate(panoGroupPrefab, panoGroupsUIParent);
                        //:隐藏null组件
                        Button customMapBtn = nodeGroupRectTran.Find("FuncPanels/FuncPanel/MapBtn").GetComponent<Button>();
                        if (customMapBtn != null)
                        {
                            // The map button needs both a panoMap and a non-empty mapImageUrl;
                            // otherwise it is hidden.
                            if (pg.panoMap != null && !string.IsNullOrEmpty(pg.panoMap.mapImageUrl))
                            {
                                // pg is declared inside the loop body, so each lambda captures its
                                // own group rather than the last one.
                                customMapBtn.onClick.AddListener(() => {
                                    PanoSourcePlayer.Instance.mapGuideViewer.InitializeMap(pg);
                                });
                            }
                            else
                            {
                                customMapBtn.gameObject.SetActive(false);
                            }
                        }
                        Button customAudioBtn = nodeGroupRectTran.Find("FuncPanels/FuncPanel/AudioBtn").GetComponent<Button>();
                        if (customAudioBtn != null)
                        {
                            if (!string.IsNullOrEmpty(pg.bgAudioUrl))
                            {
                                customAudioBtn.onClick.AddListener(() => {
                                    PanoSourcePlayer.Instance.PlayBgAudio(pg.bgAudioUrl);
                                });
                            }
                            else
                            {
                                customAudioBtn.gameObject.SetActive(false);
                            }
                        }
                        Button customIntroBtn = nodeGroupRectTran.Find("FuncPanels/FuncPanel/IntroBtn").GetComponent<Button>();
                        if (customIntroBtn != null)
                        {
                            if (!string.IsNullOrEmpty(pg.intro))
                            {
                                customIntroBtn.onClick.AddListener(() => {
                                    PanoSourcePlayer.Instance.introTextViewer.InitializeIntro(pg);
                                });
                            }
                            else
                            {
                                customIntroBtn.gameObject.SetActive(false);
                            }
                        }

                        Text headText = nodeGroupRectTran.Find("FuncPanels/NamePanel/Text").GetComponent<Text>();
                        if (headText != null)
                        {
                            headText.text = pg.name;
                        }

                        // When all three group buttons are hidden, the function panel is removed.
                        // The name panel is then pinned to the right edge and stretched
                        // vertically, with a width of 96 units.
                        if (!customIntroBtn.gameObject.activeSelf && !customMapBtn.gameObject.activeSelf && !customAudioBtn.gameObject.activeSelf)
                        {
                            Debug.Log("隐藏功能面板");
                            nodeGroupRectTran.Find("FuncPanels/FuncPanel").gameObject.SetActive(false);
                            var namePanelRect = (nodeGroupRectTran.Find("FuncPanels/NamePanel") as RectTransform);
                            namePanelRect.anchorMin = new Vector2(1, 0);
                            namePanelRect.anchorMax = new Vector2(1, 1);
                            namePanelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 96);
                        }

                        RectTransform Children = nodeGroupRectTran.Find("Children") as RectTransform;

                        //每个全景节点创建成功后，开始创建全景组的子物体列表
                        for (int j = 0, jcount = myPanoSrc.panoGroups[i].panoNodes.Count; j < jcount; j++)
                        {
                            PanoNode pn = pg.panoNodes[j];
                            RectTransform instance = Instantiate(panoNodePrefab, Children);
                            // Stores the node's UI item on the PanoNode itself, making it
                            // reachable from the node data.
                            pn.uiRectTran = instance;
                            Button btn = instance.GetComponent<Button>();
                            if (btn != null)
                            {
                                // The global controls are reset for the node's media type before
                                // the player loads it.
                                btn.onClick.AddListener(() =>
                                {
                                    UpdateUIAtInitializingNewPanoNode(pn);
                                    PanoSourcePlayer.Instance.InitializePanoNode(pn);
                                });
                            }
                            Text nameText = instance.Find("NamePanel/Text").GetComponent<Text>();
                            if (nameText != null)
                            {
                                if (!string.IsNullOrEmpty(pn.name))
                                {
                                    nameText.text = pn.name;
                                }
                                else
                                {
                                    nameText.text = "全景节点";
                                }
                            }
                            // GetComponentInChildren checks the instance itself first. If the node
                            // root carries an Image, that Image receives the thumbnail.
                            Image thumbnailImg = instance.GetComponentInChildren<Image>();
                            if (!string.IsNullOrEmpty(pn.thumbnail) && thumbnailImg != null && !urlImageKeyValues.ContainsKey(pn.thumbnail))
                            {
                                urlImageKeyValues.Add(pn.thumbnail, thumbnailImg);
                            }
                            Button customAuidoBtn = instance.Find("FuncPanel/AudioBtn").GetComponent<Button>();
                            if (customAuidoBtn != null)
                            {
                                if (!string.IsNullOrEmpty(pn.bgAudioUrl))
                                {
                                    customAuidoBtn.onClick.AddListener(() =>
                                    {
                                        PanoSourcePlayer.Instance.PlayBgAudio(pn.bgAudioUrl);
                                    });
                                }
                                else
                                {
                                    customAuidoBtn.gameObject.SetActive(false);
                                }
                            }
                            Button customIntroBtnl2 = instance.Find("FuncPanel/IntroBtn").GetComponent<Button>();
                            if (customIntroBtnl2 != null)
                            {
                                if (!string.IsNullOrEmpty(pn.intro))
                                {
                                    customIntroBtnl2.onClick.AddListener(() => {
                                        PanoSourcePlayer.Instance.introTextViewer.InitializeIntro(pn);
                                    });
                                }
                                else
                                {
                                    customIntroBtnl2.gameObject.SetActive(false);
                                }
                            }

                            // Same collapse as for groups: with both node buttons hidden, the name
                            // panel takes the right edge at a width of 96.
                            if (!customIntroBtnl2.gameObject.activeSelf && !customAuidoBtn.gameObject.activeSelf)
                            {
                                instance.Find("FuncPanel").gameObject.SetActive(false);
                                var namePanelRect = instance.Find("NamePanel") as RectTransform;
                                namePanelRect.anchorMin = new Vector2(1, 0);
                                namePanelRect.anchorMax = new Vector2(1, 1);
                                namePanelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 96);
                            }

                            // Only the first group's nodes start visible. This matches the fold
                            // state set below, where groups with i != 0 start folded.
                            instance.gameObject.SetActive(i == 0);
                        }

                        //初始折叠全景组子物体元素
                        Toggle foldToggle = nodeGroupRectTran.Find("FuncPanels/FoldToggle").GetComponent<Toggle>();
                        // A fold listener is attached only to groups with nodes. An empty group
                        // gets a disabled toggle set to off, and since no listener is attached,
                        // setting it has no other effect.
                        if (Children.childCount > 0)
                        {
                            // b is the folded state: true hides every node item in the group,
                            // false shows them all. The layout is then recomputed.
                            foldToggle.onValueChanged.AddListener((bool b) => {
                                pg.folded = b;
                                if (pg.folded)
                                {
                                    for (int k = 0, klength = Children.childCount; k < klength; k++)
                                    {
                                        Children.GetChild(k).gameObject.SetActive(false);
                                    }
                                }
                                else
                                {
                                    for (int k = 0, klength = Children.childCount; k < klength; k++)
                                    {
                                        Children.GetChild(k).gameObject.SetActive(true);
                                    }
                                }
                                StartCoroutine(DelayToUpdateLayout());
                            });
                            // Set without notifying, so the initial visibility set per node is
                            // kept, with no extra layout pass.
                            foldToggle.SetIsOnWithoutNotify(i != 0);
                        }
                        else
                        {
                            foldToggle.interactable = false;
                            foldToggle.isOn = false;
                        }
                    }
                    // Started after all groups are built, so the dictionary holds every thumbnail
                    // URL.
                    StartCoroutine(LoadThumbnailImage());
                }
            }
            // Runs even when there are no groups, so the panel height is recomputed for an empty
            // list too.
            StartCoroutine(DelayToUpdateLayout());
        }

        /// <summary>
        /// Video starts playing with a seekable slider. Image shows as not playing with the slider
        /// locked. Live shows as playing but cannot be seeked. Each of these resets the slider to
        /// 0; any other media type leaves the controls unchanged.
        /// </summary>
        internal void UpdateUIAtInitializingNewPanoNode(PanoNode pn)
        {
            if (pn.mediaType == PanoMediaType.Video)
            {
                playToggle.SetIsOnWithoutNotify(true);
                progressSlide.interactable = true;
                progressSlide.SetValueWithoutNotify(0);
            }
            else if (pn.mediaType == PanoMediaType.Image)
            {
                playToggle.SetIsOnWithoutNotify(false);
                progressSlide.interactable = false;
                progressSlide.SetValueWithoutNotify(0);
            }
            else if (pn.mediaType == PanoMediaType.Live)
            {
                playToggle.SetIsOnWithoutNotify(true);
                progressSlide.interactable = false;
                progressSlide.SetValueWithoutNotify(0);
            }
        }

        /// <summary>
        /// Requests run one after another, with a frame between entries. A failed request is logged
        /// and the loop moves on to the next URL.
        /// </summary>
        IEnumerator LoadThumbnailImage()
        {
            foreach (var item in urlImageKeyValues)
            {
                string fullPath = PanoUtility.GetFullPath(item.Key);

                if (!string.IsNullOrEmpty(fullPath))
                {
                    using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(fullPath))
                    {
                        yield return www.SendWebRequest();
                        if (www.result == UnityWebRequest.Result.Success)
                        {
                            Texture2D t2d = ((DownloadHandlerTexture)www.downloadHandler).texture;
                            // An Image destroyed by a later rebuild compares equal to null in
                            // Unity, so it is skipped.
                            if (item.Value != null)
                            {
                                // The sprite covers the whole texture and uses a centred pivot.
                                item.Value.sprite = Sprite.Create(t2d, new Rect(0, 0, t2d.width, t2d.height), new Vector2(0.5f, 0.5f));
                            }
                        }
                        else
                        {
                            Debug.LogWarning("加载缩略图【" + item.Key + "】失败: " + www.error);
                        }
                    }
                }
                yield return null;
            }
            yield return null;
        }

        #endregion

        #region  Window State Methods  

        /// <summary>
        /// The object is activated first so the 0.3 s fade and scale-up tweens are visible.
        /// </summary>
        public void OpenWindow()
        {
            gameObject.SetActive(true);
            myCanvasGroup.DOFade(1.0f, 0.3f);
            myRectTran.DOScale(new Vector3(1, 1, 1), 0.3f);
        }

        /// <summary>
        /// Deactivation is delayed by the same 0.3 s as the tweens, so the fade and shrink finish
        /// before the object is hidden.
        /// </summary>
        public void CloseWindow()
        {
            myCanvasGroup.DOFade(0.0f, 0.3f);
            myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);
            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }

        IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits one frame for destroyed items to disappear, then refreshes the layout and waits
        /// two more frames for sizes to settle. Finally it caps the catalogue height. The default
        /// cap is 720. Below a screen height of 1080, the cap becomes the CanvasScaler reference
        /// height minus 360; for example, 1200 - 360 = 840. The panel height is then the smaller of
        /// the content height and the cap, so content 1000 high with a cap of 720 gives 720.
        /// </summary>
        IEnumerator DelayToUpdateLayout()
        {
            yield return null;

            nodesViewerContentUpdateLayout.Refresh(true);

            yield return null;
            yield return null;

            //计算面板高度
            int maxHeight = 720;
            //获取Canvas组件
            if (Screen.height < 1080)
            {
                CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();
                if (canvasScaler != null)
                {
                    maxHeight = (int)(canvasScaler.referenceResolution.y) - 360;
                }
            }
            yield return null;
            var panoGroupsUIParentHeight = panoGroupsUIParent.GetComponent<RectTransform>().sizeDelta.y;
            nodesViwerTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Min(panoGroupsUIParentHeight, maxHeight));
        }
        #endregion

        #region  Button Methods  
        /// <summary>
        /// Only an alpha of exactly 0 counts as hidden. A click during a fade in either direction
        /// therefore hides the catalogue.
        /// </summary>
        internal void CatelogBtnClick()
        {
            if (panoNodesViewerCanvasGroup.alpha == 0)
            {
                ShowPanoNodesViewer();
            }
            else
            {
                HidePanoNodesViewer();
            }

        }
        
        public void ShowPanoNodesViewer()
        {
            panoNodesViewerCanvasGroup.DOFade(1f, 0.3f);
            // Interaction and raycast blocking switch at once, while the alpha tweens over 0.3 s.
            panoNodesViewerCanvasGroup.interactable = true;
            panoNodesViewerCanvasGroup.blocksRaycasts = true;
        }

        public void HidePanoNodesViewer()
        {
            panoNodesViewerCanvasGroup.DOFade(0, 0.3f);
            // Input is disabled immediately, so the panel ignores clicks while it fades out.
            panoNodesViewerCanvasGroup.interactable = false;
            panoNodesViewerCanvasGroup.blocksRaycasts = false;
        }
        #endregion


    }
}
