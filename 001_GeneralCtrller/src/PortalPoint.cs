using UnityEngine;

namespace GeneralCtrller
{
    /// <summary>
    /// 传送点：射线指向时传送到该点的位置
    /// </summary>
    public class PortalPoint : MonoBehaviour
    {
    }
}
