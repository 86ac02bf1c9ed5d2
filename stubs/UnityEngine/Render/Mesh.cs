// 替身：Unity 的 Mesh、MeshFilter（stand-in for UnityEngine.Mesh and MeshFilter; vertices and bounds only）
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];

        public Bounds bounds;

        public Mesh() { }

        internal Mesh(Mesh source)
        {
            name = source.name;
            m_Vertices = (Vector3[])source.m_Vertices.Clone();
            bounds = source.bounds;
        }

        /// <summary>A copy of the vertex array; assigning recalculates the bounds.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            bounds = b;
        }

        /// <summary>
        /// Stand-in hook: a placeholder mesh for a built-in primitive (Unity's mesh name and bounds; the vertices
        /// are the eight corners of the bounds). Used by GameObject.CreatePrimitive and for missing model files.
        /// </summary>
        public static Mesh StandInPrimitive(PrimitiveType type)
        {
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: size = new Vector3(1f, 2f, 1f); break;
                case PrimitiveType.Plane: size = new Vector3(10f, 0f, 10f); break;
                case PrimitiveType.Quad: size = new Vector3(1f, 1f, 0f); break;
                default: size = Vector3.one; break;
            }
            Mesh mesh = StandInBox(size);
            mesh.name = type.ToString();
            return mesh;
        }

        // The corners of a box of the given size around the origin.
        static Mesh StandInBox(Vector3 size)
        {
            Vector3 e = size * 0.5f;
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
            return new Mesh { vertices = v, name = "Cube" };
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [System.NonSerialized] Mesh m_OwnedMesh;

        /// <summary>As in Unity, the first access copies the shared mesh so that this object owns it.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) return null;
                if (!ReferenceEquals(sharedMesh, m_OwnedMesh))
                {
                    m_OwnedMesh = new Mesh(sharedMesh) { name = sharedMesh.name + " Instance" };
                    sharedMesh = m_OwnedMesh;
                }
                return m_OwnedMesh;
            }
            set { sharedMesh = value; m_OwnedMesh = value; }
        }
    }
}
