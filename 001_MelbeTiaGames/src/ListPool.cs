using System.Collections.Generic;

/// <summary>
/// Reuses lists to spare allocations: <see cref="Allocate{T}()"/> hands out an empty list, and
/// <see cref="Free{T}"/> (also callable as <c>list.Free()</c>) clears it and takes it back. A
/// freed list must not be used again.
/// </summary>
public static class ListPool
{
    public static List<T> Allocate<T>()
    {
        return ListPool<T>.Allocate();
    }

    /// <summary>
    /// Gets a pooled list holding a copy of <paramref name="contents"/>.
    /// </summary>
    public static List<T> Allocate<T>(IEnumerable<T> contents)
    {
        List<T> list = ListPool<T>.Allocate();
        list.AddRange(contents);
        return list;
    }

    public static void Free<T>(this List<T> list)
    {
        ListPool<T>.Free(list);
    }
}
