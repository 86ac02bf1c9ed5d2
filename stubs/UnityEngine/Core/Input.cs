// 替身：Unity 的 Input（stand-in for UnityEngine.Input: reads a device state the host or the tests set）
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press)> s_pending = new List<(KeyCode, bool)>();
        static Vector3 s_mousePosition, s_lastFrameMouse, s_mouseDelta;
        static float s_pendingScroll, s_scroll;
        static string s_inputString = "";

        // ---- device side: the host and the tests call these ----
        public static void SetMousePosition(Vector3 position) { s_mousePosition = new Vector3(position.x, position.y, 0f); }
        public static void PressMouse(int button) => PressKey(KeyCode.Mouse0 + button);
        public static void ReleaseMouse(int button) => ReleaseKey(KeyCode.Mouse0 + button);
        public static void PressKey(KeyCode key) => s_pending.Add((key, true));
        public static void ReleaseKey(KeyCode key) => s_pending.Add((key, false));
        public static void Scroll(float delta) => s_pendingScroll += delta;

        internal static void BeginFrame()
        {
            s_down.Clear(); s_up.Clear();
            var touched = new HashSet<KeyCode>();
            int used = 0;
            foreach (var (key, press) in s_pending)
            {
                if (!touched.Add(key)) break;          // a second change of the same key waits for the next frame
                used++;
                if (press) { if (s_held.Add(key)) s_down.Add(key); }
                else if (s_held.Remove(key)) s_up.Add(key);
            }
            s_pending.RemoveRange(0, used);
            s_mouseDelta = s_mousePosition - s_lastFrameMouse;
            s_lastFrameMouse = s_mousePosition;
            s_scroll = s_pendingScroll; s_pendingScroll = 0f;
            s_inputString = TypedText();
        }
        internal static void EndFrame()
        {
            s_down.Clear(); s_up.Clear();
            s_mouseDelta = Vector3.zero; s_scroll = 0f; s_inputString = "";
        }
        internal static void Reset()
        {
            s_held.Clear(); s_pending.Clear();
            s_mousePosition = s_lastFrameMouse = Vector3.zero;
            s_pendingScroll = 0f;
            EndFrame();
        }

        /// <summary>
        /// The characters come from this frame's key-downs in HashSet order, not in typing order as
        /// in Unity, and Shift only changes letters, where Unity gives the characters the OS
        /// produced, such as shifted symbols.
        /// </summary>
        static string TypedText()
        {
            var sb = new StringBuilder();
            bool shift = s_held.Contains(KeyCode.LeftShift) || s_held.Contains(KeyCode.RightShift);
            foreach (KeyCode k in s_down)
            {
                if (k >= KeyCode.A && k <= KeyCode.Z) sb.Append(shift ? char.ToUpperInvariant((char)k) : (char)k);
                else if (k >= KeyCode.Space && k <= KeyCode.BackQuote) sb.Append((char)k);
                else if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) sb.Append((char)('0' + (k - KeyCode.Keypad0)));
                else if (k == KeyCode.Backspace) sb.Append('\b');
                else if (k == KeyCode.Return || k == KeyCode.KeypadEnter) sb.Append('\n');
            }
            return sb.ToString();
        }

        // ---- Unity API ----
        public static Vector3 mousePosition => s_mousePosition;
        public static Vector2 mouseScrollDelta => new Vector2(0f, s_scroll);
        public static string inputString => s_inputString;

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        static float Keys(KeyCode neg1, KeyCode neg2, KeyCode pos1, KeyCode pos2) =>
            (GetKey(pos1) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg1) || GetKey(neg2) ? 1f : 0f);

        /// <summary>
        /// Every axis here jumps straight to -1, 0 or 1 with no smoothing, whereas Unity smooths
        /// the keyboard axes in GetAxis. An unknown axis name gives 0 here, while Unity throws an
        /// ArgumentException.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Keys(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
                case "Vertical": return Keys(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
                case "JK": return Keys(KeyCode.J, KeyCode.J, KeyCode.K, KeyCode.K);
                case "UI": return Keys(KeyCode.U, KeyCode.U, KeyCode.I, KeyCode.I);
                case "Mouse X": return s_mouseDelta.x * 0.1f;
                case "Mouse Y": return s_mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_scroll;
                default: return 0f;
            }
        }

        static KeyCode[] ButtonKeys(string buttonName) => buttonName switch
        {
            "Fire1" => new[] { KeyCode.LeftControl, KeyCode.Mouse0 },
            "Fire2" => new[] { KeyCode.LeftAlt, KeyCode.Mouse1 },
            "Fire3" => new[] { KeyCode.LeftShift, KeyCode.Mouse2 },
            "Jump" => new[] { KeyCode.Space },
            "Submit" => new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space },
            "Cancel" => new[] { KeyCode.Escape },
            _ => new KeyCode[0],
        };
        /// <summary>
        /// An unknown button name gives false here, while Unity throws an ArgumentException.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { foreach (KeyCode k in ButtonKeys(buttonName)) if (GetKeyDown(k)) return true; return false; }
    }
}
