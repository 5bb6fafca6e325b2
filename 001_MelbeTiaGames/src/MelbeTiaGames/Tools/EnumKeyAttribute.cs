namespace MelbeTiaGames.Tools
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Labels the entries of a serialized list with the names of an enum's values, so entry i
    /// shows as the enum value i. Inspector only.
    /// </summary>
    public class EnumKeyAttribute : PropertyAttribute
    {
        public EnumKeyAttribute(Type enumType)
        {
            this.EnumType = enumType;
        }

        /// <summary>
        /// Gets the enum whose names label the entries.
        /// </summary>
        public Type EnumType { get; private set; }
    }
}
