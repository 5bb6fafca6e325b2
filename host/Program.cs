using System;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The start: does the engine's part for the game's scripts.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point.
        /// </summary>
        public static int Main(string[] args)
        {
            Console.WriteLine("host: nothing to start yet");
            return 0;
        }
    }
}
