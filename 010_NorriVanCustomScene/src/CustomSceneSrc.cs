using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.CustomScene
{
    /// <summary>
    /// 课程资源CustomScene的数据加载类，挂接在课程预置上
    /// </summary>
    public class CustomSceneSrc : MonoBehaviour, ITFSrcCellInfo
    {
        /// <summary>
        /// 课程名字
        /// </summary>
        [Header("任务名称")]
        public string sceneName;
        /// <summary>
        /// 预置摄像机，将用户头显拉回并对正该预置位，无则忽略
        /// </summary>
        public Camera initialCam;
        private Transform initialCamTarget;
        /// <summary>
        /// 标记预置位摄像机是否一直链接，如果为是，则头部相机必须和该预置摄像机一致（适合没有运动的场景）
        /// </summary>
        [Header("标记是否一直绑定到该初始预置摄像机")]
        public bool initialCamAlignAlways;

        //任务定义内容
        /// <summary>
        /// 课程包含的Actor
        /// </summary>
        [HideInInspector]
        public Actor[] cussActors;
        /// <summary>
        /// 课程包含的Actor
        /// </summary>
        [HideInInspector]
        public GeneralSourceActor[] cussSrcActors;
        /// <summary>
        /// 任务概念图
        /// </summary>
        [Tooltip("任务概念图")]
        public Texture2D missionImage;
        /// <summary>
        /// 任务要求说明
        /// </summary>
        [Tooltip("任务要求文字描述")]
        [TextArea(5, 15)]
        public string missionDescription;

        protected string srcUrl = "";
        public string GetSrcUrl()
        {
            return srcUrl;
        }


        protected virtual void Awake()
        {
            if (Application.isEditor && SystemSetting.Instance == null)//编辑器模式下，资源需要作为独立运行使用
            {
                Debug.Log("ImageSpace资源运行检测编辑插件权限");
                GeneralBehaviour.EditorAuthCheck.EditorHeartBeat(this,"cuss",()=> {
                    Debug.Log("ImageSpace授权用户正常使用"); }
                    , (str) => { 
                        Debug.LogError("【cuss】"+str);

#if UNITY_EDITOR
                        UnityEditor.EditorApplication.isPlaying = false;

                        // 显示对话框
                        UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
#endif
                    },
                        (str) => {
                        Debug.LogError( str);

#if UNITY_EDITOR
                        UnityEditor.EditorApplication.isPlaying = false;

                        // 显示对话框
                        UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
                        #endif
                        }

                        );

            }
            else //否则无需做作者授权检测
            {
                Debug.Log("非编辑器中或资源非根物体，无需做ImageSpace编辑插件心跳检测");

            }

            if (null != initialCam)
            {
                //将预置摄像机关闭
                initialCam.enabled = false;
                if (initialCam.GetComponent<AudioListener>())
                {
                    Destroy(initialCam.GetComponent<AudioListener>());
                }

            }

            if (null == initialCamTarget && null != initialCam)
            {
                //寻找预置摄像机镜头所有向
                initialCamTarget = CtrllerUtility.ParsePreCamTarget(transform, initialCam);

            }

            //Actor读取
            cussActors = transform.GetComponentsInChildren<Actor>(true);
            cussSrcActors = transform.GetComponentsInChildren<GeneralSourceActor>(true);

        }

        protected virtual void Start()
        {
            if (!Application.isEditor && SystemSetting.Instance == null)//独立运行时，资源依赖于ImageSpace客户端，否则发生功能丢失
            {
                MsgWinManager.Instance.ShowMsg("独立运行时，必须基于ImageSpace客户端进行发布运行", "确定", () =>
                {
                    Application.Quit();
                },
                () =>
                {
                    Application.Quit();
                });
            }


            if (null != initialCam)
            {
                //摄像机赋值
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(initialCam, initialCamTarget, null);

            }



        }


        private void Update()
        {
            if (initialCamAlignAlways && null != initialCam)
            {
                if (null != initialCamTarget)
                {
                    CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(initialCam, initialCamTarget, null);
                }
                else
                {
                    CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(initialCam, initialCam.transform.childCount > 0 ? initialCam.transform.GetChild(0) : null, null);
                }



            }



        }

        public void SetSrcUrl(string _srcUrl)
        {
            srcUrl = _srcUrl;

            for (int i = 0, n = cussSrcActors.Length; i < n; i++)
            {
                cussSrcActors[i].urlPrefix = CourseSrcUtility.GetUrlPrefix(srcUrl);
            }

        }







    }


}
