/*
 * Declares three status enums for the general settings view: domain download, territory download
 * and ONVIF connection test results. The using directive supplies DescriptionAttribute, which the
 * latter two enums attach to every member as a key string.
 */
using System.ComponentModel;

namespace ParsecPlugin.Settings.GeneralSettings {
    /// <summary>
    /// Carries no Description attributes, unlike the territory enum with the same member names.
    /// </summary>
    internal enum DomainsDownloadingStatus {
        NotDownloaded,
        DownloadingSuccess,
        DownloadingError
    }
    /// <summary>
    /// NotTested is value zero, so it is the default for an unassigned field of this type.
    /// </summary>
    internal enum OnvifConnectionTestStatus {
        [Description("Plugins.Integration.Parsec.Onvif.Settings.NotTested")]
        NotTested,
        [Description("Plugins.Integration.Parsec.Onvif.Settings.TestSuccessful")]
        TestSuccessful,
        [Description("Plugins.Integration.Parsec.Onvif.Settings.NetworkError")]
        NetworkError,
        [Description("Plugins.Integration.Parsec.Onvif.Settings.Timeout")]
        Timeout,
        [Description("Plugins.Integration.Parsec.Onvif.Settings.WrongUserName")]
        WrongUserName,
        [Description("Plugins.Integration.Parsec.Onvif.Settings.WrongPassword")]
        WrongPassword,
        [Description("Plugins.Integration.Parsec.Onvif.Settings.UnknownError")]
        UnknownError
    }
    internal enum TerritoriesDownloadingStatus {
        [Description("Plugins.Integration.Parsec.Settings.TerritoriesDownloadingStatus.NotDownloaded")]
        NotDownloaded,
        [Description("Plugins.Integration.Parsec.Settings.TerritoriesDownloadingStatus.DownloadingSuccess")]
        DownloadingSuccess,
        [Description("Plugins.Integration.Parsec.Settings.TerritoriesDownloadingStatus.DownloadingError")]
        DownloadingError
    }
}
