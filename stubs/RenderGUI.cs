// Stand-in for the Unity engine API (not the engine): GUI (keeps the frame's labels), GUIStyle, GUISkin, GL (draws nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Bold = 1, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }

    public static class GUI
    {
        static readonly List<string> s_Labels = new List<string>();

        /// <summary>Stand-in only (not engine API): the texts passed to GUI.Label during this frame's OnGUI, in call order.</summary>
        public static IReadOnlyList<string> FrameLabels => s_Labels;

        /// <summary>Stand-in only: called by the frame step right before the OnGUI pass; clears <see cref="FrameLabels"/>.</summary>
        internal static void BeginFrame() => s_Labels.Clear();

        public static Color color { get; set; } = Color.white;

        static GUISkin s_Skin;
        public static GUISkin skin { get => s_Skin ??= new GUISkin(); set => s_Skin = value; }

        public static void Label(Rect position, string text, GUIStyle style) => s_Labels.Add(text ?? "");
        public static void Label(Rect position, GUIContent content, GUIStyle style) => s_Labels.Add(content?.text ?? "");

        public static void DrawTexture(Rect position, Texture image) { }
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
    }

    /// <summary>Immediate-mode drawing: accepted and ignored.</summary>
    public static class GL
    {
        public const int LINES = 1;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
    }
}
