// Stand-in for the Unity engine API (not the engine): Input System devices (Mouse, Keyboard, Key) and the cursor.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0, Space = 1, Enter = 2, Tab = 3, Backquote = 4, Quote = 5, Semicolon = 6, Comma = 7, Period = 8,
        Slash = 9, Backslash = 10, LeftBracket = 11, RightBracket = 12, Minus = 13, Equals = 14,
        A = 15, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1 = 41, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift = 51, RightShift = 52, LeftAlt = 53, RightAlt = 54, LeftCtrl = 55, RightCtrl = 56,
        LeftMeta = 57, RightMeta = 58, ContextMenu = 59, Escape = 60,
        LeftArrow = 61, RightArrow = 62, UpArrow = 63, DownArrow = 64, Backspace = 65,
        PageDown = 66, PageUp = 67, Home = 68, End = 69, Insert = 70, Delete = 71,
    }

    /// <summary>The mouse; always present. The host drives it through the controls' Press/Release/Set.</summary>
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control(false);
        public Vector2Control delta { get; } = new Vector2Control(true);
        public Vector2Control scroll { get; } = new Vector2Control(true);

        internal void Update() { leftButton.Update(); rightButton.Update(); middleButton.Update(); position.Update(); delta.Update(); scroll.Update(); }
        internal void Reset() { leftButton.Reset(); rightButton.Reset(); middleButton.Reset(); position.Reset(); delta.Reset(); scroll.Reset(); }
    }

    /// <summary>The keyboard; always present. The host presses keys with e.g. Keyboard.current[Key.W].Press().</summary>
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key))) if (k != Key.None) m_Keys[k] = new KeyControl(k);
        }

        public KeyControl this[Key key] => m_Keys[key];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl wKey => this[Key.W];
        public KeyControl aKey => this[Key.A];
        public KeyControl sKey => this[Key.S];
        public KeyControl dKey => this[Key.D];
        public KeyControl fKey => this[Key.F];
        public KeyControl qKey => this[Key.Q];

        internal void Update() { foreach (var k in m_Keys.Values) k.Update(); }
        internal void Reset() { foreach (var k in m_Keys.Values) k.Reset(); }
    }

    /// <summary>Advances the devices once per frame (EditorApplication.Step).</summary>
    internal static class InputFrame
    {
        internal static void Update() { Mouse.current.Update(); Keyboard.current.Update(); }
        internal static void Reset() { Mouse.current.Reset(); Keyboard.current.Reset(); }
    }
}

namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }
}
