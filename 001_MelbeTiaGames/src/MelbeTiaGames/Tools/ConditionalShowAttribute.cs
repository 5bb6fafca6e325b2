namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Shows a field in the inspector only when another serialized field (a bool, an object
    /// reference, or an enum holding one of <see cref="EnumValues"/>) says so. Inspector only.
    /// </summary>
    public class ConditionalShowAttribute : PropertyAttribute
    {
        /// <summary>
        /// Shown when the named bool is true or the named reference is set.
        /// </summary>
        public ConditionalShowAttribute(string conditionalSourceField, bool hideInInspector = false)
            : this(conditionalSourceField, hideInInspector, false)
        {
        }

        /// <summary>
        /// Shown when the named bool or reference is set, or unset when <paramref name="inverse"/>.
        /// </summary>
        public ConditionalShowAttribute(string conditionalSourceField, bool hideInInspector, bool inverse)
        {
            this.ConditionalSourceField = conditionalSourceField;
            this.HideInInspector = hideInInspector;
            this.Inverse = inverse;
        }

        /// <summary>
        /// Shown when the named enum field holds one of <paramref name="enumValues"/>.
        /// </summary>
        public ConditionalShowAttribute(string conditionalSourceField, bool hideInInspector, params int[] enumValues)
        {
            this.ConditionalSourceField = conditionalSourceField;
            this.HideInInspector = hideInInspector;
            this.EnumValues = enumValues;
        }

        /// <summary>
        /// Gets the name of the field the condition reads.
        /// </summary>
        public string ConditionalSourceField { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the field is hidden, rather than greyed out, when the
        /// condition fails.
        /// </summary>
        public bool HideInInspector { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the condition is inverted.
        /// </summary>
        public bool Inverse { get; private set; }

        /// <summary>
        /// Gets the enum values (as ints) that show the field, or null for a bool or reference.
        /// </summary>
        public int[] EnumValues { get; private set; }
    }
}
