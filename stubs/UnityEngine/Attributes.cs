// Stand-in for the Unity engine's script attributes: markers for the serializer and the editor, read by nothing else here
// (except SerializeField, which Instantiate's copy follows).
using System;

namespace UnityEngine
{
    /// <summary>Serializes a non-public field.</summary>
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Hides a field in the inspector.</summary>
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Base class of the attributes that change how a field shows in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    /// <summary>A tooltip for a field.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        /// <summary>The tooltip text.</summary>
        public readonly string tooltip;

        /// <summary>Sets the tooltip text.</summary>
        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    /// <summary>A header above a field.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>The header text.</summary>
        public readonly string header;

        /// <summary>Sets the header text.</summary>
        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    /// <summary>Limits a number field to a range.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>The lowest value.</summary>
        public readonly float min;

        /// <summary>The highest value.</summary>
        public readonly float max;

        /// <summary>Sets the range.</summary>
        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    /// <summary>Space above a field.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
    }

    /// <summary>Edits a string field in a multi-line text area.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TextAreaAttribute : PropertyAttribute
    {
    }

    /// <summary>Adds the components of the given types along with this one.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>Requires one component type.</summary>
        public RequireComponent(Type requiredComponent)
        {
            this.Types = new[] { requiredComponent };
        }

        /// <summary>Requires two component types.</summary>
        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            this.Types = new[] { requiredComponent, requiredComponent2 };
        }

        /// <summary>The required component types.</summary>
        internal Type[] Types { get; }
    }

    /// <summary>Allows one component of this type on a GameObject.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    /// <summary>Places the component in the editor's component menu.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>Sets the menu path.</summary>
        public AddComponentMenu(string menuName)
        {
        }
    }

    /// <summary>Lists the asset type in the editor's create menu.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        /// <summary>The menu path.</summary>
        public string menuName { get; set; }

        /// <summary>The default file name.</summary>
        public string fileName { get; set; }
    }

    /// <summary>Runs the script in the editor too.</summary>
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Makes the GameObject the one selected in the scene view.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SelectionBaseAttribute : Attribute
    {
    }

    /// <summary>Adds a method to the component's context menu in the editor.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>Sets the menu item name.</summary>
        public ContextMenu(string itemName)
        {
        }
    }
}
