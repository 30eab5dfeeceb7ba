using System;
using System.ComponentModel;
using System.Reflection;

/// <summary>
/// Translation of localization keys for the camera plug-ins' texts, through the host's localization manager
/// that LocalizationHelper holds (Get, LocalizeString and Tr are the names its callers use).
/// </summary>
public static class LocalizationProvider
{
    public static string Get(string key) => LocalizationHelper.Translate(key);

    public static string LocalizeString(string key) => LocalizationHelper.Translate(key);

    public static string Tr(string key) => LocalizationHelper.Translate(key);
}

public static class LocalizedStringExtensions
{
    /// <summary>The text of the current language for a localization key.</summary>
    public static string ToLocalizedString(this string key) => LocalizationHelper.Translate(key);
}

/// <summary>
/// The text shown for an enum value: its [Description] holds a localization key, which is translated; a value
/// without one (or not a member) is shown as its name or number.
/// </summary>
public static class EnumDescriptionProvider
{
    public static string GetLocalizedDescription(Enum value)
    {
        FieldInfo field = value.GetType().GetField(value.ToString());
        var description = field?.GetCustomAttribute<DescriptionAttribute>();
        return description != null ? LocalizationHelper.Translate(description.Description) : value.ToString();
    }

    public static string GetEnumDescription(Enum value) => GetLocalizedDescription(value);

    public static string ToTypedString(Enum value) => GetLocalizedDescription(value);

    public static string EnumDescriptionOrValueAsString(this Enum value) => GetLocalizedDescription(value);
}
