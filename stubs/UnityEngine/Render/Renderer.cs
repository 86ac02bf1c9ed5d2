// 替身：Unity 的 Renderer、MeshRenderer、SkinnedMeshRenderer、LineRenderer（stand-in for UnityEngine renderers; state only, bounds are real）
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] Material[] m_Owned = new Material[0];   // instances made by .material/.materials

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => sharedMaterials != null && sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set
            {
                if (sharedMaterials == null || sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
            }
        }

        /// <summary>As in Unity, reading instantiates the shared material once; this renderer then uses the copy.</summary>
        public Material material
        {
            get
            {
                // Reading material here instantiates every shared slot through materials. Unity
                // instantiates only the first.
                Material[] all = materials;
                return all.Length > 0 ? all[0] : null;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                Material[] shared = sharedMaterials ?? new Material[0];
                if (m_Owned == null) m_Owned = new Material[0];
                if (m_Owned.Length != shared.Length) Array.Resize(ref m_Owned, shared.Length);
                for (int i = 0; i < shared.Length; i++)
                {
                    if (shared[i] == null || ReferenceEquals(shared[i], m_Owned[i])) continue;
                    m_Owned[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    shared[i] = m_Owned[i];
                }
                return (Material[])shared.Clone();
            }
            set => sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        /// <summary>World axis-aligned box of the local bounds through localToWorldMatrix.</summary>
        public virtual Bounds bounds => TransformBounds(transform.localToWorldMatrix, localBounds);

        internal virtual Bounds localBounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            }
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
            var ext = new Vector3(
                Mathf.Abs(m[0, 0]) * e.x + Mathf.Abs(m[0, 1]) * e.y + Mathf.Abs(m[0, 2]) * e.z,
                Mathf.Abs(m[1, 0]) * e.x + Mathf.Abs(m[1, 1]) * e.y + Mathf.Abs(m[1, 2]) * e.z,
                Mathf.Abs(m[2, 0]) * e.x + Mathf.Abs(m[2, 1]) * e.y + Mathf.Abs(m[2, 2]) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        internal override Bounds localBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f, m_WidthMultiplier = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool useWorldSpace = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        // Unity keeps a width curve scaled by widthMultiplier; start/end width read the scaled values.
        public float widthMultiplier
        {
            get => m_WidthMultiplier;
            set => m_WidthMultiplier = value;
        }

        public float startWidth
        {
            get => m_StartWidth * m_WidthMultiplier;
            set => m_StartWidth = m_WidthMultiplier != 0f ? value / m_WidthMultiplier : value;
        }

        public float endWidth
        {
            get => m_EndWidth * m_WidthMultiplier;
            set => m_EndWidth = m_WidthMultiplier != 0f ? value / m_WidthMultiplier : value;
        }

        public override Bounds bounds
        {
            get
            {
                float pad = Mathf.Max(startWidth, endWidth);
                if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 m = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(m_Positions[0]), Vector3.zero);
                for (int i = 1; i < m_Positions.Length; i++) b.Encapsulate(m.MultiplyPoint3x4(m_Positions[i]));
                return new Bounds(b.center, b.size + Vector3.one * pad);
            }
        }
    }
}
