// Stand-in for UnityEngine.InputSystem's Keyboard, Key and KeyControl (Input System package). There is no real
// keyboard: the host calls Keyboard.Press(key), and that key reads wasPressedThisFrame during the next frame only.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected
    }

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
