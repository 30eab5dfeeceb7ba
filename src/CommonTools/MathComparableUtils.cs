/*
 * Clamps a comparable value into a range using only CompareTo, with a ref overload that writes the
 * result back.
 */
using System;
using CommonTools;

namespace CommonTools
{
    public static class MathComparableUtils<T> where T: IComparable<T>
    {
        /// <summary>
        /// The upper bound is tested first and the bounds are not validated: with min 10 and max 5,
        /// a value of 7 gives 5 and a value of 3 gives 10.
        /// </summary>
        public static T Clamp(T value, T minValue, T maxValue)
        {
            // ReSharper disable once InconsistentNaming
            if (value.CompareTo(maxValue) > 0)
            {
                return maxValue;
            }

            // ReSharper disable once InconsistentNaming
            if (value.CompareTo(minValue) < 0)
            {
                return minValue;
            }

            return value;
        }

        public static void Clamp(ref T value, T minValue, T maxValue)
        {
            value = Clamp(value, minValue, maxValue);
        }
    }

    
}
