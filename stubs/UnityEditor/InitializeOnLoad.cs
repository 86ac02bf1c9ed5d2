// 替身：Unity 编辑器加载脚本（stand-in for UnityEditor.InitializeOnLoadAttribute: the host calls
// StandIn.EditorStart.LoadScripts() when the editor stand-in starts, which runs the static constructors of the marked classes）
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute { }
}

namespace StandIn
{
    public static class EditorStart
    {
        /// <summary>Host: the editor has loaded the scripts; runs each [InitializeOnLoad] class's static constructor.</summary>
        public static void LoadScripts()
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Array.Exists(asm.GetReferencedAssemblies(), n => n.Name == typeof(EditorStart).Assembly.GetName().Name)) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && t.IsDefined(typeof(UnityEditor.InitializeOnLoadAttribute), false)) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            }
        }
    }
}
