namespace Localization.Strings
{
    // The string 091's Vit settings window names (VitSettingsVm's missing settings, TemplatesSettingsVm's header): a key of the same form as the class's others.
    public static partial class AutoVPRSPlugin
    {
        public static partial class WindowPluginSettings
        {
            public static string Country { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.Country"); } }
        }
    }
}
