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
    public class PlayerCommands
    {
        private readonly TextWriter output;
        private int framesToWait;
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
                if (framesToWait > 0) { framesToWait--; return false; }
                if (waitUntil >= 0 && Time.realtimeSinceStartup < waitUntil) return false;
                waitUntil = -1;
                return true;
            }
        }

        public void Execute(string line)
        {
            string[] p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0 || p[0].StartsWith("#")) return;
            string rest = line.Trim().Substring(p[0].Length).Trim();
            try
            {
                switch (p[0])
                {
                    case "move": Input.SetMousePosition(new Vector3(F(p[1]), F(p[2]), 0)); framesToWait = 1; break;
                    case "down": Input.PressMouse(p.Length > 1 ? int.Parse(p[1]) : 0); framesToWait = 1; break;
                    case "up": Input.ReleaseMouse(p.Length > 1 ? int.Parse(p[1]) : 0); framesToWait = 1; break;
                    case "wheel": Input.Scroll(F(p[1])); framesToWait = 1; break;
                    case "keydown": Input.PressKey(Key(p[1])); framesToWait = 1; break;
                    case "keyup": Input.ReleaseKey(Key(p[1])); framesToWait = 1; break;
                    case "frames": framesToWait = int.Parse(p[1]); break;
                    case "wait": waitUntil = Time.realtimeSinceStartup + F(p[1]); break;
                    case "click": Click(rest); framesToWait = 1; break;
                    case "show": Show(rest); break;
                    case "quit": Application.Quit(); break;
                    default: output.WriteLine("unknown command: " + p[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
        }

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

        /// <summary>
        /// 按路径找物体，包括未激活的：第一段是场景根物体名
        /// </summary>
        public static GameObject FindByPath(string path)
        {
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
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = Input.mousePosition;
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
        }

        private void Show(string path)
        {
            if (path == "")
            {
                foreach (GameObject root in Engine.SceneRoots()) output.WriteLine(root.name + (root.activeSelf ? "" : " (inactive)"));
                return;
            }
            GameObject go = FindByPath(path);
            if (go == null) { output.WriteLine("not found: " + path); return; }
            Transform t = go.transform;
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
