// Stand-in for the Unity engine's exceptions.
using System;

namespace UnityEngine
{
    /// <summary>An error raised by the engine.</summary>
    public class UnityException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public UnityException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Raised when a required component is missing.</summary>
    public class MissingComponentException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public MissingComponentException(string message)
            : base(message)
        {
        }
    }
}
