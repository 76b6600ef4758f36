// Stand-in for the Unity engine API (not the engine): UnityEditor inspector drawing (PropertyDrawer, CustomPropertyDrawer, EditorGUI, EditorGUIUtility).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        internal Type m_Type;
        internal bool m_UseForChildren;
        public CustomPropertyDrawer(Type type) : this(type, false) { }
        public CustomPropertyDrawer(Type type, bool useForChildren) { m_Type = type; m_UseForChildren = useForChildren; }
    }

    public abstract class PropertyDrawer
    {
        internal PropertyAttribute m_Attribute;

        /// <summary>The PropertyAttribute this drawer is for (null for a drawer of a type).</summary>
        public PropertyAttribute attribute => m_Attribute;

        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) { }
        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) => EditorGUIUtility.singleLineHeight;

        /// <summary>
        /// Stand-in's own, as the inspector picks drawers: the drawer declared with
        /// [CustomPropertyDrawer] for one of the property's field attributes, else for its field
        /// type; attribute filled in. Null when none applies.
        /// </summary>
        public static PropertyDrawer GetDrawer(SerializedProperty property)
        {
            var field = property.m_Field;
            if (field == null) return null;
            var drawers = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(PropertyDrawer).IsAssignableFrom(t) && !t.IsAbstract)
                .SelectMany(t => t.GetCustomAttributes<CustomPropertyDrawer>().Select(a => (drawer: t, a)))
                .ToList();
            bool Fits(CustomPropertyDrawer a, Type target) => a.m_Type == target || (a.m_UseForChildren && a.m_Type.IsAssignableFrom(target));
            foreach (var attr in field.GetCustomAttributes<PropertyAttribute>(true))
                foreach (var (drawer, a) in drawers)
                    if (Fits(a, attr.GetType())) return Create(drawer, attr, field);
            foreach (var (drawer, a) in drawers)
                if (Fits(a, property.m_Type)) return Create(drawer, null, field);
            return null;
        }
        static PropertyDrawer Create(Type drawer, PropertyAttribute attr, FieldInfo field)
        {
            var d = (PropertyDrawer)Activator.CreateInstance(drawer, true);
            d.m_Attribute = attr;
            return d;
        }
    }

    public static class EditorGUIUtility
    {
        public static float singleLineHeight => 18f;
    }

    /// <summary>Draws nothing; PropertyField records what would be drawn (see DrawnProperties).</summary>
    public static class EditorGUI
    {
        /// <summary>Stand-in's own: the property paths PropertyField drew, in order (a host clears it).</summary>
        public static readonly List<string> DrawnProperties = new List<string>();

        /// <summary>Returns true when the property has children, is expanded and includeChildren is false, as the editor does.</summary>
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren = false)
        {
            DrawnProperties.Add(property.propertyPath);
            return !includeChildren && property.isExpanded && property.hasChildren;
        }

        /// <summary>One line for plain fields (also for a collapsed struct, list or class).</summary>
        public static float GetPropertyHeight(SerializedProperty property, GUIContent label = null, bool includeChildren = true)
            => EditorGUIUtility.singleLineHeight;
    }
}
