/*
 * Runs the same behaviour-group sequence as the trigger-driven group, but starts it automatically
 * every time the component becomes enabled. Awake resolves the camera and its focus target and
 * fixes behaviourTime. Unity calls OnEnable right after Awake for an active object, so the value
 * is final before the first run. Execute shows and hides objects, starts the Timeline units and
 * launches the after-behaviour coroutine. Update tracks progress and camera following until that
 * coroutine marks the group finished.
 */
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
    /// 通用的行为组，物体激活时自动执行
    /// </summary>
    public class GeneralEnableBehaviourGroup : MonoBehaviour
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
        /// The unserialized preCameraTarget is derived here whenever a camera exists. Timing is
        /// also settled here rather than in Start, because OnEnable needs it first.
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

            //解析时间
            ParseBehaviourTime();
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        /// <summary>
        /// Each enable replays the whole group: the show/hide lists, the Timelines and both events,
        /// with haveFinished reset to false. Deactivating the GameObject mid-run stops the
        /// coroutine, which leaves HaveFinished false and eventAfterBehaviour unfired.
        /// </summary>
        private void OnEnable()
        {
            Execute();
        }

        /// <summary>
        /// 若行为时间为0则尝试解析动画时间
        /// </summary>
        private void ParseBehaviourTime()
        {
            if (behaviourTime != 0)
            {
                behaviourTime = Mathf.Max(0.5f, behaviourTime);
                return;
            }

            if (timelineUnits != null)
            {
                foreach (BehaviourTimeLineUnit tuAni in timelineUnits)
                {
                    // With behaviourTime 0 and Timeline spans of 4 s and 6 s, the result is 6.
                    // With no spans it is 0.5, and 0.3 entered in the Inspector becomes 0.5.
                    behaviourTime = Mathf.Max(behaviourTime, tuAni.stopTime - tuAni.startTime);

                }
            }

            behaviourTime = Mathf.Max(0.5f, behaviourTime);
        }
        

        // Update is called once per frame
        void Update()
        {
            //更新动画播放进度
            if (isPlayingTimeLine)
            {
                if (behaviourTime > 0)
                {
                    // With behaviourTime 6 and a start at t = 20, t = 23 gives 0.5. Any t ≥ 26
                    // gives 1, which clears the flag and pauses every director.
                    progressForTimeLine = Mathf.Clamp((Time.time - startTimeForTimeLine) / behaviourTime,0,1);
                    if (progressForTimeLine >= 1)
                    {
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
                // The follow lasts only until the coroutine clears isExecuting, which happens
                // behaviourTime seconds after Execute.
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

            // Fires after this run's show/hide changes and Timeline starts.
            eventTrigger?.Invoke();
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
                foreach (Transform tran in willShowTransforms)
                {
                    // A transform listed in both arrays ends up hidden, because hiding runs
                    // second.
                    tran?.gameObject.SetActive(true);
                }

            }

            //要隐藏的物体
            if (willHideTransforms != null)
            {
                foreach (Transform tran in willHideTransforms)
                {

                    tran?.gameObject.SetActive(false);
                }

            }

            
        }

        /// <summary>
        /// 挂载该脚本的物体在激活时触发要执行的时间线动画播放函数
        /// </summary>
        private void ExecutePlayAniamtion()
        {
            if (timelineUnits != null)
            {
                //播放所有TimeLine动画
                foreach (BehaviourTimeLineUnit tuAni in timelineUnits)
                {
                    // All units start in the same frame and share one recorded start time, so
                    // progress is measured once for the whole group.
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
                // HaveFinished becomes true only after this re-alignment, one frame after the wait
                // ends.
                Transform trans = CtrllerUtility.ParsePreCamTarget(preCamAfterBehaviour, 1f);
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(preCamAfterBehaviour,  trans, null);
            }

            //标记行为组完成
            haveFinished = true;
        }


    }//////End Class////////
}//////End Namespace///////
