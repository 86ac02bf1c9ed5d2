/*
 * Runs a single step of an interactive animation: it drives a set of animation units together and
 * reports how far the step has got. InterAniSrcBody initializes every unit first and then calls
 * InitializeAtStart here, so the step's length becomes the longest unit length. Play starts the
 * clock and every unit. Update then turns elapsed time into progress, fires exitEvent once when
 * progress reaches 1, and can keep the view following preCamera. Stop clears the playing flag that
 * gates Update.
 */
using GeneralBehaviour;
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.InterAni
{
    [System.Serializable]
    public class InterAniPartBody : MonoBehaviour
    {
        public string aniName;
        [HideInInspector]
        public InterAniPartGroupBody myGroup;
        /// <summary>所在组内的编号，最前一个编号为0</summary>
        private int numInGroup;
        [Header("进入该步骤时自动触发的事件")]
        public UnityEvent enterEvent;
        public float progress { get; protected set; }
        public InterAniPlayMode playMode;
        /// <summary>InterAni动画单元</summary>
        public InterAniUnitBody[] aniUnit;
        [Header("离开该步骤时自动触发的事件")]
        public UnityEvent exitEvent;
        /// <summary>所附加的物体脚本中是否有ExtMedia</summary>
        internal int extMediaCnt = 0;
        internal ExtMediaContainer[] extMedias = null;
        public Camera preCamera = null;
        public bool preCamAlignAlways = false;
        /// <summary>
        /// Seconds the step runs, set by InitializeAtStart. While it is 0, Update does nothing, so
        /// progress stays put and exitEvent never fires.
        /// </summary>
        internal float length;
        protected float startTime;
        protected bool isPlaying = false;
        internal bool IsPlaying { get => isPlaying; set => isPlaying = value; }
        public int NumInGroup { get => numInGroup; set => numInGroup = value; }
        public RectTransform myRectTran { get; set; }
        public Transform myMediaBtnTran { get; set; }
        public Transform myMediaBtnGroupTran { get; set; }
        private void Awake()
        {
            // GetComponents returns an empty array when no ExtMediaContainer is attached, so
            // extMediaCnt is 0 in that case.
            extMedias = GetComponents<ExtMediaContainer>();
            if (extMedias != null)
            {
                extMediaCnt = extMedias.Length;
            }
        }
        private void Start()
        {
        }
        public virtual void Play()
        {
            isPlaying = true;
            startTime = Time.time;
            for (int i = 0, num = aniUnit.Length; i < num; i++)
            {
                aniUnit[i].Play();
            }
        }
        /// <summary>
        /// Forwards to each unit only. startTime and isPlaying are left alone, so progress keeps
        /// counting from the last Play.
        /// </summary>
        internal virtual void Resume()
        {
            for (int i = 0, num = aniUnit.Length; i < num; i++)
            {
                aniUnit[i].Resume();
            }
        }
        /// <summary>
        /// Stops every unit and the progress, so exitEvent does not fire later.
        /// </summary>
        public void Stop()
        {
            Debug.Log("Stop " + aniName);
            isPlaying = false;
            for (int i = 0, num = aniUnit.Length; i < num; i++)
            {
                aniUnit[i].Stop();
            }
        }
        protected virtual void Update()
        {
            if (isPlaying && length > 0)
            {
                // Example: with a length of 4 s, 1 s after Play gives 0.25; the clamp holds it at
                // 1 past the end.
                progress = Mathf.Clamp((Time.time - startTime) / length, 0f, 1f);
                if (progress >= 1)
                {
                    // Clearing the flag first makes this block run once per Play, so exitEvent
                    // fires only once.
                    isPlaying = false;
                    if (exitEvent != null)
                    {
                        exitEvent.Invoke();
                    }
                }
                if (preCamera != null && preCamAlignAlways)
                {
                    // Passes preCamera and its first child, or null when it has no children, on
                    // every frame the step is playing.
                    CtrllerManager.instance.myCtrller.head.FollowingPreCam(preCamera, preCamera.transform.childCount > 0 ? preCamera.transform.GetChild(0) : null);
                }
            }
        }
        public void InitializeAtStart()
        {
            for (int i = 0, num = aniUnit.Length; i < num; i++)
            {
                // length starts at 0 and only grows, so units of 0.5, 3.2 and 1.0 s give 3.2. The
                // units must already be initialized, because some of them set their length in
                // their own InitializeAtStart.
                length = Mathf.Max(length, aniUnit[i].length);
            }
            //需要去掉与preCam绑定在一起的AudioListener组件，否则，多个AudioListener组件会导致警告
            if (preCamera != null && preCamera.GetComponent<AudioListener>() != null)
            {
                Destroy(preCamera.GetComponent<AudioListener>());
            }
        }
    }
}
