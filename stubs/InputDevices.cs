// Stand-in for the Unity engine API (not the engine): Input System devices (Mouse, Keyboard, Key) and the cursor.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0, Space = 1,
        A = 15, D = 18, F = 20, Q = 31, S = 33, W = 37,
        LeftShift = 51, LeftCtrl = 55, RightCtrl = 56,
        Escape = 60,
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
    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }
}
