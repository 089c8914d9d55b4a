// Stand-in for UnityEngine.InputSystem's Keyboard, Key and KeyControl (Input System package). There is no real
// keyboard: the host calls Keyboard.Press(key), and that key reads wasPressedThisFrame during the next frame only.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key { None, F5 }

    public class Keyboard
    {
        static readonly object s_lock = new object();
        static readonly HashSet<Key> s_pending = new HashSet<Key>();   // pressed since the last frame began
        static HashSet<Key> s_thisFrame = new HashSet<Key>();
        static readonly Dictionary<Key, KeyControl> s_controls = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; } = new Keyboard();

        // At the start of each frame the keys pressed since the previous frame become this frame's presses.
        static Keyboard()
        {
            PlayerLoopHost.EarlyUpdate += () =>
            {
                lock (s_lock) { s_thisFrame = new HashSet<Key>(s_pending); s_pending.Clear(); }
            };
        }

        // Host hook: the key is pressed (and released) now; it reads as pressed this frame in the next frame.
        public static void Press(Key key) { lock (s_lock) s_pending.Add(key); }

        internal static bool PressedThisFrame(Key key) { lock (s_lock) return s_thisFrame.Contains(key); }

        public KeyControl this[Key key]
        {
            get { lock (s_lock) return s_controls.TryGetValue(key, out var c) ? c : s_controls[key] = new KeyControl(key); }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal KeyControl(Key key) { keyCode = key; }
        public Key keyCode { get; }
        public bool wasPressedThisFrame => Keyboard.PressedThisFrame(keyCode);
    }
}
