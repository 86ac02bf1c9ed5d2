/*
 * Defines small serializable units that each drive one kind of animation player (legacy Animation,
 * an Animator parameter, a DOTween component, a DOTween path, a Timeline director), and a
 * MonoBehaviour that runs a one-shot behaviour group when Execute is called. Execute aims the
 * shared head at the execution camera, shows and then hides the listed objects, starts every
 * Timeline unit, fires eventTrigger and starts a coroutine. Update measures Timeline progress
 * against behaviourTime and pauses all units when it reaches 1, and can also make the head follow
 * the camera every frame. After behaviourTime seconds plus one frame, the coroutine fires
 * eventAfterBehaviour, re-aims the head and sets HaveFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Core;
using UnityEngine.Events;
using EPOOutline;

namespace GeneralCtrller
{
    /// <summary>
    /// 单动画响应的数据模型
    /// 动画必要信息：含带Animation的物体、Animation中的某个Clip物体、该clip的起始结束时间点（结束时间减去开始时间既是该行为需要播放的时间
    /// </summary>
    [Serializable]
    public class BehaviourAnimationUnit
    {
        /// <summary>
        /// 物体包含的Animation组建
        /// <para>在其面板中可设置播放速度，但要填每个动画对应的clip可用该参数切换播放速度，如“fast-1”是Animation下action原来的播放速度，“fast-2”是2倍速度</para>
        /// </summary>
        public Animation animation;
        /// <summary>
        /// 物体自身所属的Animation的Clip名称，对应物体下带Animation的名称
        /// <para>若填空则播放默认clip，若填名称则播放具体的动画</para>
        /// </summary>
        public string clipName = "";


        /// <summary>
        /// 该行为播放对应的动画
        /// </summary>
        internal void Play()
        {
            // If no Animation component is assigned, Play does nothing.
            if (animation != null)
            {
                if (clipName.Equals(""))
                {
                    animation.Play();
                }
                else
                {
                    animation.Play(clipName);
                }
            }
        }
    }


    /// <summary>
    /// 单动画响应的数据模型
    /// 动画必要信息：含带Animation的物体、Animation中的某个Clip物体、该clip的起始结束时间点（结束时间减去开始时间既是该行为需要播放的时间
    /// </summary>
    [Serializable]
    public class BehaviourAnimatorUnit
    {
        /// <summary>
        /// 响应动画需要的Animator组建
        /// </summary>
        public Animator animator;

        /// <summary>
        /// Animator中的参数名称
        /// </summary>
        public string paraName = "";

        /// <summary>
        /// Animator中的参数值，仅支持值的识别为float,int,bool，若为其他类型则考虑直接用Animator组建
        /// </summary>
        public string value = "";

        /// <summary>
        /// Animator中的参数类型
        /// </summary>
        public AnimatorControllerParameterType paraType;

        /// <summary>
        /// 该行为播放对应的动画的时间
        /// </summary>
        public float behaviourTime = 1;


        /// <summary>
        /// 该行为播放对应的动画
        /// </summary>
        internal void Play()
        {
            // If no Animator is assigned, nothing happens. Otherwise the text in value is
            // converted according to paraType. A Trigger parameter type matches no case, so
            // nothing is set for it.
            if (animator != null)
            {
                switch(paraType)
                {
                    case AnimatorControllerParameterType.Bool:
                        // The comparison ignores case, so "True" or "TRUE" give true. Any other
                        // text, such as "1" or "yes", gives false.
                        animator.SetBool(paraName, value.ToLower() == "true" ? true:false);
                        break;
                    case AnimatorControllerParameterType.Int:
                        // int.Parse throws on text that is not a whole number, such as "1.5" or an
                        // empty value, and the parameter is then not set.
                        animator.SetInteger(paraName, int.Parse(value));
                        break;
                    case AnimatorControllerParameterType.Float:
                        // float.Parse reads the text with the current culture's number format.
                        animator.SetFloat(paraName, float.Parse(value));
                        break;
                }

            }
        }
    }

    /// <summary>
    /// 单动画响应的数据模型
    /// 动画必要信息：含带Animation的物体、Animation中的某个Clip物体、该clip的起始结束时间点（结束时间减去开始时间既是该行为需要播放的时间
    /// </summary>
    [Serializable]
    public class BehaviourDOTweenUnit
    {
        /// <summary>
        /// 响应动画需要的DOTweenAnimation组建
        /// </summary>
        public DOTweenAnimation targetTweener;

        /// <summary>
        /// 该行为播放对应的动画
        /// </summary>
        public void Play()
        {
            // Only plays the tweens already configured on the referenced DOTweenAnimation
            // component. Without one, nothing happens.
            if(targetTweener!=null)
            {
                targetTweener.DOPlay();
            }
        }
    }

    /// <summary>
    /// 单路径动画态响应的数据模型
    /// </summary>
    [Serializable]
    public class BehaviourDOTweenPathUnit
    {
        /// <summary>
        /// 自沿着控制点运动的物体
        /// </summary>
        public Transform targetTran;

        /// <summary>
        /// 物体运动所沿的DOTween路径及其时长
        /// </summary>
        public DOTweenPath targetPath;

        /// <summary>
        /// 该行为播放对应的动画
        /// </summary>
        public void Play()
        {
            // Both the moving transform and the path component must be assigned, otherwise nothing
            // moves.
            if (targetTran!=null&& targetPath != null)
            {
                //DOTweenPath中的路线坐标丢失了线段表示的信息，在此要给其加上，否则目标会一下到达终点
                Vector3[] peaks = new Vector3[targetPath.wps.Count];
                // Copies each waypoint in order into an array, because the Path constructor takes
                // an array.
                for (int i=0;i< targetPath.wps.Count;i++)
                {
                    peaks[i] = targetPath.wps[i];
                }
                // A linear path makes the target move in straight segments between waypoints. The
                // 10 is the subdivisions-per-segment argument and red is the gizmo colour. The
                // tween then runs for the path component's duration, and the waypoints are applied
                // as local positions.
                Path oPath = new Path(PathType.Linear, peaks, 10,Color.red);

                //改变目标位置需要改变其localPosition，否则相对位置的变化无效
                targetTran.DOLocalPath(oPath, targetPath.duration);
            }
        }

     
    }


    /// <summary>
    /// 单TineLine响应的数据模型
    /// </summary>
    [Serializable]
    public class BehaviourTimeLineUnit
    {
        /// <summary>
        /// 响应的timeline组件
        /// </summary>
        public PlayableDirector playableDirector;

        /// <summary>
        /// 该行为播放对应的动画的起始时间点
        /// </summary>
        public float startTime;

        /// <summary>
        /// 该行为播放对应的动画的结束时间点
        /// </summary>
        public float stopTime;


        /// <summary>
        /// 该行为播放对应的动画
        /// </summary>
        internal void Play()
        {
            // The director is set to hold its last frame if it runs past its end. It is then moved
            // to startTime and evaluated once, so the scene shows that frame before playback
            // starts. For example, startTime 2 makes playback begin at 2 seconds instead of 0.
            // stopTime is not read here; the owning group pauses the director once its
            // behaviourTime has elapsed.
            if(playableDirector!=null)
            {
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.initialTime = startTime;
                playableDirector.time = startTime;
                playableDirector.Evaluate();

                playableDirector.Play();
            }
        }
        /// <summary>
        /// 暂停Timeline的播放
        /// </summary>
        internal void Pause()
        {
            // Pause freezes the director at its current time. A later Play still jumps back to
            // startTime.
            if (playableDirector != null)
            {
                playableDirector.Pause();
            }
        }

        /// <summary>
        /// 停止Timeline的播放
        /// </summary>
        internal void Stop()
        {
            // Stop ends the director's playback instead of freezing it in place.
            if (playableDirector != null)
            {
                playableDirector.Stop();
            }
        }
    }


    /// <summary>
    /// 通用的行为组
    /// </summary>
    public class GeneralActorBehaviourGroup : MonoBehaviour
    {

        /// <summary>
        /// 行为组的显示名称
        /// </summary>
        [Tooltip("该行为的名称")]
        public string showName="";

        /// <summary>
        /// 该步骤正确后响应的行为播放所需要的时间，若该值不指定则脚本自动尝试解析得出，若无法自动解析则该值将默认为0.5秒。行为组中有时间线动画时无需设置该值，将自动解析设值。
        /// </summary>
        [Tooltip("该步骤正确后响应的行为播放所需要的时间，默认值0则视为由脚本自动对行为进行解析得到时间。")]
        public float behaviourTime;

        /// <summary>
        /// 行为执行时的执行机位，用于对引导进行调整，行为的执行需正对该播放装置
        /// </summary>
        public Camera preCamera;

        /// <summary>
        /// 行为执行时摄像机位置是否持续变化
        /// </summary>
        public bool preCamAlignAlways;

        /// <summary>
        /// 机位的焦点，创建该引导步骤时指定
        /// </summary>
        Transform preCameraTarget;



        /// <summary>
        /// 挂载该脚本的物体在激活时触发要显示的物体
        /// </summary>
        [Header("触发要执行的显示、隐藏、时间线动画、UnityEvent事件")]
        [Tooltip("触发后将要显示的Transform")]
        public Transform[] willShowTransforms;

        /// <summary>
        /// 挂载该脚本的物体在激活时触发要隐藏的物体
        /// </summary>
        [Tooltip("触发后将要隐藏的Transform")]
        public Transform[] willHideTransforms;

        /// <summary>
        /// 挂载该脚本的物体在激活时触发要执行的动画
        /// </summary>
        [Tooltip("该行为对应的时间线动画单元，一个动画单元由TimeLiness和起止时间点构成")]
        public BehaviourTimeLineUnit[] timelineUnits;
            
        /// <summary>
        /// 响应动画或TimeLine动画的状态标志：挂载该脚本的物体在被触发时若有动画播放，那么是否完成，
        /// 用于在播放过程中TimeLine动画中间可能有多个停滞时间点，在停顿时该标志位用于认定这种停顿结束，同时用于行为中的时候标志动画播放过程中
        /// </summary>
        protected bool isPlayingTimeLine;
        /// <summary>
        /// TimeLine动画刚开始播放时的开始时间，TimeLine开始时临时设定
        /// </summary>
        protected float startTimeForTimeLine;
        /// <summary>
        /// TimeLine动画开始播放后的0-1的播放进度
        /// </summary>
        internal float progressForTimeLine;
   

        /// <summary>
        /// 挂载该脚本的物体在激活时触发要执行的UnityEvent,通过在编辑器Inspector窗口添加函数即可
        /// </summary>
        [Tooltip("触发要执行的UnityEvent型事件")]
        public UnityEvent eventTrigger;

        /// <summary>
        /// 激活该动作持续时长后的触发事件，在此处指定需要由动作触发的行为，即再指定UnityEvent型函数
        /// </summary>
        [Header("行为执行behaviourTime秒，完毕后的触发事件和机位")]
        public UnityEvent eventAfterBehaviour;

        /// <summary>
        /// 行为执行后的机位，保证执行后仍然对准操作界面
        /// </summary>
        public Camera preCamAfterBehaviour;

        /// <summary>
        /// 标志该行为组是否执行完毕：完成触发和指定的took时间后为True
        /// </summary>
        bool haveFinished;
        /// <summary>
        /// 挂载该脚本的物体在被触发后，置该变量为true，明确标识处于被触发态，引导机位会持续追踪
        /// </summary>
        bool isExecuting;
        /// <summary>
        ///标志该行为组是否执行完毕：完成触发和指定的took时间后为True
        /// </summary>
        internal bool HaveFinished { get => haveFinished; }


        /// <summary>
        /// preCameraTarget is private and not serialized, so it is always null here. It is derived
        /// from the camera whenever one was assigned or found. If neither exists, both stay null,
        /// and every head alignment during execution is skipped.
        /// </summary>
        private void Awake()
        {

            //若没指定动作执行时摄像机的位置，那么默认为其父物体，若指定了则按指定的摄像机，默认第一个相机为触发摄像机
            if (null == preCamera)
            {
                preCamera = CtrllerUtility.ParsePreCam(transform);
            }
            //定义摄像机的对焦目标,本程序中摄像机都是对这一段平面对焦
            if (preCameraTarget == null && null != preCamera)
            {
                preCameraTarget = CtrllerUtility.ParsePreCamTarget(preCamera, 1);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            //解析时间
            ParseBehaviourTime();
        }

        /// <summary>
        /// 若行为时间为0则尝试解析动画时间
        /// </summary>
        private void ParseBehaviourTime()
        {
            // A non-zero Inspector value is kept but raised to at least 0.5 s, so 0.2 becomes 0.5
            // and -1 becomes 0.5. This runs in Start, so until then behaviourTime still holds the
            // raw Inspector value.
            if (behaviourTime != 0)
            {
                behaviourTime = Mathf.Max(0.5f, behaviourTime);
                return;
            }

            if (timelineUnits != null)
            {
                foreach (BehaviourTimeLineUnit tuAni in timelineUnits)
                {
                    // The longest Timeline span sets the time. Units spanning 2–5 s and 1–3 s give
                    // max(3, 2) = 3 s. A unit whose stopTime is before its startTime has a
                    // negative span and never raises the value.
                    behaviourTime = Mathf.Max(behaviourTime, tuAni.stopTime - tuAni.startTime);

                }
            }

            // With no Timeline units, or only zero or negative spans, the result is the 0.5 s
            // floor.
            behaviourTime = Mathf.Max(0.5f, behaviourTime);
        }
        

        // Update is called once per frame
        void Update()
        {
            //更新动画播放进度
            if (isPlayingTimeLine)
            {
                // Progress is elapsed game time divided by behaviourTime, clamped to 0–1. Starting
                // at t = 10 with behaviourTime 3, t = 11.5 gives 0.5 and any t ≥ 13 gives 1.
                if (behaviourTime > 0)
                {
                    progressForTimeLine = Mathf.Clamp((Time.time - startTimeForTimeLine) / behaviourTime,0,1);
                    if (progressForTimeLine >= 1)
                    {
                        // Reaching 1 ends tracking and pauses every director at its current frame.
                        // This is what stops each unit near its startTime plus behaviourTime, even
                        // if its Timeline runs longer.
                        isPlayingTimeLine = false;
                        //TimeLine多段播放时停止播放
                        foreach (BehaviourTimeLineUnit tlau in timelineUnits)
                        {
                            tlau.Pause();
                        }
                    }
                }
            }

       
            
            //动作执行时摄像机位置保持在指定位置，如帮助词教程，镜头直对帮助词
            if (isExecuting&&preCamera!=null&& preCamAlignAlways)
            {

                // In continuous mode the head is moved toward the execution camera every frame
                // while executing, through the shared CtrllerManager instance. In the other mode
                // the head is aligned only once, in Execute.
                CtrllerManager.instance.myCtrller.head.FollowingPreCam(preCamera, preCameraTarget);
            }
        }

       
   

        /// <summary>
        /// 执行行为组中的行为
        /// </summary>
        public void Execute()
        {
            //还未执行后处理界面
            haveFinished = false;

            //执行期间摄像机动作标识为真
            isExecuting = true;

            //调整摄像机方向为正确步骤的方向
            if (preCamera!=null&& !preCamAlignAlways)
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamera, preCameraTarget,null);

            //本行为执行时，在触发该行为的物体（就是该脚本挂载的物体）执行后将要执行的显示和隐藏命令
            ExecuteShowOrHideObj();

            //播放行为组中的时间线动画
            ExecutePlayAniamtion();
            // eventTrigger fires after objects are shown or hidden and the Timelines have started,
            // so its listeners see that state. Each call starts its own coroutine, so calling
            // Execute again before a previous run ends makes eventAfterBehaviour fire once per
            // call.
            if (eventTrigger != null)
                eventTrigger.Invoke();
            //行为执行behaviourTime秒后执行触发事件
            StartCoroutine(ExecuteAfterResponsing());

        }


        /// <summary>
        /// 执行显示预制件
        /// </summary>
        private void ExecuteShowOrHideObj()
        {
            //要显示的物体
            if(willShowTransforms!=null)
            {
                // Showing runs before hiding, so a transform listed in both arrays ends up
                // inactive. Null entries are skipped.
                foreach (Transform tran in willShowTransforms)
                {
                    if (tran!=null)
                        tran.gameObject.SetActive(true);
                }

            }

            //要隐藏的物体
            if (willHideTransforms != null)
            {
                foreach (Transform tran in willHideTransforms)
                {

                    if(tran!=null)
                        tran.gameObject.SetActive(false);
                }

            }

            
        }

        /// <summary>
        /// 挂载该脚本的物体在激活时触发要执行的时间线动画播放函数
        /// </summary>
        private void ExecutePlayAniamtion()
        {
            // Even an empty but non-null array sets the tracking flag. Progress then still runs
            // from 0 to 1 over behaviourTime, with nothing to pause.
            if (timelineUnits != null)
            {
                //播放所有TimeLine动画
                foreach (BehaviourTimeLineUnit tuAni in timelineUnits)
                {
                    tuAni.Play();
                }
                //动画标识置为真
                isPlayingTimeLine = true;
                //记录起始播放时间
                startTimeForTimeLine = Time.time;
            }

         
        }


        /// <summary>
        /// 本行为的执行时间持续behaviourTime秒后才会认定该行为执行完毕，执行完毕后才会执行挂载的UnityEvent型的触发函数
        /// </summary>
        /// <returns></returns>
        IEnumerator ExecuteAfterResponsing()
        {

            //动作执行期间持续behaviourTime秒
            yield return new WaitForSeconds(behaviourTime);

            //关闭摄像机动作执行
            isExecuting = false;

            //等待下一帧再执行最终执行时的操作
            yield return 0;

            //执行安行为中有限态动画播放结束后的触发函数
            if (eventAfterBehaviour != null)
                eventAfterBehaviour.Invoke();

            //调整摄像机方向为正确步骤的方向
            if (preCamAfterBehaviour != null )
            {
                // A fresh focus target is derived for the after-behaviour camera with the same
                // helper used in Awake, and the head is aligned once. isExecuting was cleared a
                // frame earlier, so the per-frame follow has already stopped before
                // eventAfterBehaviour and this alignment run.
                Transform trans = CtrllerUtility.ParsePreCamTarget(preCamAfterBehaviour, 1f);
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamAfterBehaviour,  trans, null);
            }

            //标记行为组完成
            haveFinished = true;
        }


    }//////End Class////////
}//////End Namespace///////
