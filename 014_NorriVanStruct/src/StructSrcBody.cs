/*
 * Owns a tree of PartBody components and drives its exploded view, visibility reset and selection.
 * Awake runs an editor heartbeat check when this object has no parent in the editor, prepares one
 * GameObject list per view layer name, makes sure a root PartBody sits on this object, and records
 * the bounds center that each part's Start uses for its explode target. Start then sorts
 * GameObjects into the layer lists, links the part tree and aligns the root in front of the
 * viewer's head. Explode, Unexplode and ResetStatus all act through rootPart, and selection is
 * passed to the controller's main hand.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using GeneralCtrller;
using NorriVan.Course;

namespace NorriVan.Struct
{
    public class StructSrcBody : MonoBehaviour, ITFSrcCellInfo
    {
        /// <summary>
        /// 资源来源地址
        /// </summary>
        internal string srcUrl = "";

        /// <summary>
        /// Its count sets how many lists gObjListInViewLayer gets and which Unity layers
        /// ParseViewLayer accepts.
        /// </summary>
        public List<string> viewLayerName = new List<string>();
        internal int countOfViewLayer = 0;
        /// <summary>
        /// Index i holds the GameObjects whose Unity layer is i + 12.
        /// </summary>
        internal List<List<GameObject>> gObjListInViewLayer = new List<List<GameObject>>();

        private PartBody rootPart = null;
        internal PartBody RootPart { get { return rootPart; } }

        /// <summary>
        /// Set by PartBody.Select and by ViewPart; PartBody.Unselect clears it to null.
        /// </summary>
        internal PartBody curFocusPart = null;

        public string GetSrcUrl()
        {
            return this.srcUrl;
        }

        private void Awake()
        {
            // The check runs only in the editor and only for an object without a parent. The
            // success callback only logs, while each of the two failure callbacks logs the
            // message, stops play mode and shows an error dialog.
            if (Application.isEditor && this.transform.parent == null)
            {
                Debug.Log("ImageSpace资源运行检测编辑插件权限");
                GeneralBehaviour.EditorAuthCheck.EditorHeartBeat(this, "struct", () =>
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

            // Skipped when countOfViewLayer is already non-zero, meaning InitializeAtAwake has
            // already run with at least one layer name.
            if (countOfViewLayer == 0) InitializeAtAwake();
            // Stored in this object's local space and computed in Awake, so it is ready before any
            // PartBody.Start reads it.
            rootCenterV3OffsetRoot = transform.InverseTransformPoint(GeneralUtility.GetBounds(this.gameObject).center);
        }

        private void Start()
        {
            // Outside the editor with no SystemSetting instance, a message is shown whose two
            // buttons both quit; the initialization below still runs in the meantime.
            if (!Application.isEditor && SystemSetting.Instance == null)
            {
                MsgWinManager.Instance.ShowMsg("独立运行时，必须基于ImageSpace客户端进行发布运行", "确定",
                () =>
                {
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                });
            }
            InitializeAtStart();
        }

        public void InitializeAtAwake()
        {
            countOfViewLayer = viewLayerName.Count;
            for (int i = 0; i < countOfViewLayer; i++)
            {
                gObjListInViewLayer.Add(new List<GameObject>());
            }

            #region 创建rootPart
            // Reuses a PartBody already on this object; otherwise it adds one, whose Awake runs
            // during AddComponent, and names it Root Part.
            rootPart = GetComponent<PartBody>();
            if (rootPart == null)
            {
                rootPart = this.gameObject.AddComponent<PartBody>();
                rootPart.actorName = "Root Part";
            }
            #endregion
        }

        public void InitializeAtStart()
        {
            ParsePartsInfo();
            GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignGameObjectAheadOfView(rootPart.gameObject);
        }

        // 解析整个实例结构，PartsSrc可视化顶层对象需要挂载该脚本
        private void ParsePartsInfo()
        {
            ParseViewLayer();
            ParseSonsOfPart(rootPart);
        }

        private void ParseSonsOfPart(PartBody paPart)
        {
            // Only direct children that carry a PartBody are linked and descended into, so a child
            // without one ends the walk there. Example: Root > A (PartBody) > B (no PartBody) > C
            // (PartBody) links A but never C.
            for (int i = 0, count = paPart.transform.childCount; i < count; i++)
            {
                Transform child = paPart.transform.GetChild(i);
                PartBody sonPart = child.GetComponent<PartBody>();
                if (sonPart != null)
                {
                    paPart.SetSons(sonPart);
                    if (sonPart.transform.childCount > 0)
                    {
                        ParseSonsOfPart(sonPart);
                    }
                }
            }
        }

        private void ParseViewLayer()
        {
            // With the default argument, inactive objects are skipped. Layer 12 goes to list 0 and
            // layer 13 to list 1; layers below 12, or at 12 + countOfViewLayer and above, are
            // ignored.
            foreach (Transform trans in transform.GetComponentsInChildren<Transform>())
            {
                int curActorLayerID = trans.gameObject.layer - 12;
                if (curActorLayerID >= 0 && curActorLayerID < countOfViewLayer)
                {
                    gObjListInViewLayer[curActorLayerID].Add(trans.gameObject);
                }
            }
        }

        #region 爆炸相关
        internal Vector3 rootCenterV3OffsetRoot;    // 记录在爆炸操作中，根物体中心点的偏移量
        private bool isExploding = false;
        internal void ResetStatus()
        {
            // isExploding is read before Unexplode clears it, so the realignment waits 0.5 s, the
            // length of the unexplode tween, only when parts were moving back.
            bool wasExploding = isExploding;
            Unexplode();
            this.rootPart.ResetVisible();
            UnselectCurSelectPart();
            this.StartCoroutine(DelayAlignViewer(wasExploding ? 0.5f : 0));
        }
        IEnumerator DelayAlignViewer(float delayTime = 0.5f)
        {
            yield return new WaitForSeconds(delayTime);
            GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignGameObjectAheadOfView(rootPart.gameObject);
        }

        internal void SelectPart(PartBody _part)
        {
            // Both select paths are skipped silently when there is no controller manager or no
            // main hand.
            if (GeneralCtrller.CtrllerManager.instance != null && GeneralCtrller.CtrllerManager.instance.myCtrller.mainHand != null)
            {
                GeneralCtrller.CtrllerManager.instance.myCtrller.mainHand.Select(_part);
            }
        }
        internal void UnselectCurSelectPart()
        {
            if (GeneralCtrller.CtrllerManager.instance != null && GeneralCtrller.CtrllerManager.instance.myCtrller.mainHand != null)
            {
                GeneralCtrller.CtrllerManager.instance.myCtrller.mainHand.Select(null);
            }
        }

        internal void Explode()
        {
            rootPart.ExplodeSelf();
            isExploding = true;
        }

        internal void Unexplode()
        {
            rootPart.UnexplodeSelf();
            isExploding = false;
        }

        internal void Explode(float ratio)
        {
            // Any ratio, including 0, marks the structure as exploded, so a later ResetStatus
            // waits the full 0.5 s.
            rootPart.ExplodeSelf(ratio);
            isExploding = true;
        }

        #endregion

        #region 其它操作
        internal void ViewPart(PartBody _part)
        {
            // 当前未处于视点朝向目标浏览模式时，视点朝向目标创作
            if (_part.Visible && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.Keyboard
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.TouchPad
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.MouseDrag
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.GSensor

            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.LocomotionTrapezohedron
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.LocomotionTreadmill
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.LocomotionRoller
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.ML2Joystick

            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.Light
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.Headphone
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.Tracker
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.Screen

            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.UltraLeap
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.LM
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.Kinect
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.LeapMotionHand
            && GeneralCtrller.CtrllerManager.instance.interactiveType != InteractiveType.LeapMotionGesture)
            {
                // Reached only for a visible part while the interaction type is none of those
                // listed; the head is then aligned to the part's bounds center and size.
                GeneralCtrller.CtrllerManager.instance.myCtrller.SwitchPersonType();
                Bounds partBounds = GeneralUtility.GetBounds(_part.gameObject);
                CtrllerManager.instance.myCtrller.head.AlignHeadToTarget(partBounds.center, partBounds.size);
                curFocusPart = _part;
            }
        }

        #endregion
    }
}
