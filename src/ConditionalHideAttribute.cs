using System;
using UnityEngine;


namespace UltimateProceduralCaves
{
    /// <summary>
    /// Property attribute that hides a field in the Inspector when a referenced
    /// boolean <i>or</i> enum field has a particular value.
    ///
    /// Source (Boolean): A bool property on the same serialized object.
    /// Source (Enum-based): An enum property on the same serialized object.
    ///
    /// USAGE EXAMPLES:
    /// ===============
    ///
    /// Boolean source:
    /// ---------------
    /// [SerializeField] private bool usePhysics = true;
    ///
    /// // Show force only when usePhysics is TRUE
    /// [ConditionalHide("usePhysics", true)]
    /// [SerializeField] private float force;
    ///
    /// Enum source:
    /// ------------
    /// public enum GenerationMode { Simple, Advanced }
    ///
    /// [SerializeField] private GenerationMode uiMode;
    ///
    /// // Hide when mode is Simple (enum index 0)
    /// [ConditionalHide("uiMode", 0)]
    /// [SerializeField] private int advancedWidth;
    ///
    /// // Hide when mode is Advanced (enum index 1)
    /// [ConditionalHide("uiMode", 1)]
    /// [SerializeField] private int advancedHeight;
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
    public sealed class ConditionalHideAttribute : PropertyAttribute
    {
        // The field that is being referenced for conditional hiding control.
        public readonly string ConditionalSourceField;

        // For bool-source: whether to show when the bool is true.
        public readonly bool ShowIfTrue;

        // For enum-source: the enum index you want to hide this for.
        public readonly int EnumIndex;

        #region BOOLEAN

        /// <summary>
        /// Conditionally hide a field based on the value of another boolean field
        /// </summary>
        public ConditionalHideAttribute(string boolFieldName, bool showIfTrue)
        {
            // The bool constructor leaves EnumIndex at 0, so a drawer cannot tell the mode from
            // EnumIndex alone; it has to check the source property's type.
            this.ConditionalSourceField = boolFieldName;
            // ShowIfTrue true means the field is drawn only while the bool is true; false inverts
            // that.
            this.ShowIfTrue = showIfTrue;
        }

        #endregion BOOLEAN

        #region ENUM

        /// <summary>
        /// Conditionally hide a field based on the index of an enum field
        /// </summary>
        public ConditionalHideAttribute(string enumFieldName, int enumIndex)
        {
            // The enum constructor leaves ShowIfTrue false, so it carries no meaning for an enum
            // source.
            this.ConditionalSourceField = enumFieldName;
            // This is the declaration index of the enum value, not its numeric value, so
            // reordering the enum's members changes which value hides the field.
            this.EnumIndex = enumIndex;
        }

        #endregion ENUM
    }
}
