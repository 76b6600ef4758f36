// Stand-in for the Unity engine API (not the engine): GUI (keeps the frame's labels), GUIStyle, GUISkin, GL (draws nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public static class GUI
    {
        static readonly List<string> s_Labels = new List<string>();

        /// <summary>Stand-in only (not engine API): the texts passed to GUI.Label during this frame's OnGUI, in call order.</summary>
        public static IReadOnlyList<string> FrameLabels => s_Labels;

        /// <summary>Stand-in only: called by the frame step right before the OnGUI pass; clears <see cref="FrameLabels"/>.</summary>
        internal static void BeginFrame() => s_Labels.Clear();

        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        static GUISkin s_Skin;
        public static GUISkin skin { get => s_Skin ??= new GUISkin(); set => s_Skin = value; }

        public static void Label(Rect position, string text) => s_Labels.Add(text ?? "");
        public static void Label(Rect position, string text, GUIStyle style) => s_Labels.Add(text ?? "");
        public static void Label(Rect position, GUIContent content) => s_Labels.Add(content?.text ?? "");
        public static void Label(Rect position, GUIContent content, GUIStyle style) => s_Labels.Add(content?.text ?? "");

        public static void DrawTexture(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    /// <summary>Keeps its settings; measures text with a fixed-advance estimate of the font.</summary>
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            richText = other.richText; wordWrap = other.wordWrap; normal = other.normal.Copy();
        }

        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; } = true;
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        float Size => fontSize > 0 ? fontSize : 13f;
        float LineHeight => (float)Math.Ceiling(Size * 1.25f);
        float CharWidth => Size * (fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic ? 0.6f : 0.55f);

        /// <summary>Widest line by its character count, lines from newlines.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            int widest = 0;
            foreach (string line in lines) widest = Math.Max(widest, line.Length);
            return new Vector2((float)Math.Ceiling(widest * CharWidth), lines.Length * LineHeight);
        }

        /// <summary>Line count times line height; with wordWrap, long lines wrap at width.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int lines = 0;
            foreach (string line in (content?.text ?? "").Split('\n'))
            {
                int wraps = 1;
                if (wordWrap && width > 0f) wraps = Math.Max(1, (int)Math.Ceiling(line.Length * CharWidth / width));
                lines += wraps;
            }
            return lines * LineHeight;
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true, normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter, normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter, normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
    }

    /// <summary>Immediate-mode drawing: accepted and ignored.</summary>
    public static class GL
    {
        public const int LINES = 1, LINE_STRIP = 2, TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix() { }
        public static void LoadIdentity() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
    }
}
