/*
 * Turns an enum value into display text. It takes the key from the value's Description attribute,
 * or the value's own name if the field has none, and passes that key to the shared localization
 * manager for translation.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Localization;

static class EnumLocalizationExtensions
{
    public static string GetLocalizedDescription(this Enum e)
    {
        string key = GetNameFromDescriptionAttribute(e);
        return LocalizationManager.Instance.Translate(key);
    }

    /// <summary>
    /// Finds the enum field whose name matches the value's name and reads its DescriptionAttribute.
    /// For example, ViolationType.NoHardHat yields the key "Plugins.HardHatDetection.NoHardhat".
    /// </summary>
    private static string GetNameFromDescriptionAttribute(Enum e)
    {
        FieldInfo fi = e.GetType().GetField(e.ToString());
        var attr = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
        if (attr.Length == 0)   return e.ToString();
        DescriptionAttribute description = (DescriptionAttribute) attr[0];
        return description.Description;
    }
}
