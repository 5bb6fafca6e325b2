using System.Collections.Generic;

/// <summary>
/// The pool of lists of one element type.
/// </summary>
public static class ListPool<T>
{
    private static readonly Stack<List<T>> FreeLists = new Stack<List<T>>();

    public static List<T> Allocate()
    {
        return FreeLists.Count > 0 ? FreeLists.Pop() : new List<T>();
    }

    /// <summary>
    /// Clears the list and keeps it for a later <see cref="Allocate"/>. Freeing null does nothing.
    /// </summary>
    public static void Free(List<T> list)
    {
        if (list == null)
        {
            return;
        }

        list.Clear();
        FreeLists.Push(list);
    }
}
