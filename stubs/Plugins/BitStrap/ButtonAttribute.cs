// Replaces BitStrap's ButtonAttribute (BitStrap): shows a method as an inspector button (editor only).
using System;

namespace BitStrap
{
    /// <summary>
    /// Marks a method that the editor offers as a button; no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
    }
}
