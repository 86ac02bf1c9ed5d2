/*
 * Sets up an interactive animation resource when the scene starts: it flattens its step groups
 * into one list, prepares them, and places the view. Awake runs an authorization heartbeat in the
 * editor when the object is a scene root. Start checks that SystemSetting.Instance exists outside
 * the editor, then parses the groups unless InitializeAtStart was already called. Finally it
 * aligns the head either to initialCam or to this object. Parsing initializes each step's units
 * before the step itself, so the step can take the longest unit length.
 */
using GeneralBehaviour;
using GeneralCtrller;
using System.Collections.Generic;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.InterAni
{
    public class InterAniSrcBody : MonoBehaviour, ITFSrcCellInfo
    {
        /// <summary>每一组交互动画组，会生成一个button</summary>
        public InterAniPartGroupBody[] interAniGroups;
        /// <summary>可不依次播放的步骤列表</summary>
        public List<InterAniPartBody> interAniList { get; set; } = new List<InterAniPartBody>();
        /// <summary>
        /// Set by InitializeAtStart. A second parse would append every step to interAniList again,
        /// so Start parses only while this is still false.
        /// </summary>
        private bool haveParsed = false;
        public Camera initialCam = null;
        private Transform initialCamTarget = null;
        internal string srcUrl = "";
        public string GetSrcUrl() { return srcUrl; }
        /// <summary>解析需要执行该操作的InterAni部分，一个InterAni物体可含有多个需要执行的操作，一个InterAni物体将会生成多个按钮，占多行</summary>
        private void ParseTheListOfInterAni()
        {
            for (int i = 0, num = interAniGroups.Length; i < num; i++)
            {
                for (int j = 0, num2 = interAniGroups[i].interAnis.Length; j < num2; j++)
                {
                    // Takes the first InterAniPartBody on the element's GameObject, which is the
                    // element itself when only one is attached.
                    InterAniPartBody intAniBody = interAniGroups[i].interAnis[j].GetComponent<InterAniPartBody>();
                    interAniList.Add(intAniBody);
                    for (int k = 0, num3 = intAniBody.aniUnit.Length; k < num3; k++)
                    {
                        intAniBody.aniUnit[k].InitializeAtStart();
                    }
                    // Runs after the unit loop because the step's length is the maximum of its
                    // units' lengths.
                    intAniBody.InitializeAtStart();
                    //编号Count需要基于插画脚本再走一下编号逻辑，从编号0开始，按数组顺序生成编号
                    interAniGroups[i].interAnis[j].NumInGroup = j;
                }
                interAniGroups[i].InitializeAtStart();
            }
        }
        public void InitializeAtAwake()
        {
            //编辑器运行检测编辑插件权限
            if (Application.isEditor && transform.parent == null)
            {
                Debug.Log("ImageSpace资源运行检测编辑插件权限");
                // The first callback only logs. The other two each log the message, leave play
                // mode and show the message in a dialog.
                EditorAuthCheck.EditorHeartBeat(this, "iani", () =>
                {
                    Debug.Log("ImageSpace授权用户正常使用");
                }, (str) =>
                {
                    Debug.LogError("【cuss】" + str);
                    UnityEditor.EditorApplication.isPlaying = false;
                    UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
                }, (str) =>
                {
                    Debug.LogError(str);
                    UnityEditor.EditorApplication.isPlaying = false;
                    UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
                });
            }
            else
            {
                Debug.Log("非编辑器中或资源非根物体，无需做ImageSpace编辑插件心跳检测");
            }
        }
        private void Awake()
        {
            InitializeAtAwake();
        }
        private void Start()
        {
            //非编辑器状态下，只允许ImageSpace运行
            if (!Application.isEditor && SystemSetting.Instance == null)
            {
                // Both buttons of this message quit the application.
                MsgWinManager.Instance.ShowMsg("独立运行时，必须基于ImageSpace客户端进行发布运行", "确定", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                });
            }

            if (!haveParsed)
            {
                //解析交互组控制面板上的步骤序列
                InitializeAtStart();
            }

            if (null != initialCam)
            {
                //优先action使用预设的初始视角
                initialCamTarget = CtrllerUtility.ParsePreCamTarget(initialCam, 1f);
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(initialCam, initialCamTarget, null);
            }
            else
            {
                //如果没有预设初始视角，则保持原视角不动，只是对齐Asset物体或Container物体，不管摄像机
                CtrllerManager.instance.myCtrller.head.AlignGameObjectAheadOfView(this.gameObject, 0.8f, null, true);
            }
        }

        public void InitializeAtStart()
        {
            //解析列表中的要播放的动画步骤
            ParseTheListOfInterAni();
            haveParsed = true;
        }
    }
}
