/*
 * Turns the mouse into a controller hand. Rays are cast from the head's main camera through the
 * cursor. The cursor position serves as both hand position and action point, and the object under
 * the cursor is recorded unless the pointer is over UI. Initialize must run first, because it
 * installs the mouse input and looks up the camera on the ray root.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GeneralCtrller.MouseCtrller
{
    /// <summary>
    /// 鼠标双手
    /// </summary>
    public class MouseHand : Hand
    {
         

        [HideInInspector]
        public Camera myHandCamera;


        void Awake()
        {
        }


        public override void Initialize(Ctrller _ctrller)
        {
            base.Initialize(_ctrller);
            // Button state for this hand is read from the mouse buttons through MouseInput.
            handInput = new MouseInput();
            //
            myHandCamera = myRayRootTran.GetComponent<Camera>();
        }

        public override Ray CreateRay()
        {
            // The ray uses the head's main camera, not myHandCamera, so picking follows what the
            // player sees.
            return MyCtrller.head.myMainCam.ScreenPointToRay(Input.mousePosition);
        }

        /// <summary>
        /// 更新手的检测射线
        /// </summary>
        public override void ParseHandInfo()
        {
            // The old action point is saved before it is overwritten, so handDelta is the cursor
            // movement since the previous call; a cursor moving from (100,50) to (110,45) gives
            // (10,-5).
            preActPoint = actPoint;
            base.ParseHandInfo();
            //
            handPos = Input.mousePosition;actPoint = Input.mousePosition;handDelta = actPoint - preActPoint;
            //
            if (!overUI && HitInfo.transform != null)
            {
                // An object is only recorded when the pointer is not over UI, so clicks on UI
                // never reach scene objects.
                gameObjectByHitting = HitInfo.transform.gameObject;
            }
            else
            {
                gameObjectByHitting = null;
            }


        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }


        /// <summary>
        /// 抓取
        /// </summary>
        public override void Grabing(Transform _transform, float scale = 0.02f, float biasY = 0.02f, float biasZ = 0.2f)
        {
            _transform.localScale = new Vector3(scale, scale, scale);
            // The point at depth biasZ in front of the main camera under the cursor is converted
            // into myRayRootTran's local space and raised by biasY. It is assigned as
            // localPosition, so it lands under the cursor when _transform is a child of
            // myRayRootTran.
            _transform.localPosition = myRayRootTran.InverseTransformPoint(MyCtrller.head.myMainCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, biasZ))) + new Vector3(0, biasY, 0);
        }

    }
}
