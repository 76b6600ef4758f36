// Stand-in for the Unity engine API (not the engine): GUIContent, the text (and tooltip) of a GUI element.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public string tooltip;

        public GUIContent(string text) : this(text, "") { }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }

        public override string ToString() => text;
    }
}
