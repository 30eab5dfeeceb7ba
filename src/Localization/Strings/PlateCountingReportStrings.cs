namespace Localization.Strings
{
    // The strings 091's parking counting report names (BaseParkingCountingReport's save dialog): keys of the same form
    // as the classes' other members.
    public static partial class AutoVPRSPlugin
    {
        public static partial class Reports
        {
            public static string CountingReportTitle { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.CountingReportTitle"); } }
        }

        public static partial class ExportControlMain
        {
            public static string Header { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.Header"); } }
        }
    }
}
