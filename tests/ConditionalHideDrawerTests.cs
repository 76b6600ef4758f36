/*
 * Checks ConditionalHideDrawer against bool and enum sources, a field inside a serializable struct
 * and a missing source. Shown runs the drawer on every marked field and returns the visible ones
 * as a comma-separated list. A hidden field must have zero height and draw nothing; a shown field
 * must have the full property height and draw exactly itself.
 */
using System;
using System.Linq;
using UltimateProceduralCaves;
using UnityEditor;
using UnityEngine;
using Xunit;

public class ConditionalHideDrawerTests
{
    // Numbers unlike the declaration indexes: the drawer must compare the index.
    public enum Mode { Simple = 5, Advanced = 9 }
    [Serializable] public struct Group { public bool on; [ConditionalHide("on", true)] public float onlyWhenOn; }

    public class Host : MonoBehaviour
    {
        [SerializeField] bool usePhysics;
        [SerializeField] Mode uiMode = Mode.Simple;
        [ConditionalHide("usePhysics", true)] [SerializeField] float force;
        [ConditionalHide("usePhysics", false)] [SerializeField] float drag;
        /// <summary>
        /// Judging by the asserts, the int is the enum index at which the field hides: at index 0
        /// advancedWidth hides and simpleWidth shows, and at index 1 this flips.
        /// </summary>
        [ConditionalHide("uiMode", 0)] [SerializeField] int advancedWidth;
        [ConditionalHide("uiMode", 1)] [SerializeField] int simpleWidth;
        /// <summary>
        /// A source that doesn't exist leaves the field shown in both states.
        /// </summary>
        [ConditionalHide("noSuchField", true)] [SerializeField] int orphan;
        [SerializeField] Group group;
    }

    static readonly string[] Marked = { "force", "drag", "advancedWidth", "simpleWidth", "orphan", "group.onlyWhenOn" };

    // The marked fields the real drawer shows; a hidden one must take no height and draw nothing.
    static string Shown(SerializedObject so) => string.Join(",", Marked.Where(path =>
    {
        SerializedProperty p = so.FindProperty(path);
        PropertyDrawer drawer = PropertyDrawer.GetDrawer(p);
        Assert.IsType<ConditionalHideDrawer>(drawer);
        float h = drawer.GetPropertyHeight(p, new GUIContent(path));
        // Cleared before each draw, so the list holds only what this single call drew.
        EditorGUI.DrawnProperties.Clear();
        drawer.OnGUI(new Rect(0, 0, 300, h), p, new GUIContent(path));
        Assert.True(h == 0f || h == EditorGUI.GetPropertyHeight(p, null, true));
        Assert.Equal(h > 0f ? new[] { path } : new string[0], EditorGUI.DrawnProperties);
        return h > 0f;
    }));

    [Fact]
    public void ConditionalHide_FieldsFollowBoolAndEnumSources()
    {
        EditorApplication.NewScene();
        var so = new SerializedObject(new GameObject("host").AddComponent<Host>());
        Assert.Equal("drag,simpleWidth,orphan", Shown(so));

        so.FindProperty("usePhysics").boolValue = true;
        // Index 1 is Advanced, whose underlying value 9 differs from its index.
        so.FindProperty("uiMode").enumValueIndex = 1;
        so.FindProperty("group.on").boolValue = true;
        Assert.Equal("force,advancedWidth,orphan,group.onlyWhenOn", Shown(so));
    }
}
