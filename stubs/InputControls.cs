// Stand-in for the Unity engine API (not the engine): Input System controls (ButtonControl, KeyControl, Vector2Control), driven by the host.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A button. The host presses and releases it (Press/Release are the stand-in's own); the
    /// frame (EditorApplication.Step) after a press sees wasPressedThisFrame, likewise for a release.
    /// </summary>
    public class ButtonControl
    {
        bool m_Down, m_FrameDown, m_PressedThisFrame, m_ReleasedThisFrame;
        int m_Presses, m_Releases;

        public bool isPressed => m_FrameDown;
        public bool wasPressedThisFrame => m_PressedThisFrame;

        /// <summary>Stand-in's own: the host holds the button down (seen from the next frame on).</summary>
        public void Press() { if (!m_Down) { m_Down = true; m_Presses++; } }
        /// <summary>Stand-in's own: the host lets the button go (seen from the next frame on).</summary>
        public void Release() { if (m_Down) { m_Down = false; m_Releases++; } }

        internal void Update()
        {
            m_PressedThisFrame = m_Presses > 0;
            m_ReleasedThisFrame = m_Releases > 0;
            m_FrameDown = m_Down;
            m_Presses = m_Releases = 0;
        }
        internal void Reset()
        {
            m_Down = m_FrameDown = m_PressedThisFrame = m_ReleasedThisFrame = false;
            m_Presses = m_Releases = 0;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }
        internal KeyControl(Key key) { keyCode = key; }
    }

    /// <summary>
    /// A 2D value. Set (the stand-in's own): a position keeps its value until set again; a
    /// per-frame value (mouse delta, scroll) holds for exactly the next frame, then reads zero.
    /// </summary>
    public class Vector2Control
    {
        readonly bool m_PerFrame;
        Vector2 m_Value, m_Next;
        bool m_HasNext;

        internal Vector2Control(bool perFrame) { m_PerFrame = perFrame; }

        public Vector2 ReadValue() => m_Value;

        /// <summary>Stand-in's own: the host sets the value (a per-frame value shows in the next frame only).</summary>
        public void Set(Vector2 value)
        {
            if (m_PerFrame) { m_Next = value; m_HasNext = true; }
            else m_Value = value;
        }

        internal void Update()
        {
            if (!m_PerFrame) return;
            m_Value = m_HasNext ? m_Next : Vector2.zero;
            m_HasNext = false;
        }
        internal void Reset() { m_Value = m_Next = Vector2.zero; m_HasNext = false; }
    }
}
