/*
 * Defines an abstract serializable range of comparable values whose ends are kept ordered when
 * built from two values. Equality compares both ends by CompareTo and requires matching runtime
 * types, with the operators routing through Equals. Drawing a random value is left to subclasses,
 * with a parameterless overload supplying the shared generator.
 */
namespace MelbeTiaGames.Tools
{
    using UnityEngine;
    using System;

    /// <summary>
    /// Numeric Bounds, which hold a range of values, and provide
    /// computations dealing with the range. Examples of use:
    /// * Checking whether a value is within Bounds.
    /// * Getting a random value within Bounds.
    /// </summary>
    /// <typeparam name="T">The type of numbers these Bounds hold, like float or int.</typeparam>
    [System.Serializable]
    public abstract class NumericBounds<T> where T : System.IComparable
    {
        [SerializeField] T min;
        [SerializeField] T max;

        public abstract T GetRandomValueWithinBounds(System.Random rng);

        /// <summary>
        /// Both ends become default(T), e.g. 0 for int, so the range holds that single value.
        /// </summary>
        public NumericBounds()
        {
            this.min = default(T);
            this.max = default(T);
        }

        public NumericBounds(T minValue, T maxValue)
        {
            // Reversed input is swapped so min never exceeds max: (5, 2) stores min 2 and max 5.
            if (minValue.CompareTo(maxValue) > 0)
            {
                this.min = maxValue;
                this.max = minValue;
            }
            else
            {
                this.min = minValue;
                this.max = maxValue;
            }
        }

        public T Min { get { return this.min; } }

        public T Max { get { return this.max; } }

        public static bool operator == (NumericBounds<T> lhs, NumericBounds<T> rhs)
        {
            // This also covers both sides being null; otherwise a null right side falls through to
            // Equals, which returns false.
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(lhs, null))
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (NumericBounds<T> lhs, NumericBounds<T> rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            // Exact runtime types must match, so two different subclasses with equal ends are
            // unequal.
            if(this.GetType() != obj.GetType()) { return false; }

            NumericBounds<T> other = (NumericBounds<T>)obj;

            if(!Min.CompareTo(other.Min).Equals(0)) { return false; }

            if (!Max.CompareTo(other.Max).Equals(0)) { return false; }

            return true;
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public bool IsValueWithinBounds(T value)
        {
            // Both ends are inclusive: for [2, 5], both 2 and 5 pass.
            return Min.CompareTo(value) <= 0 && Max.CompareTo(value) >= 0;
        }

        public T GetRandomValueWithinBounds()
        {
            return this.GetRandomValueWithinBounds(RandomUtilities.RNGSingleton);
        }
    }
}
