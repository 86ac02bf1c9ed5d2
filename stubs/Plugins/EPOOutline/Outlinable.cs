// 替身：EPOOutline 的 Outlinable 描边组件（stand-in for EPOOutline.Outlinable; state only, no rendering）
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EPOOutline
{
    public enum RenderStyle { Single = 1, FrontBack = 2 }

    [Flags]
    public enum RenderersAddingMode
    {
        Others = 1,
        MeshRenderer = 2,
        SkinnedMeshRenderer = 4,
        SpriteRenderer = 8,
        All = -1
    }

    /// <summary>Colour and shifts of one outline pass.</summary>
    [Serializable]
    public class OutlineParameters
    {
        /// <summary>
        /// This stub holds only the colour and the enabled flag. EPOOutline's outline parameters
        /// also carry dilate and blur shift values, which have no counterpart here.
        /// </summary>
        public Color Color = new Color(1f, 1f, 0f, 1f);
        public bool Enabled = true;
    }

    /// <summary>One renderer drawn with the outline.</summary>
    [Serializable]
    public class OutlineTarget
    {
        public Renderer Renderer;
        public int SubmeshIndex;

        public OutlineTarget() { }
        public OutlineTarget(Renderer renderer, int submeshIndex = 0) { Renderer = renderer; SubmeshIndex = submeshIndex; }
    }

    /// <summary>Marks an object to be outlined: which renderers, which style and which colours.</summary>
    public class Outlinable : MonoBehaviour
    {
        [SerializeField] RenderStyle renderStyle = RenderStyle.Single;
        [SerializeField] int outlineLayer;
        [SerializeField] List<OutlineTarget> outlineTargets = new List<OutlineTarget>();
        [SerializeField] OutlineParameters frontParameters = new OutlineParameters();
        [SerializeField] OutlineParameters backParameters = new OutlineParameters();
        [SerializeField] OutlineParameters outlineParameters = new OutlineParameters();

        public RenderStyle RenderStyle { get => renderStyle; set => renderStyle = value; }
        public OutlineParameters FrontParameters => frontParameters;
        public OutlineParameters BackParameters => backParameters;
        public OutlineParameters OutlineParameters => outlineParameters;

        /// <summary>Adds every renderer under this object (inactive ones too) that matches the mode and is not
        /// in the list yet.</summary>
        public void AddAllChildRenderersToRenderingList(RenderersAddingMode renderersAddingMode = RenderersAddingMode.All)
        {
            foreach (var r in GetComponentsInChildren<Renderer>(true))
            {
                if (!Matches(r, renderersAddingMode)) continue;
                bool present = false;
                foreach (var t in outlineTargets) if (t.Renderer == r) { present = true; break; }
                if (!present) outlineTargets.Add(new OutlineTarget(r));
            }
        }

        static bool Matches(Renderer r, RenderersAddingMode mode)
        {
            if (mode == RenderersAddingMode.All) return true;
            RenderersAddingMode kind;
            if (r is MeshRenderer) kind = RenderersAddingMode.MeshRenderer;
            else if (r is SkinnedMeshRenderer) kind = RenderersAddingMode.SkinnedMeshRenderer;
            else if (r.GetType().Name == "SpriteRenderer") kind = RenderersAddingMode.SpriteRenderer;
            else kind = RenderersAddingMode.Others;
            return (mode & kind) != 0;
        }
    }
}
