using UnityEditor;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Draws a field marked with ConditionalHideAttribute only while its source field allows it.</summary>
    [CustomPropertyDrawer(typeof(ConditionalHideAttribute))]
    public sealed class ConditionalHideDrawer : PropertyDrawer
    {
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            // A hidden field takes no height, so the fields below it close up instead of leaving a gap.
            return IsShown(property) ? EditorGUI.GetPropertyHeight(property, label, true) : 0f;
        }

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            if (IsShown(property)) EditorGUI.PropertyField(position, property, label, true);
        }

        bool IsShown(SerializedProperty property)
        {
            var hide = (ConditionalHideAttribute)attribute;
            SerializedProperty source = FindSource(property, hide.ConditionalSourceField);
            // A missing source (misspelt or renamed) draws the field as if the attribute were absent.
            if (source == null) return true;
            // The mode is told from the source's type: the bool constructor leaves EnumIndex at 0
            // and the enum one leaves ShowIfTrue false, so neither field alone says which was used.
            switch (source.propertyType)
            {
                case SerializedPropertyType.Boolean: return source.boolValue == hide.ShowIfTrue;
                case SerializedPropertyType.Enum: return source.enumValueIndex != hide.EnumIndex;
                default: return true;
            }
        }

        static SerializedProperty FindSource(SerializedProperty property, string sourceField)
        {
            // Inside a serialized struct the source sits beside the field, so the last element of
            // the field's path is swapped for the source's name; a top-level field has no dot.
            string path = property.propertyPath;
            int dot = path.LastIndexOf('.');
            return property.serializedObject.FindProperty(dot < 0 ? sourceField : path.Substring(0, dot + 1) + sourceField);
        }
    }
}
