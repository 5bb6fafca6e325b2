namespace MelbeTiaGames.Tools
{
    public static class StringExtensions
    {
        /// <summary>
        /// Formats the string with <paramref name="args"/>, as string.Format does.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
