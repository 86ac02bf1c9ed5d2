/*
 * Builds a small sphere that marks the hand's hit point. It is placed under the associated hand's
 * transform, starts hidden, and has its collider removed. The Hand constructor builds it at once.
 * Start builds it later, and only when a hand is assigned and no sphere exists yet.
 */
using UnityEngine;
namespace GeneralCtrller
{
    public class HandShape : MonoBehaviour
    {
        /// <summary>
        /// 关联的手
        /// </summary>
        public Hand myHand;
        /// <summary>
        /// 手型
        /// </summary>
        public Transform handModelPrefab;
        /// <summary>
        /// 是否是激光
        /// </summary>
        public bool isLaser = false;

        /// <summary>
        /// The marker sphere. It stays null until SetPointPara runs, and Start treats null as
        /// meaning it is not yet built.
        /// </summary>
        private GameObject hitPointGObj;
        private Transform laserLineTran;
        /// <summary>
        /// A uniform local scale for the sphere, so with an unscaled parent it is 0.01 units
        /// across.
        /// </summary>
        float hitPointObjScale = 0.01f;
        #region Unity回调
        void Start()
        {
            // The first check stops a second sphere when the constructor already built one. The
            // second check matters because SetPointPara reads myHand.myTransform.
            if (hitPointGObj == null && myHand != null)
            {
                SetPointPara();
            }
        }
        // Update is called once per frame
        void Update()
        {

        }
        #endregion
        /// <summary>
        /// 无参构造函数，供Unity创建组件
        /// </summary>
        public HandShape()
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_myHand"></param>
        public HandShape(Hand _myHand)
        {
            //赋值所从属于的手
            myHand = _myHand;
            SetPointPara();
        }

        /// <summary>
        /// 设置选择点、激光的参数
        /// </summary>
        internal void SetPointPara()
        {
            //实例化选择点物体
            hitPointGObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            //为其添加父物体
            hitPointGObj.transform.SetParent(myHand.myTransform, false);
            // worldPositionStays is false on the parent change, so these local values are measured
            // in the hand's space and the hand's scale also applies.
            hitPointGObj.transform.localScale = new Vector3(hitPointObjScale, hitPointObjScale, hitPointObjScale);
            // Places the marker 100 local units along the hand's forward axis, where it waits
            // until something moves or shows it.
            hitPointGObj.transform.localPosition = new Vector3(0, 0, 100);
            // Hidden on creation, so nothing shows until other code activates it.
            hitPointGObj.SetActive(false);
            //销毁蓝色球的碰撞器
            DestroyImmediate(hitPointGObj.GetComponent<SphereCollider>());
        }
    }
}
