namespace MelbeTiaGames.Tools
{
    using System.Diagnostics;

    /// <summary>
    /// Measures real time from its creation and logs laps, for timing loads.
    /// </summary>
    public class RBStopwatch
    {
        private readonly string name;

        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        private double lastLapSeconds;

        public RBStopwatch(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Logs the time since the start and since the previous lap.
        /// </summary>
        public void LogLap(string lapName)
        {
            double seconds = this.stopwatch.Elapsed.TotalSeconds;
            UnityEngine.Debug.LogFormat("[{0}] {1}: {2:F3}s (lap {3:F3}s)", this.name, lapName, seconds, seconds - this.lastLapSeconds);
            this.lastLapSeconds = seconds;
        }
    }
}
