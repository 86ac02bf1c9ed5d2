/*
 * Keeps its GameObject across scene loads, sets the frame rate to FrameRate for the listed
 * interaction types, keeps mobile-touch screens awake, and measures frames per second into the
 * static m_FPS about once a second.
 */
using UnityEngine;
using AOT;
namespace NorriVan
{
	public class DontDestroyed : MonoBehaviour {

		#region when awake 进入应用时，就执行的
		void Awake() {
			DontDestroyOnLoad (this);
		}
		#endregion


		#region when the app start 开始运行应用时，执行的
		void Start() {
			if (GeneralCtrller.CtrllerManager.instance.interactiveType == GeneralCtrller.InteractiveType.MobileTouch
				|| GeneralCtrller.CtrllerManager.instance.interactiveType == GeneralCtrller.InteractiveType.Null
				|| GeneralCtrller.CtrllerManager.instance.interactiveType == GeneralCtrller.InteractiveType.MouseClickKb
				|| GeneralCtrller.CtrllerManager.instance.interactiveType == GeneralCtrller.InteractiveType.KeyboardMouse
				|| GeneralCtrller.CtrllerManager.instance.interactiveType == GeneralCtrller.InteractiveType.CarSimulator ) {
				Application.targetFrameRate = FrameRate;
			}

			if (GeneralCtrller.CtrllerManager.instance.interactiveType == GeneralCtrller.InteractiveType.MobileTouch) {
				//永远保持亮屏状态
				Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
			}

			m_LastUpdateTime = Time.realtimeSinceStartup;
			m_FPS = 0.0f;
		}

		/// <summary>
		/// Counts frames, and once at least UpdateInterval seconds of real time have passed, stores
		/// the frame count divided by the exact elapsed time. For example, 61 frames over 1.02 s
		/// gives about 59.8.
		/// </summary>
		void Update() {
			m_FrameCount ++;

			float currentTime = Time.realtimeSinceStartup;
			float delta = currentTime - m_LastUpdateTime;
			if (delta >= UpdateInterval) {
				m_FPS = (m_FrameCount / delta);

				m_LastUpdateTime = Time.realtimeSinceStartup;
				m_FrameCount = 0.0f;
			}
		}

		/// <summary>
		/// Applied only in Start, so changing it afterwards has no effect.
		/// </summary>
		public int FrameRate = 60;

		private const float UpdateInterval = 1.0f;
		private float m_LastUpdateTime = 0.0f;
		private float m_FrameCount = 0.0f;
		public static float m_FPS;
		#endregion

	}
}
