// Stand-in for the Unity engine's Debug: messages go to the console; drawing does nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Logging (to the console) and debug drawing (nothing is drawn).
    /// </summary>
    public static class Debug
    {
        /// <summary>False: this is a release player.</summary>
        public static bool isDebugBuild
        {
            get { return false; }
        }

        /// <summary>Logs a message.</summary>
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        /// <summary>Logs a message about <paramref name="context"/>.</summary>
        public static void Log(object message, Object context)
        {
            Debug.Log(message);
        }

        /// <summary>Logs a formatted message.</summary>
        public static void LogFormat(string format, params object[] args)
        {
            Debug.Log(string.Format(format, args));
        }

        /// <summary>Logs a warning.</summary>
        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + message);
        }

        /// <summary>Logs a warning about <paramref name="context"/>.</summary>
        public static void LogWarning(object message, Object context)
        {
            Debug.LogWarning(message);
        }

        /// <summary>Logs a formatted warning.</summary>
        public static void LogWarningFormat(string format, params object[] args)
        {
            Debug.LogWarning(string.Format(format, args));
        }

        /// <summary>Logs an error.</summary>
        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        /// <summary>Logs an error about <paramref name="context"/>.</summary>
        public static void LogError(object message, Object context)
        {
            Debug.LogError(message);
        }

        /// <summary>Logs a formatted error.</summary>
        public static void LogErrorFormat(string format, params object[] args)
        {
            Debug.LogError(string.Format(format, args));
        }

        /// <summary>Logs an exception as an error.</summary>
        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        /// <summary>Logs <paramref name="message"/> as an error when <paramref name="condition"/> is false.</summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogError("Assertion failed: " + message);
            }
        }

        /// <summary>Draws nothing.</summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        /// <summary>Draws nothing.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }
}
