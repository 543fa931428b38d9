// Stand-in for Unity's engine: keyboard and mouse input, set by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { W, A, S, D, Space, LeftControl, RightControl }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButton(int button) => buttons.Contains(button);
        /// <summary>
        /// An axis that was never set gives 0 here. Unity instead throws an ArgumentException for
        /// an axis that isn't set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        // Host side: held until set otherwise.
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) { if (down) buttons.Add(button); else buttons.Remove(button); }
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }
}
