/*
 * Builds and updates the visible laser for one Hand and performs its raycast. The constructor
 * creates a hit-point sphere with its collider removed and, by laser type, a cylinder, a
 * LineRenderer or a prefab attached to the sphere. Each frame JudgeRayCast casts up to maxDist, or
 * up to a UI limit if one is set, and copies the result into Hand.HitInfo. LimitLaserDistance may
 * be called any number of times before SetLaserLine or SetLaserLinePart, which resolve the length,
 * place the visuals and then clear the limit, so a limit lasts for one frame only.
 */
using System;
using UnityEngine;

namespace GeneralCtrller {
	/// <summary>
	/// 手的射线属性，包含射线形状显示，射线点击控制等，可继续扩展
	/// </summary>
	public class HandRay {
        private Hand myHand;
		protected Ray ray;
		public Ray MyRay{get { return ray; }}
		public RaycastHit rayHitInfo;

		/// <summary>
		/// Cap on the raycast and on the drawn laser length when nothing is hit.
		/// </summary>
		private float maxDist = 100f;
		private float laserThickness = 0.001f;
		private float laserHitScale = 0.005f;
		/// <summary>
		/// -1 means no limit; LimitLaserDistance sets it and the SetLaserLine methods reset it.
		/// </summary>
		private float distanceLimitByUI = -1; //当射线碰到UI时，相当于被限制距离，此时将射线限定在UI前段

		internal float laserLength; // 射线长度
		public bool hittingObj; // 射线照到物品的状态

        private GameObject hitPointGObj; // 射线落点物体
		private Transform laserLineTran; // 射线线条，物理激光的方式
		private LineRenderer laserLine; // 射线线条，计算渲染的方式

		public HandRay(Hand _myHand, float width) {
            myHand = _myHand;
            laserThickness = width;
            // The marker is four times the laser width; for example, width 0.002 gives 0.008.
            laserHitScale = laserThickness*4;
            if (myHand.myHandRayLaserType != HandRayLaserType.Empty) {
	            hitPointGObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                hitPointGObj.name = "hitPointGObj";
                hitPointGObj.transform.SetParent(myHand.myRayRootTran, false);
                hitPointGObj.transform.localScale = new Vector3(laserHitScale, laserHitScale, laserHitScale);
                // Parked 100 local units ahead and hidden until the first SetLaserLine places it.
                hitPointGObj.transform.localPosition = new Vector3(0, 0, 100);
                hitPointGObj.SetActive(false);
                hitPointGObj.GetComponent<MeshRenderer>().material = Resources.Load<Material>("AttachObj/LaserPointMat");

				// Removing the collider stops the ray from hitting its own marker.
				UnityEngine.Object.DestroyImmediate(hitPointGObj.GetComponent<SphereCollider>());

                switch (myHand.myHandRayLaserType) {
	                case HandRayLaserType.Solid: {
		                // An existing child named LaserLineTran is reused as is; a newly created
		                // cylinder starts with zero length because laserLength is still 0.
		                laserLineTran = myHand.myRayRootTran.Find("LaserLineTran");
		                if (laserLineTran == null) {
			                laserLineTran = GameObject.CreatePrimitive(PrimitiveType.Cylinder).transform;
			                laserLineTran.GetComponent<MeshRenderer>().material = Resources.Load<Material>("AttachObj/SolidLaserLineMat");
			                laserLineTran.SetParent(myHand.myRayRootTran);
			                laserLineTran.localScale = new Vector3(laserThickness, laserThickness, laserLength);
			                UnityEngine.Object.DestroyImmediate(laserLineTran.GetComponent<Collider>());
		                }
						
		                break;
	                }
	                case HandRayLaserType.LineRender: {
		                laserLine = myHand.myRayRootTran.GetComponentInChildren<LineRenderer>();
		                if (laserLine == null) {
			                laserLine = myHand.myRayRootTran.gameObject.AddComponent<LineRenderer>();
		                }
		                // Tapers from zero at the root to full thickness; local space keeps the
		                // points attached to the ray root, and SetLaserLine moves point 1.
		                laserLine.startWidth = 0;
		                laserLine.endWidth = laserThickness;
		                laserLine.useWorldSpace = false;
		                break;
	                }
	                case HandRayLaserType.Part: {
		                // The prefab is parented to the marker sphere, so in Part mode it moves
		                // and scales with the marker.
		                laserLineTran = GameObject.Instantiate(Resources.Load<Transform>("AttachObj/LaserTran"));
		                laserLineTran.transform.SetParent(hitPointGObj.transform, false);
		                laserLineTran.transform.localScale = new Vector3(1, 1, 1);
		                Resources.UnloadUnusedAssets();
		                break;
	                }
                }
			}
		}
		#region 每帧信息处理
		/// <summary>
		/// 判断是否击中物体
		/// </summary>
		/// <returns></returns>
		public bool JudgeRayCast() {
			ray = myHand.CreateRay();
			// The mask excludes layers 10 and 2, the built-in Ignore Raycast layer. A limit of
			// exactly 0 is not below 0, so it is used as the cast distance and nothing can be hit.
			hittingObj = Physics.Raycast(ray,out rayHitInfo, distanceLimitByUI < 0 ? maxDist : distanceLimitByUI,~(1 << 10 | 1 << 2));
			myHand.HitInfo = rayHitInfo;
			return hittingObj;
		}
		/// <summary>
		/// 设置激光线距离等属性
		/// </summary>
		public void SetLaserLine() {
			// A zero hit distance is read as no hit. With hit 3 and limit 1.5 the length is 1.5;
			// with no hit and limit 1.5 it is 1.5 with the marker shown; with no hit and no limit
			// it is 100 with the marker hidden.
			if (distanceLimitByUI > 0) {
				if (rayHitInfo.distance > 0) {
                    laserLength = Mathf.Min(rayHitInfo.distance, distanceLimitByUI);
                }
				else {
					laserLength = distanceLimitByUI;
                }
                if (myHand.handRayLaserVisible) {
					hitPointGObj.SetActive(true);
				}
			}
			else {
				if (rayHitInfo.distance > 0) {
					laserLength = rayHitInfo.distance;
                    if (myHand.handRayLaserVisible) {
						hitPointGObj.SetActive(true);
					}
				}
				else {
					laserLength = maxDist;
					if (myHand.handRayLaserVisible) {
						hitPointGObj.SetActive(false);
					}
				}
			}

			if (myHand.handRayLaserVisible) {
				// Placed along the root's forward in world units and turned to face the same way
				// as the head.
				hitPointGObj.transform.position = myHand.myRayRootTran.position + myHand.myRayRootTran.forward * laserLength;
				hitPointGObj.transform.forward = myHand.MyCtrller.head.transform.forward;

				switch (myHand.myHandRayLaserType) {
					case HandRayLaserType.Solid:
						// Divides by the head's world z scale to get the cylinder's local length,
						// and centers it at half that length so it spans from the root to the tip.
						float localDistance = laserLength / myHand.MyCtrller.head.transform.lossyScale.z;
						laserLineTran.gameObject.SetActive(true);
						laserLineTran.localScale = new Vector3(laserThickness, laserThickness, localDistance);
						laserLineTran.localPosition = new Vector3(0, 0, localDistance / 2);
						break;
					case HandRayLaserType.LineRender:
						laserLine.enabled = true;
						laserLine.SetPosition(1, new Vector3(0, 0, laserLength));
						break;
					case HandRayLaserType.Part:
						// The marker grows with distance; for example, 0.002 × 2 / 0.4 = 0.01.
						float scale = laserThickness * laserLength / 0.4f;
						hitPointGObj.transform.localScale = new Vector3(scale, scale, scale);
						break;
				}
            }
            else {
                hitPointGObj.SetActive(false);
                if (myHand.myHandRayLaserType == HandRayLaserType.Solid) {
	                laserLineTran.gameObject.SetActive(false);
				}
                else if (myHand.myHandRayLaserType == HandRayLaserType.LineRender) {
	                laserLine.enabled = false;
				}
            }

			// Reset so a UI limit applies only to the frame in which it was set.
			distanceLimitByUI = -1; //不论如何都会重置最大距离以保证下一帧射线是否照射到UI
		}
		/// <summary>
		/// 限制射线最远距离
		/// </summary>
		/// <param name="_distanceToUI"></param>
		public void LimitLaserDistance(float _distanceToUI) {
			// Negative values are ignored; repeated calls keep the smallest, so 2 and then 1.2
			// leave 1.2.
			if (_distanceToUI < 0)
				return;
			if (distanceLimitByUI < 0) {
				distanceLimitByUI = _distanceToUI;
			}
			else {
				distanceLimitByUI = Mathf.Min(distanceLimitByUI, _distanceToUI);
			}
		}

