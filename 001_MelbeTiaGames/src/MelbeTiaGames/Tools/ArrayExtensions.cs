using System;
using UnityEngine;

namespace MelbeTiaGames.Tools
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// Return the final element in the array.
		/// </summary>
		/// <returns>The last.</returns>
		/// <param name="array">Array.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static T Last<T>(this T[] array)
		{
			// Throws IndexOutOfRangeException on an empty array.
			return array[array.Length - 1];
		}

		/// <summary>
		/// Gets the number of instances of a particular element in 
		/// an array.
		/// </summary>
		/// <returns>The number of instances found.</returns>
		/// <param name="array">Array.</param>
		/// <param name="element">Element.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static int CountOf<T>(this T[] array, T element)
		{
			int count = 0;
			for (int i = 0; i < array.Length; i++)
			{
				// Throws on a null element, because Equals is called on the array item and not on
				// the argument.
				if (array[i].Equals(element))
				{
					++count;
				}
			}

			return count;
		}

		/// <summary>
		/// Shuffles the given array uses the provided RNG.
		/// Passing in the RNG is useful for replicating the same shuffle
		/// with the same random seed.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="rng">Rng.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static void Shuffle<T>(this T[] array, System.Random rng)
		{
			int n = array.Length;
			// Fisher–Yates shuffle. Every position swaps with a random index at or below it, so
			// each ordering is equally likely. Arrays of length 0 or 1 stay as they are.
			while (n > 1)
			{
				n--;
				// The upper bound of Next is exclusive, so n + 1 lets an element stay in place.
				int k = rng.Next(0, n + 1);
				var value = array[k];
				array[k] = array[n];
				array[n] = value;
			}
		}

        /// <summary>
        /// Shuffles the given array with system RNG.
        /// </summary>
        /// <param name="array">Array.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static void Shuffle<T>(this T[] array)
        {
            Shuffle(array, RandomUtilities.RNGSingleton);
        }

        /// <summary>
        /// Gets the value of a specified item in a 2d array.
        /// </summary>
        /// <returns>The value at XY.</returns>
        /// <param name="array2D">Array2 d.</param>
        /// <param name="xy">Xy.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T GetValue<T>(this T[,] array2D, Vector2Int xy)
        {
            return array2D[xy.x, xy.y];
        }

		/// <summary>
		/// Returns the number of elements in a 2D array.
		/// </summary>
		/// <returns>The total number elements.</returns>
		/// <param name="array2D">Array 2 d.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static int GetTotalNumElements<T>(this T[,] array2D)
		{
			// Example: a 3 by 4 array holds 12 elements.
			return array2D.GetLength(0) * array2D.GetLength(1);
		}

        /// <summary>
        /// Sets the value of a specified item in a 2d array.
        /// </summary>
        /// <param name="array2D">Array2 d.</param>
        /// <param name="xy">Xy.</param>
        /// <param name="value">Value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static void SetValueAtXY<T>(this T[,] array2D, Vector2Int xy, T value)
        {
            array2D[xy.x, xy.y] = value;
        }
	}
}
