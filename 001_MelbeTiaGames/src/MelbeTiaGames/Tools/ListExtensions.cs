namespace MelbeTiaGames.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Helpers on lists (and, through IList, arrays). Those taking a System.Random repeat with
    /// its seed; without one they use <see cref="RandomUtilities.RNGSingleton"/>.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Gets a random element; the list must not be empty.
        /// </summary>
        public static T GetRandomElement<T>(this IList<T> list, Random rng = null)
        {
            return list[(rng ?? RandomUtilities.RNGSingleton).Next(list.Count)];
        }

        /// <summary>
        /// Gets the element at <paramref name="index"/> wrapped into the list's range, so the
        /// index may run past either end: for 3 elements, 3 gives the first and -1 the last.
        /// </summary>
        public static T GetElementAtWrappedIndex<T>(this IList<T> list, int index)
        {
            return list[MathfUtilities.Wrap(index, 0, list.Count - 1)];
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return true;
            }

            ICollection<T> sized = collection as ICollection<T>;
            if (sized != null)
            {
                return sized.Count == 0;
            }

            using (IEnumerator<T> enumerator = collection.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Shuffles the list in place (every order equally likely).
        /// </summary>
        public static void Shuffle<T>(this List<T> list, Random rng = null)
        {
            rng = rng ?? RandomUtilities.RNGSingleton;
            for (int n = list.Count - 1; n > 0; n--)
            {
                int k = rng.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Removes the null entries, destroyed engine objects included.
        /// </summary>
        public static void RemoveNullEntries<T>(this List<T> list)
        {
            list.RemoveAll(item => item == null || (item is UnityEngine.Object && (item as UnityEngine.Object) == null));
        }

        /// <summary>
        /// Adds the item unless the list already holds it.
        /// </summary>
        public static void AddUnique<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Gets how many entries equal <paramref name="element"/>.
        /// </summary>
        public static int CountOf<T>(this List<T> list, T element)
        {
            int count = 0;
            foreach (T item in list)
            {
                if (EqualityComparer<T>.Default.Equals(item, element))
                {
                    count++;
                }
            }

            return count;
        }

        public static T First<T>(this List<T> list)
        {
            return list[0];
        }

        public static T Last<T>(this List<T> list)
        {
            return list[list.Count - 1];
        }

        /// <summary>
        /// Moves every element one place toward the front; the first goes to the back.
        /// </summary>
        public static void ShiftAllDown<T>(this List<T> list)
        {
            if (list.Count > 1)
            {
                T first = list[0];
                list.RemoveAt(0);
                list.Add(first);
            }
        }

        /// <summary>
        /// Moves the element at <paramref name="index"/> one place toward the front, swapping it
        /// with its neighbour; the first element swaps with the last.
        /// </summary>
        public static void ShiftElementDown<T>(this List<T> list, int index)
        {
            int other = index == 0 ? list.Count - 1 : index - 1;
            T value = list[index];
            list[index] = list[other];
            list[other] = value;
        }

        /// <summary>
        /// Gets the elements as text, separated by commas.
        /// </summary>
        public static string Print<T>(this List<T> list)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(list[i]);
            }

            return builder.ToString();
        }
    }
}
