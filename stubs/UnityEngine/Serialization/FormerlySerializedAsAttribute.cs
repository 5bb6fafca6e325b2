// Stand-in for the Unity engine's FormerlySerializedAs: the old name of a serialized field.
using System;

namespace UnityEngine.Serialization
{
    /// <summary>Names the field as it was serialized before a rename.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>Sets the old name.</summary>
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        /// <summary>The old name.</summary>
        public string oldName { get; }
    }
}
