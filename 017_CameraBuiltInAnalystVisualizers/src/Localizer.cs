/// <summary>
/// Translation of the visualizers' localization keys through the host's localization manager (LocalizationHelper);
/// Text, GetString, Translate, Localize, Tr, Get and GetLocalizedString are the names its callers use.
/// </summary>
internal static class Localizer
{
    public static string Text(string key) => LocalizationHelper.Translate(key);

    public static string GetString(string key) => LocalizationHelper.Translate(key);

    public static string Translate(string key) => LocalizationHelper.Translate(key);

    public static string Localize(string key) => LocalizationHelper.Translate(key);

    public static string Tr(string key) => LocalizationHelper.Translate(key);

    public static string Get(string key) => LocalizationHelper.Translate(key);

    public static string GetLocalizedString(string key) => LocalizationHelper.Translate(key);
}
