namespace Localization.Strings
{
    /// <summary>The texts 091's car catalogue window and settings editors read that no other strings class holds (keys by their path).</summary>
    public static partial class AutoVPRSPlugin
    {
        public static partial class CarCatalog
        {
            public static string GroupsEditing
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.GroupsEditing"); }
            }

            public static string AddRecordToCatalog
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.AddRecordToCatalog"); }
            }

            public static string SureRemoveCatalog
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.SureRemoveCatalog"); }
            }

            public static string CardEditing
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.CardEditing"); }
            }

            public static string ErorrTheSamePlate
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ErorrTheSamePlate"); }
            }
        }

        public static partial class Messages
        {
            public static string CheckServerMessage
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.CheckServerMessage"); }
            }

            public static string InstallMessage
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.InstallMessage"); }
            }

            public static string ModuleCompleteNotFoundMessage
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.ModuleCompleteNotFoundMessage"); }
            }

            public static string ModuleLightNotFoundMessage
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Messages.ModuleLightNotFoundMessage"); }
            }
        }

        public static partial class WindowPluginSettings
        {
            public static string SetDirection { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.SetDirection"); } }

            public static string DisableFastMode
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.DisableFastMode"); }
            }

            public static string DoYouWantSave
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.DoYouWantSave"); }
            }

            public static string EnableFastMode
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.EnableFastMode"); }
            }

            public static string MaxSize
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.MaxSize"); }
            }

            public static string MinSize
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.MinSize"); }
            }

            public static string NoKey
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.NoKey"); }
            }

            public static string NoKeyMessage1
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.NoKeyMessage1"); }
            }

            public static string NoKeyMessage2
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.NoKeyMessage2"); }
            }

            public static string ObligatorySettingsNotSet
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.ObligatorySettingsNotSet"); }
            }

            public static string PlateSizesSettings
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.PlateSizesSettings"); }
            }

            public static string PluginMode
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.PluginMode"); }
            }

            public static string RecognitionZones
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.RecognitionZones"); }
            }

            public static string SettingsExportError
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.SettingsExportError"); }
            }

            public static string SettingsImportError
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.SettingsImportError"); }
            }

            public static string SettingsImportSuccess
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.SettingsImportSuccess"); }
            }

            public static string TitleMinSize
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.TitleMinSize"); }
            }

            public static string TitleZones
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.TitleZones"); }
            }

            public static string TitlemaxSize
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.TitlemaxSize"); }
            }

            public static string Version
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.WindowPluginSettings.Version"); }
            }
        }

        public static partial class LannoniaPluginSettings
        {
            public static string NotDetectedMode
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.NotDetectedMode"); }
            }

            public static string ParkingMode
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.ParkingMode"); }
            }

            public static string FastMode
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.FastMode"); }
            }

            public static string MinPlateWidth
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.MinPlateWidth"); }
            }

            public static string MinPlateHeight
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.MinPlateHeight"); }
            }

            public static string MaxPlateWidth
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.MaxPlateWidth"); }
            }

            public static string MaxPlateHeight
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.MaxPlateHeight"); }
            }

            public static string SettingsFileName
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.LannoniaPluginSettings.SettingsFileName"); }
            }
        }

        public static partial class PlateSizeWindow
        {
            public static string PlateSize
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateSizeWindow.PlateSize"); }
            }

            public static string TbSizeWindow
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateSizeWindow.TbSizeWindow"); }
            }
        }

        public static partial class PAZoneEditor
        {
            public static string Zones
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PAZoneEditor.Zones"); }
            }

            public static string TbPAZone
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PAZoneEditor.TbPAZone"); }
            }
        }

        public static partial class Reports
        {
            public static string DateTime
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.DateTime"); }
            }

            public static string AlarmTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.AlarmTooltip"); }
            }

            public static string FullName
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.FullName"); }
            }

            public static string Groups
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.Groups"); }
            }

            public static string Model
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.Model"); }
            }

            public static string Color
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.Color"); }
            }

            public static string Direction
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.Direction"); }
            }

            public static string CarReportButton { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.CarReportButton"); } }
            public static string ExportStarting { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.ExportStarting"); } }
            public static string ExportHeader { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Reports.ExportHeader"); } }
        }

        public static partial class Visualizator
        {
            public static string ViewerSettings
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Visualizator.ViewerSettings"); }
            }

            public static string HeaderSettings
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Visualizator.HeaderSettings"); }
            }

            public static string Fullness
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Visualizator.Fullness"); }
            }

            public static string ChangeOfParkingCount
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Visualizator.ChangeOfParkingCount"); }
            }

            public static string ActualCountErrorMessage
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Visualizator.ActualCountErrorMessage"); }
            }
        }
    }
}
