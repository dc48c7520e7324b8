// Stand-in for UnityEngine.Input: keys, axes and mouse button 0, fed by the player's console.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, Space, Escape, LeftArrow, RightArrow, LeftShift, RightShift, RightControl, Mouse0 }

    public class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && down.Contains(KeyCode.Mouse0);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        internal static void Press(KeyCode key) { held.Add(key); down.Add(key); }
        internal static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }

        // Keys pressed "for one frame" are let go at the end of the frame after they went down.
        internal static readonly HashSet<KeyCode> oneFrame = new HashSet<KeyCode>();

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var k in oneFrame) Release(k);
            oneFrame.Clear();
        }
    }
}
