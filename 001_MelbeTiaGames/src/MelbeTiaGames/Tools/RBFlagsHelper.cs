namespace MelbeTiaGames.Tools
{
    using System;

    /// <summary>
    /// Operations on bit flags held in [Flags] enums or ints. A flag counts as set when any of
    /// its bits is set, so the zero value is never set.
    /// </summary>
    public static class RBFlagsHelper
    {
        public static bool IsSet<T>(this T flags, T flag) where T : struct, Enum
        {
            return (Convert.ToInt64(flags) & Convert.ToInt64(flag)) != 0;
        }

        public static bool IsSet(this int flags, int flag)
        {
            return (flags & flag) != 0;
        }

        public static void Set<T>(ref this T flags, T flag) where T : struct, Enum
        {
            flags = (T)Enum.ToObject(typeof(T), Convert.ToInt64(flags) | Convert.ToInt64(flag));
        }

        public static void Set(ref int flags, int flag)
        {
            flags |= flag;
        }

        /// <summary>
        /// Sets every bit.
        /// </summary>
        public static void FlagAll<T>(ref T flags) where T : struct, Enum
        {
            flags = (T)Enum.ToObject(typeof(T), ~0L);
        }

        /// <summary>
        /// Flips every bit.
        /// </summary>
        public static void InvertAll<T>(ref T flags) where T : struct, Enum
        {
            flags = (T)Enum.ToObject(typeof(T), ~Convert.ToInt64(flags));
        }
    }
}
