namespace Localization.Strings
{
    // The export screens' strings that the plate and face clients' export views name (038's DateTimeRangeSliderControl/
    // ExportViewModel, 091's ExportView): keys of the same form as the class's other members.
    public static partial class AutoVPRSPlugin
    {
        public static partial class ExportControlMain
        {
            public static string Initialization { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.Initialization"); } }
            public static string BCancel { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.BCancel"); } }
            public static string GetObject { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.GetObject"); } }
            public static string WriteOnDisk { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.WriteOnDisk"); } }
            public static string Ending { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.Ending"); } }
            public static string ErrorMsg { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.ErrorMsg"); } }
            public static string CloseButton { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.CloseButton"); } }
            public static string BStartExport { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.BStartExport"); } }
            public static string ExportType { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.ExportType"); } }
        }
    }
}
