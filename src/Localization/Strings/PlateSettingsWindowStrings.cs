namespace Localization.Strings
{
    // The string 091's older Vit settings window (WindowPluginSettings.xaml.cs) shows when the server finds no module: a key of
    // the same form as the class's others.
    public static partial class AutoVPRSPlugin
    {
        public static partial class Messages
        {
            public static string ModuleNotFoundMessage { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.ModuleNotFoundMessage"); } }
        }
    }
}
