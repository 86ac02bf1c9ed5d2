/*
 * Tracks which packaged scene is the main one, which was shown before, and which is shown now. It
 * switches between them by handing a unit's url and thumbnail to ResManager's bundle loader. Each
 * load path appends actionLoadedNewSene to the caller's completion action and stores the
 * camera-alignment flag. Once an AsyncOperation passed in through WaitCussUnit reports done,
 * Update either aligns the controller head to the loaded scene's camera or restores a deferred
 * view, then clears the operation. LoadTransitionScene shows a portal in front of the head during
 * a load, and UnloadTransitionScene animates it away. Scene lists come from
 * SystemSetting.Instance.cussSceneUnits, whose first entry seeds the main and current scene in
 * Awake.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

namespace NorriVan
{
	/// <summary>
	/// 用于
	/// 记录 博物馆的场景
	/// 用于 连接各个 的场景
	/// </summary>
	public class CussesManager : MonoBehaviour {
		/// <summary>
		/// Set in Awake to the most recently awakened component.
		/// </summary>
		public static CussesManager Instance = null;

		#region 博物馆场景 保持<初始阶段赋值>，非实例化后调用 DontDestroyOnLoad
		private CussUnit mainSceneUnit;//主场景，非每次加载都更改。除非这个主场景就没有，而加载的本来有的目标场景

		/// <summary>
		/// LoadCussSrc fills this from curSceneUnit just before loading a scene built from a path;
		/// BackPreSceneUnit falls back to the first configured unit while it is still null.
		/// </summary>
		private CussUnit preSceneUnit;//上一次加载的场景

		private CussUnit curSceneUnit;//当前加载场景
		#endregion

		/// 博物馆场景初始 转场门 Portal

		public Transform transitionScenePrefab;//转场 的 场景
		/// <summary>
		/// Refers to the last portal made by LoadTransitionScene and is overwritten on each call.
		/// </summary>
		public Transform TransitionScenePortalTran {//加载新场景前，作为转场 的 门 portal
			private set;
			get;
		}

		/// <summary>
		/// Stays non-null from WaitCussUnit until Update sees isDone, handles it once and sets it
		/// back to null.
		/// </summary>
		AsyncOperation asyncOperation;//被观察的异步加载
		/// <summary>
		/// Read by Update when the watched operation finishes, and reset to false after the
		/// alignment branch has run.
		/// </summary>
		public bool alignMainCamera {//是否要对准新场景中的相机
			protected set;
			get;
		}

		/// <summary>
		/// Picked by Update from the loaded cameras; it is disabled together with its
		/// AudioListener, and only its transform is used to align the head.
		/// </summary>
		Camera myMainCamera;
		/// <summary>
		/// A point in front of myMainCamera: its first child, or a new child placed 1.5 units ahead
		/// on local z, passed with the camera to AlignHeadToPreCam.
		/// </summary>
		Transform myMainCameraTarget;

		#region 更新视点的 Action
		/// <summary>
		/// Appended to every load's completion action by LoadSceneUnitToMain and LoadSceneUnit, so
		/// subscribers run after the caller's own action.
		/// </summary>
		public Action actionLoadedNewSene;//当加载新场景成功时，执行该动作
		#endregion


		#region  Untility 加载  SceneUnits 的4个参数: 是否对准主相机 / 加载成功后的动作 / 加载过程中的进度 / 加载失败后的动作
		//加载SceneUnit
		public void LoadSceneUnitToMain(CussUnit _sceneUnit, bool _alignMainCamera = false, Action loadedAction = null, Action<float> _progress = null, Action<string> loadedFail = null) {
			// A null unit returns before anything is loaded or recorded, and none of the callbacks
			// run.
			if (_sceneUnit == null) {
				return;
			}

			///更新观看视点
			loadedAction += delegate{
				// The field is read when the load completes, not when this method runs, so
				// handlers added in between still fire.
				if (actionLoadedNewSene != null) {
					actionLoadedNewSene();
				}
			};

			// Stored before the loader starts so that Update sees this load's flag when its
			// operation finishes.
			this.alignMainCamera = _alignMainCamera;
			ResManager.Instance.LoadBundleSceneFromStreamingAssetsPath(_sceneUnit.url, _sceneUnit.thumbnail, loadedAction, _progress, loadedFail);
			// Unlike LoadSceneUnit, this also makes the unit the main scene that BackMainSceneUnit
			// returns to.
			mainSceneUnit = _sceneUnit;
			curSceneUnit = _sceneUnit;
		}

		//返回主场景
		public void BackMainSceneUnit(bool _alignMainCamera = false, Action loadedAction = null, Action<float> _progress = null, Action<string> loadedFail = null) {
			// With no main scene recorded, the first configured unit is used; with an empty list
			// the call does nothing.
			if (mainSceneUnit == null) {
				if (SystemSetting.Instance.cussSceneUnits.Count > 0) {
					mainSceneUnit = SystemSetting.Instance.cussSceneUnits[0];
				}
				if (mainSceneUnit == null) {
					return;
				}
			}
			LoadSceneUnitToMain(mainSceneUnit, _alignMainCamera, loadedAction, _progress, loadedFail);
		}

		//被调用的，私有的加载，不更新主场景，不添加加载新场景，用于相对加载场景，返回前或后的一个场景
		void LoadSceneUnit(CussUnit _sceneUnit, bool _alignMainCamera = false, Action loadedAction = null, Action<float> _progress = null, Action<string> loadedFail = null) {
			if (_sceneUnit == null) {
				return;
			}

			///更新观看视点
			loadedAction += delegate{
				if (actionLoadedNewSene != null) {
					actionLoadedNewSene();
				}
			};

			this.alignMainCamera = _alignMainCamera;
			ResManager.Instance.LoadBundleSceneFromStreamingAssetsPath(_sceneUnit.url, _sceneUnit.thumbnail, loadedAction, _progress, loadedFail);
			// Only the current scene changes here; mainSceneUnit and preSceneUnit are left to the
			// callers.
			curSceneUnit = _sceneUnit;
		}

		//返回前一个场景
		public void BackPreSceneUnit(bool _alignMainCamera = false, Action loadedAction = null, Action<float> _progress = null, Action<string> loadedFail = null) {
			// Same fallback as BackMainSceneUnit: the first configured unit, or no action when the
			// list is empty.
			if (preSceneUnit == null) {
				if (SystemSetting.Instance.cussSceneUnits.Count > 0) {
					preSceneUnit = SystemSetting.Instance.cussSceneUnits[0];
				}
				if (preSceneUnit == null) {
					return;
				}
			}

			///更新观看视点：由 LoadSceneUnit 添加（此处再添加会执行两次）

			Debug.Log("preSceneUnit.url : " + preSceneUnit.url);

			LoadSceneUnit(preSceneUnit, _alignMainCamera, loadedAction, _progress, loadedFail);
			curSceneUnit = preSceneUnit;
		}
		#endregion


		#region 场景加载过程中的一系列过渡动作，以及场景加载完成后的 观看视点的更新
		//被观察异步
		public void WaitCussUnit(AsyncOperation async) {
			// Only the latest operation is watched; a second call before the first finishes
			// replaces it, and Update handles just that one.
			asyncOperation = async;
		}

		public Transform LoadTransitionScene(Texture2D sceneThumbnail) {
			// Without a controller manager or head, no portal is made and null is returned.
			if (GeneralCtrller.CtrllerManager.instance != null && GeneralCtrller.CtrllerManager.instance.myCtrller.head != null) {
				//计算缩放比
				float buildModelScale = (Mathf.Tan(Mathf.Deg2Rad * (GeneralCtrller.CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView / 2)) * 0.8f);
				buildModelScale = Mathf.Abs (buildModelScale);

				//设置装载车载宇宙 的 3Dbuild
				if (GeneralCtrller.CtrllerManager.instance.myCtrller.head.mainCams != null && GeneralCtrller.CtrllerManager.instance.myCtrller.head.mainCams.Length > 1) {
					// With more than one main camera the portal is parented to the head root,
					// otherwise to the single main camera; either way it sits one unit ahead on
					// local z.
					TransitionScenePortalTran = GameObject.Instantiate<Transform> (transitionScenePrefab, GeneralCtrller.CtrllerManager.instance.myCtrller.head.headRootTran);
				} else {
					TransitionScenePortalTran = GameObject.Instantiate<Transform> (transitionScenePrefab, GeneralCtrller.CtrllerManager.instance.myCtrller.head.myMainCam.transform);
				}
				TransitionScenePortalTran.localPosition = new Vector3 (0, 0, 1);
				TransitionScenePortalTran.localScale = new Vector3 (buildModelScale, buildModelScale, buildModelScale / 2);

				// The prefab must contain children named exactly "Particle System" and
				// "PortalThumbnail" for these lookups.
				TransitionScenePortalTran.Find ("Particle System").localScale = new Vector3 (buildModelScale, buildModelScale / 2 , buildModelScale);

				//换门上的贴图为要进入的3D场景的 缩略图
				if (sceneThumbnail != null) {
					// The thumbnail is set as both the base map and the emission map of the door's
					// material.
					TransitionScenePortalTran.Find ("PortalThumbnail").GetComponent<MeshRenderer> ().material.SetTexture ("_BaseMap", sceneThumbnail);
					TransitionScenePortalTran.Find ("PortalThumbnail").GetComponent<MeshRenderer> ().material.SetTexture ("_EmissionMap", sceneThumbnail);
				}

				//改名
				TransitionScenePortalTran.name = "PortalTran";

				return TransitionScenePortalTran;
			}
			return null;
		}
		/// <summary>
		/// Sets the Animator's Close flag, then grows the portal by 8% per frame for time seconds
		/// before destroying it. For example, 0.5 s at 60 fps is about 30 frames, so the scale ends
		/// near 1.08^30 ≈ 10 times its start. sceneTransition must carry an Animator.
		/// </summary>
		public IEnumerator UnloadTransitionScene(Transform sceneTransition, float time) {
			sceneTransition.GetComponent<Animator> ().SetBool ("Close", true);

			float startTime = Time.time;
			while (Time.time - startTime < time) {
				sceneTransition.localScale *= 1.08f;
				yield return 0;
			}

			Destroy (sceneTransition.gameObject);
			yield return 0;
		}

		/// <summary>
		/// Resolves a name or path to a CussUnit and loads it without changing the main scene. In
		/// the Windows editor a slash or backslash marks a path; on other platforms a colon does
		/// too. Path input builds a new unit whose thumbnail url is the path itself, records the
		/// current scene as previous, and appends the unit to listOfCussUnits.
		/// </summary>
		public void LoadCussSrc(string cussNameOrUrl, bool _alignMainCamera = false, Action loadedAction = null, Action<float> _progress = null, Action<string> loadedFail = null) {
			Debug.Log ("cussNameOrUrl : " + cussNameOrUrl);

			string assetUrl = "";

			if (Application.platform == RuntimePlatform.WindowsEditor) {
				if (cussNameOrUrl.Contains("/") || cussNameOrUrl.Contains("\\")) {
					assetUrl = cussNameOrUrl;

					CussUnit cu = new CussUnit ();
					cu.url = assetUrl;
					cu.name = Path.GetFileNameWithoutExtension(assetUrl);
					cu.para = "";
					cu.thumbnailUrl = cussNameOrUrl;
					preSceneUnit = curSceneUnit;
					listOfCussUnits.Add (cu);
					LoadSceneUnit (cu, _alignMainCamera, loadedAction, _progress, loadedFail);
					return;
				} else {
					// A bare name is compared case-insensitively with each configured unit's file
					// name without extension, first with "[cuss]" removed and then as is. For
					// example, "Hall" matches a url ending in "[cuss]hall.bundle". The first match
					// is loaded, an unmatched name does nothing, and this path leaves preSceneUnit
					// unchanged.
					for (int i = 0; i < SystemSetting.Instance.cussSceneUnits.Count; i++) {
						if (Path.GetFileNameWithoutExtension (SystemSetting.Instance.cussSceneUnits [i].url).Replace ("[cuss]", "").ToLower () == cussNameOrUrl.ToLower ()) {
							LoadSceneUnit (SystemSetting.Instance.cussSceneUnits [i], _alignMainCamera, loadedAction, _progress, loadedFail);
							return;
						}
						if (Path.GetFileNameWithoutExtension (SystemSetting.Instance.cussSceneUnits [i].url).ToLower () == cussNameOrUrl.ToLower ()) {
							LoadSceneUnit (SystemSetting.Instance.cussSceneUnits [i], _alignMainCamera, loadedAction, _progress, loadedFail);
							return;
						}
					}
					return;
				}
			} else {
				if (cussNameOrUrl.Contains(":")) {
					assetUrl = cussNameOrUrl;

					CussUnit cu = new CussUnit();
					cu.url = assetUrl;
					cu.name = Path.GetFileNameWithoutExtension(assetUrl);
					cu.para = "";
					cu.thumbnailUrl = cussNameOrUrl;
					preSceneUnit = curSceneUnit;
					listOfCussUnits.Add(cu);
					LoadSceneUnit(cu, _alignMainCamera, loadedAction, _progress, loadedFail);
					return;
				} else if (cussNameOrUrl.Contains("/") || cussNameOrUrl.Contains("\\")) {
					CussUnit cu = new CussUnit();
					cu.url = cussNameOrUrl;
					cu.name = Path.GetFileNameWithoutExtension(cussNameOrUrl);
					cu.para = "";
					cu.thumbnailUrl = cussNameOrUrl;
					preSceneUnit = curSceneUnit;
					listOfCussUnits.Add(cu);
					LoadSceneUnit(cu, _alignMainCamera, loadedAction, _progress, loadedFail);
					return;
				} else {
					// Same name lookup as the editor branch: the "[cuss]"-stripped comparison
					// first, then the plain one, and the first match wins.
					for (int i = 0; i < SystemSetting.Instance.cussSceneUnits.Count; i++) {
						if (Path.GetFileNameWithoutExtension(SystemSetting.Instance.cussSceneUnits[i].url).Replace("[cuss]", "").ToLower() == cussNameOrUrl.ToLower()) {
							LoadSceneUnit(SystemSetting.Instance.cussSceneUnits[i], _alignMainCamera, loadedAction, _progress, loadedFail);
							return;
						}
						if (Path.GetFileNameWithoutExtension(SystemSetting.Instance.cussSceneUnits[i].url).ToLower() == cussNameOrUrl.ToLower()) {
							LoadSceneUnit(SystemSetting.Instance.cussSceneUnits[i], _alignMainCamera, loadedAction, _progress, loadedFail);
							return;
						}
					}
					return;
				}
			}
		}
		#endregion


		/// <summary>
		/// Each unit built from a path by LoadCussSrc is appended here, duplicates included.
		/// </summary>
		List<CussUnit> listOfCussUnits = new List<CussUnit>();//记录访问过的场景

		#region unity生命周期方法，初始化，更新场景
		void Awake() {
			if (Instance != null) {//确保只持有一个实例
				Instance = null;
			}

			Instance = this;

			// Kept across scene loads, so the recorded units and the watched operation survive the
			// loads this class starts.
			DontDestroyOnLoad (this);

			//初始化主场景链接，记录打开应用时的初始场景，作为 转场时的主场景
			if (SystemSetting.Instance.cussSceneUnits.Count > 0) {
				curSceneUnit = SystemSetting.Instance.cussSceneUnits[0];//加载的示意场景
				mainSceneUnit = SystemSetting.Instance.cussSceneUnits[0];//用于显示的主界面
			}
		}

		/// <summary>
		/// Requires GeneralCtrller.CtrllerManager.instance to exist by the time Start runs.
		/// </summary>
		void Start() {
			//切换应用为VirtualLab的样式
			GeneralCtrller.CtrllerManager.instance.InitializeCanvasesMode ();
		}

		void Update() {
			// Polled every frame because no completion callback is attached here; isDone turns
			// true when the load finishes.
			if (asyncOperation != null && asyncOperation.isDone) {
				if (alignMainCamera) {//加载新场景
					// Cameras on the GeneralCtrller layer are skipped as controller cameras, and
					// FindObjectsOfType(true) includes inactive ones. The first choice is a camera
					// tagged MainCamera, and the fallback is any non-controller camera.
					int ctrllerLayer = LayerMask.NameToLayer("GeneralCtrller");
					Camera[] cams = FindObjectsOfType<Camera> (true);
					for (int i = 0; i < cams.Length; i++) {
						if (cams[i].gameObject.layer != ctrllerLayer && cams[i].tag == "MainCamera") {
							myMainCamera = cams[i];
							myMainCamera.enabled = false;
							if (myMainCamera.GetComponent<AudioListener> () != null) {
								myMainCamera.GetComponent<AudioListener> ().enabled = false;
							}
							break;
						}
					}

					if (myMainCamera == null) {//防止没找着用于观察视点的主相机
						for (int i = 0; i < cams.Length; i++) {
							if (cams[i].gameObject.layer != ctrllerLayer) {
								myMainCamera = cams[i];
								myMainCamera.enabled = false;
								if (myMainCamera.GetComponent<AudioListener> () != null) {
									myMainCamera.GetComponent<AudioListener> ().enabled = false;
								}
								break;
							}
						}
					}

					if (myMainCamera != null) {
						if (myMainCamera.transform.childCount > 0) {
							myMainCameraTarget = myMainCamera.transform.GetChild (0);
						} else {
							GameObject child = new GameObject ();
							child.transform.SetParent (myMainCamera.transform);
							child.transform.localScale = Vector3.one;
							child.transform.localEulerAngles = Vector3.zero;
							child.transform.localPosition = new Vector3(0f, 0f , 1.5f);
							myMainCameraTarget = child.transform;
						}

						//从自身的主相机寻找 观看视点
						if (GeneralCtrller.ViewManager.Instance.willDelayToGetSourseEndViewList) {
							GeneralCtrller.ViewManager.Instance.RemoveCurMainInitialView ();
							GeneralCtrller.ViewManager.Instance.BackPreSourceEndView ();
							GeneralCtrller.ViewManager.Instance.willDelayToGetSourseEndViewList = false;
						} else {
							// Once the head reaches the scene camera's pose, the callback adds the
							// scene's initial view.
							GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam (myMainCamera, myMainCameraTarget, delegate {
								//主相机对准结束，设置初始视点
								Debug.Log ("对准完毕，设置场景初始视点");
								if (GeneralCtrller.ViewManager.Instance != null) {
									GeneralCtrller.ViewManager.Instance.AddSceneInitialView();
								}
							});
						}

						// Hands the scene camera to the head's effect initializer when one is set.
						if (GeneralCtrller.CtrllerManager.instance.myCtrller.head.actionInitializeCameraEffect != null) {
							GeneralCtrller.CtrllerManager.instance.myCtrller.head.actionInitializeCameraEffect(myMainCamera);
						}
					} else {
						if (GeneralCtrller.ViewManager.Instance.willDelayToGetSourseEndViewList) {
							GeneralCtrller.ViewManager.Instance.RemoveCurMainInitialView ();
							GeneralCtrller.ViewManager.Instance.BackPreSourceEndView ();
							GeneralCtrller.ViewManager.Instance.willDelayToGetSourseEndViewList = false;
						} else {
							// With no usable scene camera, the head is aligned to the fixed point
							// (0, 1.7, 0) with the second vector as given.
							GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToTarget (new Vector3 (0, 1.7f, 0), new Vector3 (0.5f, 0.5f, 0.5f), delegate {
								//主相机对准结束，设置初始视点
								Debug.Log ("对准完毕，设置场景初始视点");
								if (GeneralCtrller.ViewManager.Instance != null) {
									GeneralCtrller.ViewManager.Instance.AddSceneInitialView();
								}
							});
						}
					}

					alignMainCamera = false;
				} else {//不用加载新场景
					Debug.Log ("ViewManager.Instance.willDelayToGetSourseEndViewListViewManager.Instance.willDelayToGetSourseEndViewList");
					// Even without alignment, a deferred view request is still honoured and
					// cleared.
					if (GeneralCtrller.ViewManager.Instance.willDelayToGetSourseEndViewList) {
						GeneralCtrller.ViewManager.Instance.RemoveCurMainInitialView ();
						GeneralCtrller.ViewManager.Instance.BackPreSourceEndView ();
						GeneralCtrller.ViewManager.Instance.willDelayToGetSourseEndViewList = false;
					}
				}

				asyncOperation = null;
			}
		}
		#endregion

	}
}
