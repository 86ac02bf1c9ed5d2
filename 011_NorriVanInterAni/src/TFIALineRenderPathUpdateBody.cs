/*
 * Keeps a LineRenderer on the live positions of points 0 to numOfDefaultEndingAni, rewriting every
 * vertex each frame so the line follows those points while they move. A run lasts
 * timeFromStartToEnd seconds or until startPlay is cleared, then writes the points once more.
 * While startPlay stays set, Update can restart it two seconds later.
 */
using GeneralBehaviour;
using System.Collections;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Playables;

namespace NorriVan.InterAni
{
    public class TFIALineRenderPathUpdateBody : InterAniUnitBody
    {
        /// <summary>要使LineRender绘制的所有路径点</summary>
        public Transform[] pointsTransList;
        /// <summary>起始时，几段直接为，数字，0base</summary>
        public int numOfDefaultStartingAni = 0;
        /// <summary>结束时，几段直接为，数字，0base</summary>
        public int numOfDefaultEndingAni = 0;
        /// <summary>如果不想播放动画，想每帧更新一段到一段，用这个属性就是在动画播放前及播放时留出的时间</summary>
        public int timeFromStartToEnd;
        /// <summary>播放时间开始</summary>
        public bool startPlay = false;
        public bool playOnceLock = false;
        protected LineRenderer line;
        private Coroutine playCoroutine;
        private void Start()
        {
            // InitializeAtStart can run twice, here and when InterAniSrcBody parses; the second
            // call finds the same LineRenderer and recomputes length.
            InitializeAtStart();
        }
        public override void InitializeAtStart()
        {
            Debug.Log("Initialize();Initialize();Initialize();Initialize();Initialize();");
            Initialize();
        }
        private void Initialize()
        {
            line = GetComponent<LineRenderer>();
            if (line == null)
            {
                line = gameObject.AddComponent<LineRenderer>();
            }
            ParseAnimationInfo();
        }
        private void ReInitialize()
        {
            ParseAnimationInfo();
        }
        private void ParseAnimationInfo()
        {
            // Whole seconds only, since the field is an int. With 0, a run makes one pass and
            // stops.
            length = timeFromStartToEnd;
            //结束的肯定要在总线条后面，以下为强制修正
            numOfDefaultEndingAni = Mathf.Clamp(numOfDefaultEndingAni, 0, pointsTransList.Length - 1);
        }
        internal override void Play()
        {
            base.Play();
            if (pointsTransList.Length >= 2)
            {
                // 记下协程，Stop 才能停止绘制
                playCoroutine = StartCoroutine(PlayAni());
            }
        }
        private IEnumerator PlayAni()
        {
            yield return 0;
            //解析动画前先重新初始化下
            ReInitialize();
            // The vertex count stays at numOfDefaultEndingAni + 1 for the whole run.
            line.positionCount = numOfDefaultEndingAni + 1;
            float curPlayTime = Time.time - startTime;
            while (true)
            {
                // Read again each frame, so changing timeFromStartToEnd during a run moves its
                // end.
                length = timeFromStartToEnd;
                curPlayTime = Time.time - startTime;
                //实时更新，当前步骤的点的位置变更时，同步绘制线条及位置
                for (int pos = 0, num = numOfDefaultEndingAni + 1; pos < num; pos++)
                {
                    //按照相同步骤放到默认点的结束位置上
                    line.SetPosition(pos, pointsTransList[pos].localPosition);
                }
                //或者时间已到
                if (!startPlay || curPlayTime >= length)
                {
                    break;
                }
                yield return 0;
            }
            //在循环外再遍历一次，完成最后的更新，确保动画物体与当期点100%重合，避免播放时间不准问题，导致最后有1帧多一点，或者1帧少一点，出现错位
            for (int pos = 0, num = numOfDefaultEndingAni + 1; pos < num; pos++)
            {
                //按照相同步骤放到默认点的结束位置上
                line.SetPosition(pos, pointsTransList[pos].localPosition);
            }
            isPlaying = false;
            StartCoroutine(DelaySetPlayOnceLock());
        }
        private IEnumerator DelaySetPlayOnceLock()
        {
            yield return new WaitForSeconds(2);
            playOnceLock = false;
        }
        /// <summary>
        /// Stopping skips the final write and leaves playOnceLock set.
        /// </summary>
        internal override void Stop()
        {
            if (playCoroutine != null)
            {
                StopCoroutine(playCoroutine);
            }
            base.Stop();
        }
        protected override void Update()
        {
            if (startPlay && !playOnceLock && !isPlaying)
            {
                Debug.Log("Start Playing");
                playOnceLock = true;
                Play();
            }
        }
    }
}
