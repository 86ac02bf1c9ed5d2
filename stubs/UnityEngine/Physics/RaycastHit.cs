// 替身：Unity 的 RaycastHit、QueryTriggerInteraction（stand-in for UnityEngine.RaycastHit）
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// <summary>A default (missed) hit has distance 0 and no collider, as in Unity.</summary>
    public struct RaycastHit
    {
        Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        /// <summary>The hit rigidbody's transform if there is one, else the collider's (Unity's rule).</summary>
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody body = rigidbody;
                return body != null ? body.transform : m_Collider.transform;
            }
        }
    }
}
