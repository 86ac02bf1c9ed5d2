/*
 * Drives one player pointer, either a virtual hand or a pole, that casts a ray and turns button
 * input into events on whatever the ray hits. Each frame ParseHandInfo casts the ray through
 * HandRay, reads the input and the UI-hover state, and then ExecuteAction fires enter/exit and
 * button events. Events go to three receivers in turn: the Actor on the hit object or its parents,
 * any event interfaces in those parents, and a SendMessage to the hit object. The controller's
 * AllowGrabActor and AllowDisasmActor flags switch the function button between grabbing,
 * disassembling and normal clicking. Initialize must run first, and handInput must be assigned
 * before the per-frame calls.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GeneralCtrller {
	/// <summary>
	/// 代表玩家手掌的类（手掌可以是一只虚拟的手，也可以是长杆）
	/// </summary>
	public abstract class Hand : MonoBehaviour {
		#region 与Ctrller对象的链接
		/// <summary>
		/// Assigned only by Initialize; read for the grab and disassemble flags, the interaction
		/// type and the head camera.
		/// </summary>
		protected Ctrller myCtrller;
		public Ctrller MyCtrller {
			get { return myCtrller; }
		}
		#endregion

		internal Transform myTransform;

		#region 手柄本身的位置属性
		/// <summary>
		/// Origin and forward direction of the ray; Initialize falls back to this object's own
		/// transform when it is left empty.
		/// </summary>
		public Transform myRayRootTran; // 射线起始位置
		public float laserWidth = 0.002f; // 射线宽度（粗细）
		public bool handRayLaserVisible = true;
		public Vector3 handPos { get; protected set; } //手的位置
		#endregion



		#region 手与射线交互属性
		public Vector3 actPoint;
		public Vector3 preActPoint { get; protected set; }
		public Vector3 handDelta { get; protected set; }
		/// <summary>
		/// 手柄输入属性
		/// </summary>
		protected GeneralInput handInput;

		public GeneralInput HandInput {
			get { return handInput; }
			set { handInput = value; }
		}

		public HandRay handRay { get; protected set; }

		/// <summary>
		/// 射线打到的目标
		/// </summary>
		public RaycastHit HitInfo { get; set; }

		#endregion
		#region 拿取物体
		/// <summary>
		/// 拿取物体时射线激光的形态
		/// </summary>
		public HandRayLaserType myHandRayLaserType; //拿取物体时的激光样子
		internal float laserLength; // 射线长度
		/// <summary>
		/// Overwritten by every ParseHandInfo with the result of HandRay.JudgeRayCast.
		/// </summary>
		public bool hittingObj; //射线是否照射到物体，以实时为准，非准确判定
		/// <summary>
		/// 射线最近打到的目标
		/// </summary>
		public Transform hitTran { get; protected set; }
		/// <summary>
		/// Holds the hitTran of the previous ExecuteAction; comparing the two is how enter and exit
		/// are detected.
		/// </summary>
		public Transform preHitTran { get; protected set; }
		#endregion
        /// <summary>
        /// ExecuteAction takes hitTran from this object, not from HitInfo; null means nothing is
        /// under the pointer and triggers an exit for the previous target.
        /// </summary>
        public GameObject gameObjectByHitting;

		#region 通过长杆穿越物体触发的交互事件
		/// <summary>
		/// Records what the ray hit when the function button went down; a release counts as a click
		/// only if the ray is still on this same transform, and it is cleared only after a
		/// completed click.
		/// </summary>
		protected Transform tranByFuncBtnDown;

		/// <summary>
		/// ExecuteAction dispatches a menu release only when hitTran equals this transform recorded
		/// at menu press.
		/// </summary>
		protected Transform tranByMenuBtnDown;

		public Transform hitInfoTextTran;


		/// <summary>
		/// 当前手持物体，只针对以拿持方式操作的物体有效
		/// </summary>
		public Actor curHoldActor { get; protected set; }
		/// <summary>
		/// Drops the reference without sending DoWnFuncBtnUp to the actor.
		/// </summary>
		public void ClearCurHoldActor() {
			curHoldActor = null;
		}
		/// <summary>
		/// 当前正拿取的部件，拿取被拖动的部件，此时操作会单独操作该部件（仅限在对象忽略父子关系下操作）
		/// </summary>
		public Actor curGrabPartActorTemp { get; protected set; }
		/// <summary>
		/// 当前正拆卸的部件
		/// </summary>
		public Actor curDisasmPartActorTemp { get; protected set; }
		/// <summary>
		/// 当前抓取的物体
		/// </summary>
		public Actor curGrabActor { get; protected set; }
		/// <summary>
		/// 当前拆卸的部件
		/// </summary>
		public List<Actor> CurDisasmPartActorsList { get; protected set; } = new List<Actor>();	
		#endregion

		protected Actor curSelectedActor; // 选中的物体

		public bool overUI; //是否当前被UI遮挡

		private float grabbingLocalScale = 0.02f;
		private Vector3 grabbingLocalPos = new Vector3(0, 0, 0.02f);
		public abstract void Grabing(Transform _transform, float scale = 0.01f, float biasY = 0.02f, float biasZ = 0.02f);
		/// <summary>
		/// Depth along the ray, in ray-root local z, captured at press in disassemble mode and
		/// reused while dragging.
		/// </summary>
		protected float curDisasmPartActorDistance;
		/// <summary>
		/// Offset from the hit point to the part's pivot, so the dragged part keeps its grip point
		/// instead of snapping its pivot onto the ray.
		/// </summary>
		private Vector3 curDisasmPartOffsetOriPos;


		#region 生命周期函数
		/// <summary>
		/// 置入Ctrller属性以进行初始化
		/// </summary>
		public virtual void Initialize(Ctrller _ctrller) {
			myCtrller = _ctrller;
			if (myRayRootTran == null) {
				myRayRootTran = transform;
			}
			// HandRay's constructor reads myRayRootTran and myHandRayLaserType, so the fallback
			// above has to be applied before this line.
			handRay = new HandRay(this, laserWidth);
		}
		#endregion
		#region 拿取物体
		/// <summary>
		/// Called by HandRay.JudgeRayCast each frame; subclasses can override it to aim the ray
		/// differently.
		/// </summary>
		public virtual Ray CreateRay() {
			return new Ray(myRayRootTran.position, myRayRootTran.forward);
		}
		#endregion

		#region 每帧信息处理
		/// <summary>
		/// 手部输入设备Update，公共调用函数
		/// </summary>
		public virtual void ParseHandInfo() {
			if (handRay != null) {
				// Raycast comes first so HitInfo is up to date for anything that reads it later in
				// the frame.
				hittingObj = handRay.JudgeRayCast();
			}
			else {
				Debug.LogError("handRay不存在，请检查");
			}
			
			// handInput is not created here; if it is still null this throws a
			// NullReferenceException.
			handInput.ParseInputStatus();
			handPos = myRayRootTran.position;
			// overUI is used by ExecuteAction and the handlers to suppress presses made over UI.
			overUI = EventSystem.current.IsPointerOverGameObject();
		}
		#endregion

		#region 执行Actor函数
		/// <summary>
		/// Uses the ray from the last JudgeRayCast; the fallback goes through TransformPoint, so
		/// the distance there is in the root's local units and is scaled by the root's scale.
		/// </summary>
		public virtual Vector3 GetPoint(float distance) {
			if (handRay != null) {
				return handRay.MyRay.GetPoint(distance);
			}
			return myRayRootTran.TransformPoint(new Vector3(0, 0, distance));
		}
		/// <summary>
		/// 执行动作调用，由子类负责调用
		/// </summary>
		public virtual void ExecuteAction() {
			if (gameObjectByHitting == null) {
				hitTran = null;
			}
			else {
				hitTran = gameObjectByHitting.transform;
			}

			// Cases: nothing to nothing fires no event; A to nothing exits A; nothing to B enters
			// B; A to B exits A then enters B; A to A fires no event.
			if (hitTran == null) {
				if (preHitTran != null) {
					OnExitControl(preHitTran.gameObject);
				}
			}
			else {
				if (preHitTran != null) {
					if (hitTran!= preHitTran) {
						OnExitControl(preHitTran.gameObject);
						OnEnterControl(hitTran.gameObject);
					}
				}
				else {
					OnEnterControl(hitTran.gameObject);
				}
			}
			// Function press and all menu events are skipped over UI; function hold, function
			// release and double-click are always dispatched, and the hold and release handlers
			// check overUI themselves.
			if (handInput.funcBtnDown && !overUI) {
				OnDoWnFuncBtnDown();
			}
			if (handInput.funcBtn)
				OnDoWnFuncBtn();
			if (handInput.funcBtnUp)
				OnDoWnFuncBtnUp();
			if (handInput.menuBtnDown && !overUI)
				OnDoWnMenuBtnDown();
			if (handInput.menuBtn && !overUI)
				OnDoWnMenuBtn();
			// If the ray left the pressed object, the release is not handled and tranByMenuBtnDown
			// keeps its value until the next menu press overwrites it.
			if (handInput.menuBtnUp && !overUI && tranByMenuBtnDown == hitTran)
				OnDoWnMenuBtnUp();
			if (handInput.doubleClick)
				OnDoWnDoubleClick();
			// Stored last so the next frame's enter/exit comparison sees this frame's target.
			preHitTran = hitTran;
		}

		/// <summary>
		/// 设置当前抓取的物体
		/// </summary>
		/// <param name="willGrabActor">将要抓取的物体</param>
		public void SetCurGrabActor(Actor willGrabActor) {
			if (curGrabActor == null || curGrabActor != willGrabActor) {
				curGrabActor = willGrabActor;
			}
		}
		/// <summary>
		/// 取消当前抓取的物体
		/// </summary>
		/// <param name="willUngrabActor">将要放下的物体</param>
		public void UnsetCurGrabActor(Actor willUngrabActor) {
			// Clears only when the given actor is the current one, so releasing some other actor
			// does not drop the current grab.
			if (willUngrabActor == curGrabActor) {
				curGrabActor = null;
			}
		}

		#region 方便外部调用计算出的操作状态
		/// <summary>
		/// 判断当前射线按钮是否按下
		/// </summary>
		/// <returns></returns>
		public bool IsFuncButtonDown() {
			return handInput.funcBtnDown;
		}
		/// <summary>
		/// 判断当前射线按钮是否抬起
		/// </summary>
		/// <returns></returns>
		public bool IsFuncButtonUp() {
			return handInput.funcBtnUp;
		}
		/// <summary>
		/// 判断当前射线按钮是否处于持续状态
		/// </summary>
		/// <returns></returns>
		public bool IsFuncButtonHold() {
			return handInput.funcBtn;
		}
		/// <summary>
		/// 判断当前菜单按钮是否按下
		/// </summary>
		/// <returns></returns>
		public bool IsMenuButtonDown() {
			return handInput.menuBtnDown;
		}
		/// <summary>
		/// 判断当前菜单按钮是否抬起
		/// </summary>
		/// <returns></returns>
		public bool IsMenuButtonUp() {
			return handInput.menuBtnUp;
		}
		/// <summary>
		/// 判断当前菜单按钮是否处于持续状态
		/// </summary>
		/// <returns></returns>
		public bool IsMenuButtonHold() {
			return handInput.menuBtn;
		}
		#endregion

		#region UI射线检测相关
		/// <summary>
		/// -1 is the mouse pointer id in Unity's EventSystem; touch input passes its finger id.
		/// </summary>
		public static bool IsCursorOnUI(int inputID = -1) {
			return EventSystem.current.IsPointerOverGameObject(inputID);
		}
		#endregion

		/// <summary>
		/// 将物体位置移动到手前方（通过DoTween修改）
		/// </summary>
		/// <param name="gObj"></param>
		/// <param name="distance">β相当于视野边缘，移动后的物体最长边为2βtanγ（γ为视场角一半）观察角视物体最长边，β为观察物体距离对应unity尺寸</param>
		/// <param name="yBias"></param>
		/// <param name="loadedAction"></param>
		public virtual void AlignGameObjectAheadOfHand(GameObject gObj, float distance = 0.25f, float yBias = 0.025f, Action loadedAction = null) {
			Debug.Log("将物体移动到手前方：" + gameObject.name);
			// Bounds of the object are used to scale its longest side to a size that depends on
			// distance and view angle.
			Bounds bounds = CtrllerUtility.GetBounds(gObj);

			// Stays 1 except in the two third-person modes, where it becomes tan(half FOV) times
			// the head's world z scale; for example, FOV 60 and scale 1 give about 0.577.
			float radio = 1f;
			if (myCtrller.mInteractiveType == InteractiveType.Ctrller3rdPerson || myCtrller.mInteractiveType == InteractiveType.TouchCtrller3rdPSAtPad) {
				if (myCtrller.head.headRootTran != null) {
					radio = Mathf.Tan(myCtrller.head.myMainCam.fieldOfView * Mathf.Deg2Rad / 2) * myCtrller.head.headRootTran.lossyScale.z; //视角两等分
				}
				else {
					radio = Mathf.Tan(myCtrller.head.myMainCam.fieldOfView * Mathf.Deg2Rad / 2) * myCtrller.head.myMainCam.transform.lossyScale.z; ; //视角两等分
                }
				
			}
			// Factor that makes the longest bounds side equal distance times radio; for example,
			// distance 0.25, radio 0.577 and longest side 2 give 0.144 / 2 = 0.072. Zero-sized
			// bounds make this a division by zero.
			float scale = distance * radio / Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z); ;
			Vector3 targetScale = new Vector3(gObj.transform.lossyScale.x * scale, gObj.transform.lossyScale.y * scale, gObj.transform.lossyScale.z * scale); ;
			// Scaled offset from the bounds center to the pivot, added to the target so the visual
			// center, not the pivot, ends up in front of the hand.
			Vector3 biasToCenterByScale = (gObj.transform.position - bounds.center) * scale;
			// Parented before tweening so the object keeps following the hand afterwards;
			// SetParent keeps its world position here.
			gObj.transform.SetParent(myRayRootTran);
			// The target is computed once, at call time: distance ahead of and yBias above the ray
			// root in its local space. The move takes 0.3 s, and loadedAction runs when it
			// completes.
			gObj.transform.DOMove(myRayRootTran.TransformPoint(new Vector3(0, yBias, distance)) + biasToCenterByScale, 0.3f, false).onComplete =
				() => {
					loadedAction?.Invoke();
				};
			gObj.transform.DOScale(targetScale, 0.3f);
		}

		#endregion
		#region 执行Actor触发函数
		/// <summary>
		/// 当前Hand选择Actor为选中物体
		/// </summary>
		/// <param name="_actor">Actor物体</param>
		public void Select(Actor _actor) {
			OnSelect(_actor);
		}
		/// <summary>
		/// 重置当前拿持物体，使其回到原位
		/// </summary>
		public void ResetCurGrabPartActor() {
			if (curGrabPartActorTemp != null) {
				// BackToOri(true) sends the actor back to its original pose before the reference
				// is dropped.
				curGrabPartActorTemp.BackToOri(true);
				curGrabPartActorTemp = null;
			}
		}
		/// <summary>
		/// 重置当前拆卸物体，使其回到原位
		/// </summary>
		public void ResetCurDisasmPartActorsList() {
			if (curDisasmPartActorTemp != null) {
				curDisasmPartActorTemp.BackToOri(true);
				curDisasmPartActorTemp = null;
			}
			// The list is not cleared, so every part in it is sent back again on each later call.
			if (CurDisasmPartActorsList == null || CurDisasmPartActorsList.Count == 0) {
				return;
			}
			foreach (var actor in CurDisasmPartActorsList) {
				actor.BackToOri(true);
			}
		}
		public void OnEnterControl(GameObject control) {
			// Layer 5 is Unity's built-in UI layer.
			if (control.layer == 5) { //过滤掉UI
				return;
			}
			// A disabled Actor is skipped, but the interface receivers below are still notified.
			Actor actor = control.GetComponentInParent<Actor>();
			if (actor != null && actor.enabled) {
				actor.DoWnHandEnter(this);
			}
			IEnterExit[] es = control.GetComponentsInParent<IEnterExit>();
			if (es != null) {
				foreach (var f in es) {
					f.OnHandEnter(this);
				}
			}
			
			try {
				// DontRequireReceiver means objects without an OnMouseEnter method are ignored;
				// the hand is passed as the argument.
				control.SendMessage("OnMouseEnter", this, SendMessageOptions.DontRequireReceiver);
			}
			catch (Exception e) {
				Debug.Log(e.Message);
			}
		}
		public void OnExitControl(GameObject control) {
			if (control.layer == 5) { //过滤掉UI
				return;
			}
			Actor actor = control.GetComponentInParent<Actor>();
			if (actor != null && actor.enabled) {
				actor.DoWnHandExit(this);
			}
			IEnterExit[] es = control.GetComponentsInParent<IEnterExit>();
			if (es != null && es.Length > 0) {
				foreach (var f in es) {
					f.OnHandExit(this);
				}
			}
			try {
				control.SendMessage("OnMouseExit", this, SendMessageOptions.DontRequireReceiver);
			}
			catch (Exception e) {
				Debug.Log(e.Message);
			}
		}
		/// <summary>
		/// 射线按钮被按下调用方法 首先获取射线打到的物体，根据当前操作模式拿取、拆卸或触发物体上的Actor与接口，
		/// 并通过SendMessage方法调用物体挂载的方法OnMouseDown
		/// </summary>
		protected virtual void OnDoWnFuncBtnDown() {
			// Also records the press target used by the release handler to recognise a click.
			Actor tempActor = hitTran?.GetComponentInParent<Actor>();
			tranByFuncBtnDown = hitTran;
			// Grab mode takes precedence over disassemble mode when both flags are set; WalkArea
			// actors are never grabbed or disassembled.
			if (myCtrller.AllowGrabActor) {
				if (tempActor != null && (!(tempActor is WalkArea))) {//拿持式对象，可拿取部分
					curGrabPartActorTemp = tempActor;
					// Pulls the part 0.25 units ahead of the hand and rescales it to fit the view;
					// it returns to its original place on release.
					AlignGameObjectAheadOfHand(curGrabPartActorTemp.gameObject, 0.25f);
				}
			}
			else if (myCtrller.AllowDisasmActor) {
				if (tempActor != null && (!(tempActor is WalkArea))) {//拿持式对象，可拿取部分
					curDisasmPartActorTemp = tempActor;
					if (!CurDisasmPartActorsList.Contains(curDisasmPartActorTemp)) {
						CurDisasmPartActorsList.Add(curDisasmPartActorTemp);
					}
					// Example: with a ray-root scale of 1 and a hit 2 units ahead, this is 2, and
					// OnDoWnFuncBtn then keeps the part at GetPoint(2) plus the offset.
					curDisasmPartActorDistance = myRayRootTran.InverseTransformPoint(HitInfo.point).z;
					curDisasmPartOffsetOriPos = curDisasmPartActorTemp.transform.position - HitInfo.point;
				}		
			}
			else {
				if (tempActor != null && tempActor.enabled) {
					// Once held, this actor receives hold and release even if the ray moves off
					// it.
					curHoldActor = tempActor;
					tempActor.DoWnFuncBtnDn(this);
				}
				
				// With nothing hit, the null-conditional yields null and the loop is skipped.
				IFuncBtnDn[] ios = hitTran?.GetComponentsInParent<IFuncBtnDn>();
				if (ios != null && ios.Length > 0) {
					for (int i = 0; i < ios.Length; i++) {
						ios[i].IActWnFuncBtnDn(this);
					}
				}
				
				try {
					if (hitTran != null) {
						hitTran.gameObject.SendMessage("OnMouseDown", this, SendMessageOptions.DontRequireReceiver);
					}
				}
				catch (Exception e) {
					Debug.Log(e.Message);
				}
			}
		}
		protected virtual void OnDoWnFuncBtn() {
			if (myCtrller.AllowGrabActor) {
				if (curGrabPartActorTemp != null) { //附加功能，拿取移动物体后旋转
					// Spins the grabbed part around world up at 30 degrees per second while the
					// button is held.
					curGrabPartActorTemp.transform.Rotate(Vector3.up, 30 * Time.deltaTime, Space.World);
				}
			}
			else if (myCtrller.AllowDisasmActor) {
				if (curDisasmPartActorTemp != null) {
					if (handRay != null) {
						curDisasmPartActorTemp.transform.position = handRay.MyRay.GetPoint(curDisasmPartActorDistance) + curDisasmPartOffsetOriPos;
					}
					else {
						curDisasmPartActorTemp.transform.position = myRayRootTran.TransformPoint(new Vector3(0, 0, curDisasmPartActorDistance)) + curDisasmPartOffsetOriPos;
					}
				}
			}
			else {
				// The held actor gets its hold call before the UI check, so dragging continues
				// over UI.
				if (curHoldActor != null && curHoldActor.enabled) {
					curHoldActor.DoWnFuncBtnHold(this);
				}
				if (overUI)
					return;

				IFuncBtnHold[] ios = hitTran?.GetComponentsInParent<IFuncBtnHold>();
				// Interface hold needs a recorded press, but not that the ray is still on the
				// pressed transform.
				if (ios != null && ios.Length > 0 && tranByFuncBtnDown != null) {
					for (int i = 0; i < ios.Length; i++) {
						ios[i].IActWnFuncBtnHold(this);
					}
				}

				try {
					hitTran?.gameObject.SendMessage("OnMouseDrag", this, SendMessageOptions.DontRequireReceiver);
				}
				catch (Exception e) {
					Debug.Log(e.Message);
				}
			}

		}

		/// <summary>
		/// 射线按钮抬起
		/// </summary>
		protected virtual void OnDoWnFuncBtnUp() {
			if (myCtrller.AllowGrabActor) {
				if (curGrabPartActorTemp != null) {
					// Releasing in grab mode always sends the part back to where it came from.
					curGrabPartActorTemp.BackToOri(true);
					curGrabPartActorTemp = null;
				}
			}
			else if (myCtrller.AllowDisasmActor) {
				if (curDisasmPartActorTemp != null) {
					// The part stays where it was dragged and remains in CurDisasmPartActorsList
					// until ResetCurDisasmPartActorsList.
					curDisasmPartActorTemp = null;
				}
			}
			else {
				Actor tempActor = hitTran?.GetComponentInParent<Actor>();
				// The held actor is released wherever the ray is; otherwise the actor under the
				// ray gets the release only for a click on the same transform, not over UI.
				if (curHoldActor != null && curHoldActor.enabled) {
					curHoldActor.DoWnFuncBtnUp(this);
					curHoldActor = null;
				}
				else if (tempActor != null && tempActor.enabled) {
					if (!overUI && hitTran == tranByFuncBtnDown) {
						tempActor.DoWnFuncBtnUp(this);
					}
					else {
						Debug.Log("未在同一个物体上完成按下抬起的连续事件，不算点击");
					}
				}

				// Interfaces, OnMouseUp and selection run only for a completed click;
				// tranByFuncBtnDown is cleared only in this case.
				if (!overUI && hitTran == tranByFuncBtnDown) {
					IFuncBtnUp[] ios = hitTran?.GetComponentsInParent<IFuncBtnUp>();
					if (ios != null) {
						if (hitTran == tranByFuncBtnDown) {
							for (int i = 0; i < ios.Length; i++) {
								ios[i].IActWnFuncBtnUp(this);
							}
						}
						else {
							Debug.Log("未在同一个物体上完成按下抬起的连续事件，不算点击");
						}
					}

					try {
						hitTran?.gameObject.SendMessage("OnMouseUp", this, SendMessageOptions.DontRequireReceiver);
					}
					catch (Exception e) {
						Debug.Log(e.Message);
					}
					// A null tempActor here deselects the previously selected actor.
					OnSelect(tempActor);
					tranByFuncBtnDown = null;
				}

			}
        }

		/// <summary>
		/// 射线菜单按钮按下
		/// </summary>
	    protected virtual void OnDoWnMenuBtnDown() {
		    Actor tempActor = hitTran?.GetComponentInParent<Actor>();
		    tranByMenuBtnDown = hitTran;

		    if (tempActor != null && tempActor.enabled) {
			    tempActor.DoWnMenuBtnDn(this);
		    }

		    IMenuBtnDn[] ios = hitTran?.GetComponentsInParent<IMenuBtnDn>();
		    if (ios != null) {
			    for (int i = 0; i < ios.Length; i++) {
				    ios[i].IActWnMenuBtnDn(this);
			    }
		    }

		    try {
			    hitTran?.gameObject.SendMessage("OnMenuBtnDown", this, SendMessageOptions.DontRequireReceiver);
		    }
		    catch (Exception e) {
			    Debug.Log(e.Message);
		    }
	    }

		/// <summary>
		/// 射线菜单按钮持续按下
		/// </summary>
	    protected virtual void OnDoWnMenuBtn() {
			Actor tempActor = hitTran?.GetComponentInParent<Actor>();
			if (tempActor != null && tempActor.enabled) {
				tempActor.DoWnMenuBtnHold(this);
			}
			IMenuBtnHold[] ios = hitTran?.GetComponentsInParent<IMenuBtnHold>();
			// Unity's object-to-bool conversion: true only when a menu press target was recorded
			// and still exists.
			if (ios != null && tranByMenuBtnDown) {
				for (int i = 0; i < ios.Length; i++) {
					ios[i].IActWnMenuBtnHold(this);
				}
			}
			try {
				hitTran?.gameObject.SendMessage("OnMenuBtnHold", this, SendMessageOptions.DontRequireReceiver);
			}
			catch (Exception e) {
				Debug.Log(e.Message);
			}
		}

		/// <summary>
		/// 射线菜单按钮抬起
		/// </summary>
	    protected virtual void OnDoWnMenuBtnUp() {
			Actor tempActor = hitTran?.GetComponentInParent<Actor>();
			if (tempActor != null && tempActor.enabled) {
				if (hitTran == tranByMenuBtnDown) {
					tempActor.DoWnMenuBtnUp(this);
				}
				else {
					Debug.Log("未在同一个物体上完成按下抬起的连续事件，不算点击");
				}
			}
			IMenuBtnUp[] ios = hitTran?.GetComponentsInParent<IMenuBtnUp>();
			if (ios != null && ios.Length > 0) {
				if (hitTran == tranByMenuBtnDown) {
					for (int i = 0; i < ios.Length; i++) {
						ios[i].IActWnMenuBtnUp(this);
					}
				}
				else {
					Debug.Log("未在同一个物体上完成按下抬起的连续事件，不算点击");
				}
			}
			try {
				hitTran?.gameObject.SendMessage("OnMenuBtnUp", this, SendMessageOptions.DontRequireReceiver);
			}
			catch (Exception e) {
				Debug.Log(e.Message);
			}
			// Cleared after every handled release, whether or not it counted as a click.
			tranByMenuBtnDown = null;
		}
		/// <summary>
		/// 射线按钮双击
		/// </summary>
		protected virtual void OnDoWnDoubleClick() {
			Actor actor = hitTran?.GetComponentInParent<Actor>();
			if (actor != null && actor.enabled) {
				actor.DoWnFuncBtnDoubleClick(this);
			}
			IFuncBtnDoubleClick[] es = hitTran?.GetComponentsInParent<IFuncBtnDoubleClick>();
			if (es != null && es.Length > 0) {
				for (int i = 0; i < es.Length; i++) {
					es[i].IActWnFuncBtnDoubleClick(this);
				}
			}
			try {
				// SendMessageUpwards reaches the hit object and all its ancestors, unlike the
				// other handlers, which message only the hit object.
				hitTran?.gameObject.SendMessageUpwards("DoWnDoubleClick", this, SendMessageOptions.DontRequireReceiver);
			}
			catch (Exception e) {
				Debug.Log(e.Message);
			}
		}

		/// <summary>
		/// 当前Hand选择Actor为选中物体
		/// </summary>
		/// <param name="_actor">选中物体</param>
		protected virtual void OnSelect(Actor _actor) {
			// Selecting the same actor again skips Unselect and calls Select once more; passing
			// null unselects the old actor and leaves nothing selected.
			if (curSelectedActor != null) {//历史选中物体
				if (curSelectedActor!=_actor) {//历史选中物体不是本次选中物体 重置历史选中物体
					curSelectedActor.Unselect(this);
					curSelectedActor = null;
				}
			}
			if (_actor != null) {//重置选中物体
				curSelectedActor = _actor;
				curSelectedActor.Select(this);
			}
		}
		#endregion
	}

}
