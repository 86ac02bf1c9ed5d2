/*
 * Draws a LineRenderer along a chain of points over time, so the line grows from point to point.
 * Initialize measures each segment and its share of the whole path. PlayAni then maps elapsed time
 * to a fraction of that path, pins the vertices already passed on their points, and moves one tip
 * vertex along the current segment. A number of leading points can be drawn at once, and drawing
 * stops at point numOfDefaultEndingAni. Update can also start a run by itself while startPlay is
 * set, and waits two seconds after each finished run before it may start again.
 */
using GeneralBehaviour;
using System.Collections;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Playables;

namespace NorriVan.InterAni
{
    public class TFIALineRenderPathCtrlBody : InterAniUnitBody
    {
        public float totalTime;
        /// <summary>要使LineRender绘制的所有路径点</summary>
        public Transform[] pointsTransList;
        /// <summary>起始时，几段直接为，数字，0base</summary>
        public int numOfDefaultStartingAni = 0;
        /// <summary>结束时，几段直接为，数字，0base</summary>
        public int numOfDefaultEndingAni = 0;
        /// <summary>从起点到终点，所用的时间</summary>
        public int timeFromStartToEnd;
        /// <summary>播放时间开始</summary>
        public bool startPlay = false;
        public bool playOnceLock = false;
        protected LineRenderer line;
        private float lengthOFLine;
        private float[] lengthOfSegs;
        private Vector3[] v3OfSegs;
        /// <summary>
        /// Cumulative path fraction at the end of each segment. Example: segments of 3 and 1 units
        /// give percentOfSegs 0.75, 0.25 and these ends 0.75, 1.
        /// </summary>
        private float[] percentOfEndOfSegs;
        private float[] percentOfSegs;
        /// <summary>当前的序号</summary>
        private int curKeyNum;
        private Coroutine playCoroutine;
        private void Awake()
        {
        }
        public override void InitializeAtStart()
        {
            Initialize();
            //为了适配缩放，将宽度乘以长宽的比值
            line.startWidth = line.startWidth * line.transform.lossyScale.x;
            line.endWidth = line.startWidth;
        }
        private void Initialize()
        {
            line = GetComponent<LineRenderer>();
            if (line == null)
            {
                line = gameObject.AddComponent<LineRenderer>();
            }
            // One entry per segment between consecutive points, measured between their local
            // positions.
            lengthOfSegs = new float[pointsTransList.Length - 1];
            v3OfSegs = new Vector3[pointsTransList.Length - 1];
            for (int i = 0, num = pointsTransList.Length - 1; i < num; i++)
            {
                lengthOfSegs[i] = Vector3.Distance(pointsTransList[i].localPosition, pointsTransList[i + 1].localPosition);
                v3OfSegs[i] = pointsTransList[i + 1].localPosition - pointsTransList[i].localPosition;
                lengthOFLine += lengthOfSegs[i];
            }
            percentOfEndOfSegs = new float[pointsTransList.Length - 1];
            percentOfSegs = new float[pointsTransList.Length - 1];
            //总共点，各段百分比，前几段结束百分比，后几段结束百分比
            for (int i = 0, num = pointsTransList.Length - 1; i < num; i++)
            {
                float curSegPercent = lengthOfSegs[i] / lengthOFLine;
                percentOfSegs[i] = curSegPercent;
                percentOfEndOfSegs[i] = curSegPercent + (i > 0 ? percentOfEndOfSegs[i - 1] : 0f);
            }
            ParseAnimationInfo();
        }
        private void ParseAnimationInfo()
        {
            // A non-zero timeFromStartToEnd takes priority over totalTime as the play time in
            // seconds.
            if (timeFromStartToEnd == 0)
            {
                length = totalTime;
            }
            else
            {
                length = timeFromStartToEnd;
            }
            //结束的肯定要在总线条后面，以下为强制修正
            numOfDefaultEndingAni = Mathf.Clamp(numOfDefaultEndingAni, 0, pointsTransList.Length - 1);
        }
        internal override void Play()
        {
            base.Play();
            Debug.Log("Play()");
            if (pointsTransList.Length >= 2)
            {
                // 记下协程，Stop 才能停止绘制
                playCoroutine = StartCoroutine(PlayAni());
            }
        }
        private IEnumerator PlayAni()
        {
            //解析动画前先重新初始化下
            ParseAnimationInfo();
            //先设置LineRender点默认的，并设置到下一个未知点
            line.positionCount = numOfDefaultStartingAni + 2;
            // With S as numOfDefaultStartingAni: vertices 0 to S-1 sit on the first S points,
            // vertex S sits on point S, and vertex S+1 is the tip, which also starts on point S.
            for (int i = 0, num = numOfDefaultStartingAni; i < num; i++)
            {
                line.SetPosition(i, pointsTransList[i].localPosition);
            }
            //设置开始占位
            line.SetPosition(numOfDefaultStartingAni, pointsTransList[numOfDefaultStartingAni].localPosition);
            //设置末尾动态点
            line.SetPosition(numOfDefaultStartingAni + 1, pointsTransList[numOfDefaultStartingAni].localPosition);
            curKeyNum = numOfDefaultStartingAni + 1;
            yield return 0;
            float curPercent = Time.time - startTime;
            while (true)
            {
                //以下，每轮都需要重置扫描
                bool needSpecialCalc = false;
                // Elapsed fraction of length plus the share already drawn. With
                // numOfDefaultStartingAni 1 and segment ends 0.75, 1, a tenth of the time gives
                // 0.85, so the remaining quarter of the path is covered in the first quarter of
                // length.
                curPercent = Mathf.Clamp((Time.time - startTime) / length, 0f, 1f) + (numOfDefaultStartingAni > 0 ? percentOfEndOfSegs[numOfDefaultStartingAni - 1] : 0f);
                if (curPercent >= 1)
                {
                    // Finished: the line is reset to exactly points 0 to numOfDefaultEndingAni,
                    // with no tip.
                    line.positionCount = numOfDefaultEndingAni + 1;
                    for (int i = 0, num = numOfDefaultEndingAni + 1; i < num; i++)
                    {
                        //按照相同步骤放到默认点的结束位置上
                        line.SetPosition(i, pointsTransList[i].localPosition);
                    }
                    break;
                }
                else
                {
                    //遍历下剩余动态可变节点，完成插值计算
                    // curKeyNum：起始位置从几开始
                    // numOfDefaultEndingAni：结束位置在哪
                    for (int i = curKeyNum, num = numOfDefaultEndingAni; i <= num; i++)
                    {
                        // Cutting the count to i+1 makes vertex i the last one, which is the tip.
                        line.positionCount = i + 1;
                        //当前段已完成，完成到了下一段的位置可以保留，可以原地不动
                        if (curPercent >= percentOfEndOfSegs[curKeyNum - 1])
                        {
                            //按照相同步骤放到默认点的结束位置上
                            line.SetPosition(i, pointsTransList[i].localPosition);
                            // Vertex i is now pinned on point i. Below the end point, the tip
                            // moves on to the next segment within the same frame; at the end
                            // point, the line is complete.
                            if (i < numOfDefaultEndingAni)
                            {
                                curKeyNum = i + 1;
                            }
                            else
                            {
                                //自制break，避免用return执行后续代码
                                needSpecialCalc = true;
                                break;
                            }
                        }
                        else
                        {
                            // The tip on segment i-1 lies at its share of that segment. With
                            // points at (0,0,0), (3,0,0), (3,1,0) and curPercent 0.875, segment 1
                            // gives (0.875 - 0.75) / 0.25 = 0.5, so the tip is at (3,0.5,0). For i
                            // equal to 1 there is no earlier end fraction to subtract.
                            if (i == 1)
                            {
                                line.SetPosition(i, pointsTransList[0].localPosition + v3OfSegs[0] * (curPercent / percentOfSegs[0]));
                            }
                            else
                            {
                                line.SetPosition(i, pointsTransList[i - 1].localPosition + v3OfSegs[i - 1] * ((curPercent - percentOfEndOfSegs[i - 2]) / percentOfSegs[i - 1]));
                            }
                            break;
                        }
                    }
                    // The end point was reached: same final fill as when curPercent reaches 1.
                    if (needSpecialCalc) 
                    {
                        line.positionCount = numOfDefaultEndingAni + 1;
                        for (int i = 0, num = numOfDefaultEndingAni + 1; i < num; i++)
                        {
                            //按照相同步骤放到默认点的结束位置上
                            line.SetPosition(i, pointsTransList[i].localPosition);
                        }
                        break;
                    }
                }
                yield return 0;
            }
            // playOnceLock is cleared only by DelaySetPlayOnceLock, two seconds after a PlayAni
            // that runs to its end.
            isPlaying = false;
            StartCoroutine(DelaySetPlayOnceLock());
        }
        private IEnumerator DelaySetPlayOnceLock()
        {
            yield return new WaitForSeconds(2);
            playOnceLock = false;
        }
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
            // With startPlay held true, this replays the path each time a run has finished and its
            // two-second lock has passed.
            if (startPlay && !playOnceLock && !isPlaying)
            {
                Debug.Log("Start Playing");
                playOnceLock = true;
                Play();
            }
        }
    }
}
