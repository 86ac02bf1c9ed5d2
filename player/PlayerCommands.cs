// 输入命令：一行一个命令，代替鼠标与键盘；show 代替屏幕，打印物体的状态与可见值
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorriVanPlayer
{
    /// <summary>
    /// Runs one text command at a time. Input commands set a frame or time wait, and Ready enforces
    /// it before the next line. show prints an object's transform, components and children.
    /// </summary>
    public class PlayerCommands
    {
        private readonly TextWriter output;
        /// <summary>
        /// Input commands set this to 1 so the engine handles the injected input for a frame before
        /// the next command.
        /// </summary>
        private int framesToWait;
        /// <summary>
        /// A real-time deadline in seconds since startup; -1 means there is no time wait.
        /// </summary>
        private float waitUntil = -1;

        public PlayerCommands(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>
        /// 上一条命令要求等待的帧数或时间已过，可以执行下一条命令；每调用一次算过了一帧
        /// </summary>
        public bool Ready
        {
            get
            {
                // Example: after "frames 3", the next three reads return false and the fourth
                // returns true, provided no time wait is pending.
                if (framesToWait > 0) { framesToWait--; return false; }
                // realtimeSinceStartup keeps counting while timeScale is 0, so "wait" still
                // expires when the game is paused.
                if (waitUntil >= 0 && Time.realtimeSinceStartup < waitUntil) return false;
                waitUntil = -1;
                return true;
            }
        }

        public void Execute(string line)
        {
            // Splits on runs of spaces. An empty line, or one whose first token starts with #, is
            // skipped.
            string[] p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0 || p[0].StartsWith("#")) return;
            // rest keeps the text after the command word with its inner spaces, so "say hello
            // there" gives rest "hello there" and paths may contain spaces.
            string rest = line.Trim().Substring(p[0].Length).Trim();
            // A missing argument throws IndexOutOfRangeException and a bad number throws
            // FormatException. Those, and argument errors, are printed as a bad command. Any other
            // exception propagates to the caller.
            try
            {
                switch (p[0])
                {
                    case "move": Input.SetMousePosition(new Vector3(F(p[1]), F(p[2]), 0)); framesToWait = 1; break;
                    case "down": Input.PressMouse(p.Length > 1 ? int.Parse(p[1]) : 0); framesToWait = 1; break;
                    case "up": Input.ReleaseMouse(p.Length > 1 ? int.Parse(p[1]) : 0); framesToWait = 1; break;
                    case "wheel": Input.Scroll(F(p[1])); framesToWait = 1; break;
                    case "say": Microphone.StandInFeed(AIVoice.Speak(rest, 16000)); break;   // 麦克风听到这段话（替身的音调语音）
                    case "keydown": Input.PressKey(Key(p[1])); framesToWait = 1; break;
                    case "keyup": Input.ReleaseKey(Key(p[1])); framesToWait = 1; break;
                    case "frames": framesToWait = int.Parse(p[1]); break;
                    case "wait": waitUntil = Time.realtimeSinceStartup + F(p[1]); break;
                    case "click": Click(rest); framesToWait = 1; break;
                    case "show": Show(rest); break;
                    case "quit": Application.Quit(); break;
                    // 编辑器（--editor）：菜单项、静态方法、编辑器窗口的按钮与输入框、打开场景文件运行
                    case "menu": Menu(rest); framesToWait = 1; break;
                    case "exec": Exec(rest); framesToWait = 1; break;
                    case "guiclick": LastWindow()?.StandInClick(rest); framesToWait = 1; break;
                    case "guitype": LastWindow()?.StandInType(rest); framesToWait = 1; break;
                    case "open": Engine.Reset(); PrefabReader.Read(rest, true); framesToWait = 1; break;
                    default: output.WriteLine("unknown command: " + p[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same whatever the system locale.
        /// </summary>
        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Case-insensitive, so "keydown space" gives KeyCode.Space. An unknown name throws
        /// ArgumentException, which Execute catches.
        /// </summary>
        private static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

        /// <summary>
        /// 按路径找物体，包括未激活的：第一段是场景根物体名
        /// </summary>
        public static GameObject FindByPath(string path)
        {
            // Example: for "Canvas/Panel/Button", roots named Canvas are tried in order, and the
            // first one that has Panel/Button beneath it supplies the result.
            string[] names = path.Split('/');
            foreach (GameObject root in Engine.SceneRoots())
            {
                if (root.name != names[0]) continue;
                if (names.Length == 1) return root;
                Transform t = root.transform.Find(string.Join("/", names.Skip(1)));
                if (t != null) return t.gameObject;
            }
            return null;
        }

        private void Click(string path)
        {
            GameObject go = FindByPath(path);
            if (go == null) { output.WriteLine("not found: " + path); return; }
            // The event carries the current mouse position. ExecuteHierarchy delivers it to the
            // first object, from go upward, that handles pointer clicks.
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = Input.mousePosition;
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
        }

        private UnityEditor.EditorWindow LastWindow()
        {
            UnityEditor.EditorWindow[] open = UnityEditor.EditorWindow.standInOpenWindows;
            if (open.Length == 0) output.WriteLine("no editor window open");
            // The last entry of standInOpenWindows is used. When none is open, the message is
            // printed and the gui command does nothing.
            return open.Length > 0 ? open[^1] : null;
        }

        private void Menu(string path)
        {
            // An empty path lists every menu path instead of running one.
            if (path == "") foreach (string item in UnityEditor.EditorApplication.StandInMenuPaths()) output.WriteLine(item);
            else if (!UnityEditor.EditorApplication.ExecuteMenuItem(path)) output.WriteLine("no menu item: " + path);
        }

        /// <summary>
        /// 执行静态无参方法，或读出静态字段、属性的值（编辑器的 -executeMethod）：exec 类型.成员
        /// </summary>
        private void Exec(string name)
        {
            // The name splits at its last dot, so "A.B.Tool.Run" gives type "A.B.Tool" and member
            // "Run". Without a dot the type name is empty, nothing matches, and the not-found
            // message is printed.
            int dot = name.LastIndexOf('.');
            string typeName = dot > 0 ? name.Substring(0, dot) : "";
            // An assembly that fails to load all its types still contributes the ones that loaded.
            // The first type matching by full or short name is used.
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.FullName == typeName || t.Name == typeName);
            System.Reflection.MemberInfo member = type?.GetMember(name.Substring(dot + 1), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).FirstOrDefault();
            object value;
            switch (member)
            {
                // A method with parameters falls through to the default case. A void method runs
                // and prints nothing.
                case System.Reflection.MethodInfo m when m.GetParameters().Length == 0: value = m.Invoke(null, null); if (m.ReturnType == typeof(void)) return; break;
                case System.Reflection.FieldInfo f: value = f.GetValue(null); break;
                case System.Reflection.PropertyInfo pr: value = pr.GetValue(null); break;
                default: output.WriteLine("no static method, field or property: " + name); return;
            }
            output.WriteLine(name + " = " + value);
        }

        private void Show(string path)
        {
            if (path == "")
            {
                foreach (GameObject root in Engine.SceneRoots()) output.WriteLine(root.name + (root.activeSelf ? "" : " (inactive)"));
                foreach (UnityEditor.EditorWindow w in UnityEditor.EditorWindow.standInOpenWindows) output.WriteLine("window " + w.name + " \"" + w.titleContent + "\"");
                return;
            }
            GameObject go = FindByPath(path);
            // An object path takes precedence. A window is shown only when no object matches, and
            // it is the last one whose name or title matches.
            UnityEditor.EditorWindow window = UnityEditor.EditorWindow.standInOpenWindows.LastOrDefault(w => w.name == path || w.titleContent.text == path);
            if (go == null && window != null)
            {
                window.StandInDrawGUI();
                output.WriteLine("window " + window.name + " \"" + window.titleContent + "\"");
                foreach (string l in window.standInLines) output.WriteLine("  " + l);
                return;
            }
            if (go == null) { output.WriteLine("not found: " + path); return; }
            Transform t = go.transform;
            // Position and euler are world values and scale is lossyScale. active covers the whole
            // hierarchy, while the child lines below use activeSelf.
            output.WriteLine($"{path} active={go.activeInHierarchy} position={t.position} euler={t.eulerAngles} scale={t.lossyScale}");
            foreach (Component c in go.GetComponents<Component>())
            {
                string value = VisibleValue(c);
                output.WriteLine("  " + c.GetType().Name + (value == null ? "" : ": " + value));
            }
            foreach (Transform child in t) output.WriteLine("  /" + child.name + (child.gameObject.activeSelf ? "" : " (inactive)"));
        }

        private static string VisibleValue(Component c)
        {
            // The Behaviour case comes after the types derived from it, which it would otherwise
            // catch, and it names only disabled components. A listed type shows its value even
            // when it is disabled.
            switch (c)
            {
                case Text text: return "\"" + text.text + "\"";
                case InputField field: return "\"" + field.text + "\"";
                case Toggle toggle: return "isOn=" + toggle.isOn;
                case Slider slider: return "value=" + slider.value;
                case Image image: return "color=" + image.color + " fill=" + image.fillAmount + (image.sprite != null ? " sprite=" + image.sprite.name : "");
                case RawImage raw: return raw.texture != null ? "texture=" + raw.texture.name : "texture=none";
                case TextMesh mesh: return "\"" + mesh.text + "\"";
                case Camera cam: return "fieldOfView=" + cam.fieldOfView + " enabled=" + cam.enabled;
                case Behaviour b: return b.enabled ? null : "disabled";
            }
            return null;
        }
    }
}
