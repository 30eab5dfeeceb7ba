namespace Localization.Strings
{
    // The texts 091's PlateInfoVisualizer and file window show that no other strings class holds (keys by their path).
    public static partial class AutoVPRSPlugin
    {
        public static partial class PlateInfoVisualizer
        {
            public static string Close
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.Close"); }
            }

            public static string Closing
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.Closing"); }
            }

            public static string Header
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.Header"); }
            }

            public static string MenuItem
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.MenuItem"); }
            }

            public static string Open
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.Open"); }
            }

            public static string Opening
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.Opening"); }
            }

            public static string ShowNonePlates
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.ShowNonePlates"); }
            }

            public static string ViewAllPlates
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.ViewAllPlates"); }
            }

            public static string ViewInterceptPlates
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateInfoVisualizer.ViewInterceptPlates"); }
            }
        }

        public static string Header
        {
            get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Header"); }
        }

        public static partial class Enums
        {
            public static string In
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Enums.In"); }
            }

            public static string Out
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Enums.Out"); }
            }

            public static string Unknown
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Enums.Unknown"); }
            }
        }

        public static partial class Catalog
        {
            public static string ImportSuccess
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Catalog.ImportSuccess"); }
            }

            public static string ImportFail
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Catalog.ImportFail"); }
            }

            public static string IncorrectFormat
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Catalog.IncorrectFormat"); }
            }

            public static string ImportFileAccessErrore
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Catalog.ImportFileAccessErrore"); }
            }

            public static string ErrorCatalog
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Catalog.ErrorCatalog"); }
            }
        }

        public static partial class GroupManagment
        {
            public static string NewGroup
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.GroupManagment.NewGroup"); }
            }
        }

        public static partial class PlateEvent
        {
            public static string BarrierControl
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.BarrierControl"); }
            }

            public static string UnrecognizedPlateTextWithTransfer1
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.UnrecognizedPlateTextWithTransfer1"); }
            }

            public static string UnrecognizedPlateTextWithTransfer2
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.UnrecognizedPlateTextWithTransfer2"); }
            }
        }
    }
}
