/*
 * Returns an enum value's display text: the localized translation of its first custom attribute
 * when that attribute is a DescriptionAttribute, and otherwise the value's own name.
 */
using System;
using System.ComponentModel;
using Localization;

public static class EnumDescriptionExtensions
{
    public static string GetDescription(this Enum value)
    {
        var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(false);

        string defaultString = value.ToString();

        if (attributes.Length == 0) return defaultString;

        var description = attributes[0] as DescriptionAttribute;

        return description == null ? defaultString : LocalizationManager.Instance.Translate(description.Description);
    }
}
