/*
 * Maps between an enum's member names and their integer values by scanning every value of the
 * given enum type and returning the first match. Name lookup ignores case under the invariant
 * culture. Both methods expect an int-backed enum, because unboxing a value of another underlying
 * type to int throws InvalidCastException.
 */
using System;

internal class EnumNameConverter
{
    /// <summary>
    /// With no match this returns false and sets value to -1, so -1 only means something alongside
    /// the return value.
    /// </summary>
    public bool TryGetEnumValueByName(string enumPropertyName, Type enumType, out int value)
    {
        value = -1;
        foreach (var enumValue in enumType.GetEnumValues())
        {
            var enumValueAsString = enumValue.ToString();
            if (!string.Equals(enumValueAsString, enumPropertyName, StringComparison.InvariantCultureIgnoreCase))
                continue;

            value = (int)enumValue;
            return true;
        }

        return false;
    }

    /// <summary>
    /// With no match this returns false and leaves the name as an empty string.
    /// </summary>
    public bool TryGetEnumNameByValue(int enumPropertyIndex, Type enumType, out string enumValueString)
    {
        enumValueString = string.Empty;
        foreach (var enumValue in enumType.GetEnumValues())
        {
            var enumValueAsString = enumValue.ToString();
            if ((int)enumValue != enumPropertyIndex)
                continue;

            enumValueString = enumValueAsString;
            return true;
        }

        return false;
    }
}
