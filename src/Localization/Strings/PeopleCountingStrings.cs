namespace Localization.Strings
{
    /// <summary>The texts the people counting and plate recognition plug-ins read that no other strings class holds (keys by their path).</summary>
    public static partial class AutoVPRSPlugin
    {
        public static partial class Archive
        {
            public static string CarColor
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.CarColor"); }
            }

            public static string CarPlateText
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.CarPlateText"); }
            }

            public static string Direction
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.Direction"); }
            }

            public static string FormatPlate
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.FormatPlate"); }
            }

            public static string Groups
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.Groups"); }
            }

            public static string LocalPlateTime
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.LocalPlateTime"); }
            }

            public static string ChannelName
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.ChannelName"); }
            }
        }

        public static string Name
        {
            get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Name"); }
        }

        public static string LannoniaPluginName
        {
            get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginName"); }
        }

        public static string CalvaraPluginName
        {
            get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CalvaraPluginName"); }
        }

        public static string VitPluginName
        {
            get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.VitPluginName"); }
        }

        public static partial class Messages
        {
            public static string OpenBarrier
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.OpenBarrier"); }
            }

            public static string CloseBarrier
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.CloseBarrier"); }
            }
        }

        public static partial class CarCatalog
        {
            public static string ErorrTheSameGroupName
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ErorrTheSameGroupName"); }
            }

            public static string SureRemoveCatalogAll
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.SureRemoveCatalogAll"); }
            }

            public static string SureRemoveGroup
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.SureRemoveGroup"); }
            }

            public static string CatalogHeader
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.CatalogHeader"); }
            }

            public static string GroupBarrier
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.GroupBarrier"); }
            }

            public static string GroupIntercept
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.GroupIntercept"); }
            }

            public static string GroupTrusted
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.GroupTrusted"); }
            }
        }

        public static partial class Catalog
        {
            public static string Model
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Catalog.Model"); }
            }
        }

        public static partial class ExportControlMain
        {
            public static string Sheet
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ExportControlMain.Sheet"); }
            }
        }

        public static partial class Reports
        {
            public static string AdditionalINfo
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.AdditionalINfo"); }
            }

            public static string DirectionUnknown
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.DirectionUnknown"); }
            }

            public static string DirectionOut
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.DirectionOut"); }
            }

            public static string DirectionIn
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.DirectionIn"); }
            }
        }

        public static partial class FiltersControlMain
        {
            public static string Last10min
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.FiltersControlMain.Last10min"); }
            }

            public static string Last30min
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.FiltersControlMain.Last30min"); }
            }

            public static string LastHour
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.FiltersControlMain.LastHour"); }
            }

            public static string Today
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.FiltersControlMain.Today"); }
            }

            public static string Tomorrow
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.FiltersControlMain.Tomorrow"); }
            }

            public static string ThisWeek
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.FiltersControlMain.ThisWeek"); }
            }

            public static string LastWeek
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.FiltersControlMain.LastWeek"); }
            }
        }

        public static partial class PlateEvent
        {
            public static string FirstName
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.FirstName"); }
            }

            public static string LastName
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.LastName"); }
            }

            public static string Patronymic
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.Patronymic"); }
            }

            public static string UnrecognizedPlateText
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.UnrecognizedPlateText"); }
            }
        }

        public static partial class WindowPluginSettings
        {
            public static string ErrorVersion
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.ErrorVersion"); }
            }
        }

        // The car catalogue import/export and the file window messages (091).
        public static partial class Catalog
        {
            public static string ImportFile
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Catalog.ImportFile"); }
            }
        }

        public static partial class CarCatalog
        {
            public static string ImportFileAccessErrore
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ImportFileAccessErrore"); }
            }

            public static string ImportErrorMsg
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ImportErrorMsg"); }
            }

            public static string ImportSuccess
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ImportSuccess"); }
            }

            public static string ExportFilePrefix
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ExportFilePrefix"); }
            }

            public static string Export
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.Export"); }
            }

            public static string ExportFileAccessErrorMsg
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ExportFileAccessErrorMsg"); }
            }

            public static string ExportErrorMsg
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ExportErrorMsg"); }
            }

            public static string ExportSuccess
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ExportSuccess"); }
            }
        }

        public static partial class Messages
        {
            public static string ServerFail
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.ServerFail"); }
            }

            public static string Error
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.Error"); }
            }

            public static string IndexQualityFail
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.IndexQualityFail"); }
            }

            public static string PersonAlreadyExistFail
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.PersonAlreadyExistFail"); }
            }
        }
    }
}
