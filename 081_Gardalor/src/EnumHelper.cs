/*
 * Returns, in Enum.GetValues order, each value of T whose bits overlap the Int32 mask; a
 * zero-valued member never matches.
 */
using System;
using System.Collections.Generic;

internal static class EnumHelper
{
    public static List<T> GetFlags<T>(Int32 flags)
    {
        List<T> result = new List<T>();
        foreach (Object value in Enum.GetValues(typeof(T)))
        {
            if (((Int32) value & flags) != 0)
            {
                result.Add((T) value);
            }
        }

        return result;
    }
}
