namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Logging for messages that should not stop anyone: they go to the log as plain entries.
    /// </summary>
    public static class QuickLog
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Debug.LogWarningFormat(format, args);
        }
    }
}
