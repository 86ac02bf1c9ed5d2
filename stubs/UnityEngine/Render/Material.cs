// 替身：Unity 的 Shader、Material（stand-in for UnityEngine.Shader and Material; properties are kept by name, nothing is drawn）
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>Default render queue of the shader (Geometry = 2000).</summary>
        public int renderQueue = 2000;

        Shader() { }

        /// <summary>There are no shader files: every name resolves to one named Shader object.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
                    s_Shaders[name] = shader = new Shader { name = name };
                return shader;
            }
        }
    }

    public class Material : Object
    {
        // Object.Instantiate copies members one by one: a copy shares the table until its first write.
        Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        Material m_PropertiesOwner;
        int m_CustomRenderQueue = -1;

        Dictionary<string, object> Writable()
        {
            if (m_Properties == null) m_Properties = new Dictionary<string, object>();
            else if (!ReferenceEquals(m_PropertiesOwner, this)) m_Properties = new Dictionary<string, object>(m_Properties);
            m_PropertiesOwner = this;
            return m_Properties;
        }

        public Shader shader;

        Material() : this((Shader)null) { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            Writable()["_Color"] = Color.white;
            Writable()["_MainTex"] = null;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_CustomRenderQueue = source.m_CustomRenderQueue;
            m_Properties = source.m_Properties != null ? new Dictionary<string, object>(source.m_Properties) : new Dictionary<string, object>();
            m_PropertiesOwner = this;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public int renderQueue
        {
            get => m_CustomRenderQueue >= 0 ? m_CustomRenderQueue : (shader != null ? shader.renderQueue : 2000);
            set => m_CustomRenderQueue = value;
        }

        /// <summary>
        /// Unity answers from the shader's declared properties. Here only names written to this
        /// material count. A material built from a shader starts with just _Color and _MainTex, and
        /// enabled keywords also show up under their keyword: prefix.
        /// </summary>
        public bool HasProperty(string name) => name != null && m_Properties != null && m_Properties.ContainsKey(name);

        public void SetColor(string name, Color value) => Writable()[name] = value;
        public Color GetColor(string name) => m_Properties != null && m_Properties.TryGetValue(name, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);

        public void SetFloat(string name, float value) => Writable()[name] = value;
        public float GetFloat(string name) => m_Properties != null && m_Properties.TryGetValue(name, out object v) && v is float f ? f : 0f;

        public void SetTexture(string name, Texture value) => Writable()[name] = value;
        public Texture GetTexture(string name) => m_Properties != null && m_Properties.TryGetValue(name, out object v) ? v as Texture : null;

        // Unity keeps ints as floats; shader keywords are kept beside the properties
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void EnableKeyword(string keyword) => Writable()["keyword:" + keyword] = true;
        public void DisableKeyword(string keyword) => Writable().Remove("keyword:" + keyword);
        public bool IsKeywordEnabled(string keyword) => HasProperty("keyword:" + keyword);
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}
