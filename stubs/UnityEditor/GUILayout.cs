// 替身：Unity 的即时模式 GUI（stand-in for UnityEngine.GUILayout, GUILayoutOption, GUIContent: nothing is drawn; each item drawn in
// an OnGUI pass becomes a text line of the window's surface, a horizontal group one line; a button is "pressed" when the host queued
// a click for its label, a text field takes the text the host queued）
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public override string ToString() => text;
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind; internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    /// <summary>What one OnGUI pass draws into, and the input waiting for it.</summary>
    internal sealed class GUISurface
    {
        internal static GUISurface current;
        internal readonly List<string> lines = new List<string>();
        internal readonly List<string> clicks = new List<string>();
        internal readonly Queue<string> typed = new Queue<string>();
        readonly Stack<List<string>> m_Rows = new Stack<List<string>>();

        internal static GUISurface Get() => current ?? throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
        internal void Emit(string item) { if (m_Rows.Count > 0) m_Rows.Peek().Add(item); else lines.Add(item); }
        internal void BeginRow() => m_Rows.Push(new List<string>());
        internal void EndRow()
        {
            if (m_Rows.Count == 0) throw new ArgumentException("EndLayoutGroup: BeginLayoutGroup must be called first.");
            List<string> row = m_Rows.Pop();
            if (row.Count > 0) Emit(string.Join("  ", row));
        }
        internal void BeginPass() { lines.Clear(); m_Rows.Clear(); }
        /// <summary>Clicks and text that found no control in the pass are lost, as a click on nothing is.</summary>
        internal void EndPass()
        {
            while (m_Rows.Count > 0) EndRow();
            foreach (string c in clicks) Debug.Log("GUI: nothing named \"" + c + "\" to click");
            clicks.Clear(); typed.Clear();
        }
        internal bool TakeClick(string label) => clicks.Remove(label ?? "");
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);

        public static void BeginVertical(params GUILayoutOption[] options) => GUISurface.Get();
        public static void EndVertical() => GUISurface.Get();
        public static void BeginHorizontal(params GUILayoutOption[] options) => GUISurface.Get().BeginRow();
        public static void EndHorizontal() => GUISurface.Get().EndRow();
        public static void Space(float pixels) => GUISurface.Get();
        public static void FlexibleSpace() => GUISurface.Get();

        public static void Label(string text, params GUILayoutOption[] options) => GUISurface.Get().Emit(text ?? "");
        public static void Label(Texture image, params GUILayoutOption[] options) =>
            GUISurface.Get().Emit(image == null ? "[image]" : "[image " + image.name + " " + image.width + "x" + image.height + "]");

        /// <summary>True in the pass that follows a click the host queued for this label.</summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUISurface s = GUISurface.Get();
            s.Emit("[" + text + "]");
            return s.TakeClick(text);
        }
    }
}