		/// <summary>
		/// Same as SetLaserLine, except that in Part mode the marker's scale is left unchanged.
		/// </summary>
		public void SetLaserLinePart() {
			if (distanceLimitByUI > 0) {
				if (rayHitInfo.distance > 0) {
					laserLength = Mathf.Min(rayHitInfo.distance, distanceLimitByUI);
				}
				else {
					laserLength = distanceLimitByUI;
				}
				if (myHand.handRayLaserVisible) {
					hitPointGObj.SetActive(true);
				}
			}
			else {
				if (rayHitInfo.distance > 0) {
					laserLength = rayHitInfo.distance;
					if (myHand.handRayLaserVisible) {
						hitPointGObj.SetActive(true);
					}
				}
				else {
					laserLength = maxDist;
					if (myHand.handRayLaserVisible) {
						hitPointGObj.SetActive(false);
					}
				}
			}

			if (myHand.handRayLaserVisible) {
				hitPointGObj.transform.position = myHand.myRayRootTran.position + myHand.myRayRootTran.forward * laserLength;
				hitPointGObj.transform.forward = myHand.MyCtrller.head.transform.forward;

				switch (myHand.myHandRayLaserType) {
					case HandRayLaserType.Part:
						break;
					case HandRayLaserType.Solid:
						float localDistance = laserLength / myHand.MyCtrller.head.transform.lossyScale.z;
						laserLineTran.gameObject.SetActive(true);
						laserLineTran.localScale = new Vector3(laserThickness, laserThickness, localDistance);
						laserLineTran.localPosition = new Vector3(0, 0, localDistance / 2);
						break;
					case HandRayLaserType.LineRender:
						laserLine.enabled = true;
						laserLine.SetPosition(1, new Vector3(0, 0, laserLength));
						break;
				}
			}
			else {
				hitPointGObj.SetActive(false);
				if (myHand.myHandRayLaserType == HandRayLaserType.Solid) {
					laserLineTran.gameObject.SetActive(false);
				}
				else if (myHand.myHandRayLaserType == HandRayLaserType.LineRender) {
					laserLine.enabled = false;
				}
			}
			distanceLimitByUI = -1; //不论如何都会重置最大距离以保证下一帧射线是否照射到UI
		}
		#endregion
	}
}
