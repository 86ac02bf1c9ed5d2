/*
 * Rebuilds the layout of this object's RectTransform. It can rebuild at once, so sizes can be read
 * right after, or defer to the next layout pass.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 内容增减后刷新所在物体的布局
/// </summary>
public class UpdateLayout : MonoBehaviour
{
    /// <summary>
    /// immediate 为真时立即重建，否则标记到下次布局时重建
    /// </summary>
    public void Refresh(bool immediate = false)
    {
        RectTransform rt = transform as RectTransform;
        if (immediate)
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        else
            LayoutRebuilder.MarkLayoutForRebuild(rt);
    }
}
