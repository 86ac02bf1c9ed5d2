// 替身：TextMeshPro 插件的文字组件（stand-in for TMPro.TMP_Text and TMPro.TextMeshPro: text holders, nothing is drawn）
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
    }

    /// <summary>3D text in the scene (TextMeshPro's world-space component).</summary>
    public class TextMeshPro : TMP_Text { }
}
