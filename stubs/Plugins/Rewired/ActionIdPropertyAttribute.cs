// Replaces Rewired's ActionIdPropertyAttribute (Rewired): marks an int field as holding an action id.
using System;

namespace Rewired
{
    /// <summary>
    /// Marks an int field as an action id whose names are the constants of <see cref="Type"/> (editor display only).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdPropertyAttribute : Attribute
    {
        /// <summary>
        /// Names the class whose constants are the action ids.
        /// </summary>
        public ActionIdPropertyAttribute(Type type)
        {
            this.Type = type;
        }

        /// <summary>The class of action id constants.</summary>
        public Type Type { get; }
    }
}
