/*
 * Plays a Timeline through a PlayableDirector as an animation body. The default animation is the
 * whole timeline, and each section is a time range written as "start-end" in its aniStateName.
 * Pausing and resuming set the root playable's speed to 0 or 1 instead of stopping the director,
 * and Update applies the speed that matches isPlaying every frame. Every override logs and returns
 * early when no director is assigned.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace NorriVan.SimpleAni
{
    public class SimplePlayableDirectorBody : SimpleAniBody
    {
        public PlayableDirector playableDirector;//总动画播放器


        /// <summary>
        /// These hold 0 and the full duration for the default animation, or the parsed range for a
        /// section. Here endTimePoint only feeds the duration calculation.
        /// </summary>
        private float startTimePoint;//当前分段的播放起始时间
        private float endTimePoint;//当前分段的播放结束时间

        protected override void Awake()
        {
            // Without a director, the base class initialisation is skipped entirely.
            if (null == playableDirector)
            {
                Debug.Log("playableDirector为空");
                return;
            }

            base.Awake();
        }




        //公共方法
        internal override void PlayDefaultFromStart() //播放默认动态
        {
            if (null == playableDirector)
            {
                Debug.Log("playableDirector为空");
                return;
            }

            base.PlayDefaultFromStart();

            //播放完毕会停留在最后一帧
            playableDirector.extrapolationMode = DirectorWrapMode.Hold;

            playableDirector.initialTime = 0;
            //播放那一帧的画面，哪怕是暂停着也有显示
            playableDirector.time = 0;
            // Evaluate applies frame 0 at once, so the first frame shows even before playback
            // advances.
            playableDirector.Evaluate();


            playableDirector.Play();

            // The director's full length in seconds becomes the body's duration for the default
            // animation.
            duaration = (float)playableDirector.duration;

            startTimePoint = 0;
            endTimePoint = duaration;
        }
        internal override void PauseDefault() //暂停播放
        {
            if (null == playableDirector)
            {
                Debug.Log("playableDirector为空");
                return;
            }

            base.PauseDefault();

            playableDirector.Pause();
        }
        internal override void ContinuePlayDefault() //继续播放默认动态
        {
            if (null == playableDirector)
            {
                Debug.Log("playableDirector为空");
                return;
            }

            base.ContinuePlayDefault();
            playableDirector.Play();
        }


        //主体更新方法
        protected override void Update()
        {
            base.Update();
            //在面对复杂的影响整个aniBody执行状态的条件之前，先判断playableDirector是否被加载。特别是需要利用playableDirector控制某些属性的时候。
            if (playableDirector == null) { return; }

            //playableDirector播放的本质是修改了对象的时间，所以playableDirector也必须受子类重写的isPlaying进行相应的暂停与继续播放
            if (!isPlaying)
            {
                // The graph is invalid until the director has been played, and this check avoids
                // touching it before then.
                if (playableDirector.playableGraph.IsValid())
                {
                    playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
                }
            }
            else
            {
                if (playableDirector.playableGraph.IsValid())
                {
                    playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
                }
            }
        }


        //分段动画相关
        internal override void PlaySectionFromStart(int aniSectionNum) //从头开始某个分段的动画
        {
            if (null == playableDirector)
            {
                Debug.Log("playableDirector为空");
                return;
            }

            if (!IsRightAniSectionNum(aniSectionNum))
            {
                TipsWinManager.Instance?.ShowTips("该段动画不存在。", 0);
                return;
            }

            //切分分段动画
            var excutePoints = aniSections[aniSectionNum].aniStateName.Split('-');
            if (excutePoints.Length != 2)
            {
                Debug.Log("动画分段的aniStateName格式有误");
                return;
            }
            float.TryParse(excutePoints[0], out startTimePoint);
            float.TryParse(excutePoints[1], out endTimePoint);


            base.PlaySectionFromStart(aniSectionNum);

            //设置播放该分段动画


            //这个用于提示，当你选择了播放某个分段的时候，只有一段会响应，其它分段会呈现最终的清空，都不再别接受动画时间的影响，这个功能很重要
            playableDirector.extrapolationMode = DirectorWrapMode.Hold;

            //很重点，设定要播放的分段起始时间
            Play();

            //设定要播放的分段的长度
            duaration = endTimePoint - startTimePoint;

          
        }
        internal void Play(MonoBehaviour monoBehaviour = null)
        {
            if (playableDirector != null)
            {
                //播放完毕会停留在最后一帧。
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;


                //设置分段的起始时间 
                playableDirector.initialTime = startTimePoint;

                //播放那一帧的画面，哪怕是暂停着也有显示
                playableDirector.time = startTimePoint;
                // Evaluate shows the start frame at once, even when the graph speed is later
                // forced to 0.
                playableDirector.Evaluate();

                //上面设置的起始时间是满足可以从分段动画从某个时间点开始。那个时间点也可以并不是该分段的起始位置，而是最后一个关键位置，满足某个状态的情况。当然，传入的参数要基于当前时间轴

                //播放（启动监测，或者说是 开启时间）这个会修改initialTime为当前时间
                playableDirector.Play();
            }
        }
        internal override void PauseSection() //暂停分段动画
        {
            if (null == playableDirector)
            {
                Debug.Log("playableDirector为空");
                return;
            }

            base.PauseSection();

            //游戏对象时间的暂停
            playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
            //动画时间不暂停，这里要暂停，因为evaluate会自动让对象回头走，回到startPos，当然动画中需要提前设定 endPos=startPos,
            //stop放在这里不合适。就是要暂停动画时间，却让对象隐藏。
        }
        internal override void ContinuePlaySection() //继续播放分段动画
        {
            if (null == playableDirector)
            {
                Debug.Log("playableDirector为空");
                return;
            }

            base.ContinuePlaySection();

            // Restoring speed 1 resumes from the frozen time, with no seek back to the section
            // start.
            playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);

        }


    }

}
