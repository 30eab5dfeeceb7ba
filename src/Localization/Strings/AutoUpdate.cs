/*
 * Provides the localized messages shown while checking for and downloading updates and when
 * versions or protocol versions differ; every getter returns
 * LocalizationManager.Instance.Translate for "GUI.AutoUpdate." plus the property name, evaluated
 * again on each read.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class AutoUpdate {
            public static string CheckingForUpdates { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.CheckingForUpdates"); } }
            public static string NeedToUpdatePackages { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.NeedToUpdatePackages"); } }
            /// <summary>
            /// The key copies the property name exactly, as in "AutoUpdateErrorTryLoadCurVer" here
            /// and "NeedAdminPriveleges" below, so searching for a key's text finds the property
            /// that reads it.
            /// </summary>
            public static string AutoUpdateErrorTryLoadCurVer { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.AutoUpdateErrorTryLoadCurVer"); } }
            public static string NeedAdminPriveleges { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.NeedAdminPriveleges"); } }
            public static string AutoUpdateWarning { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.AutoUpdateWarning"); } }
            public static string DownloadingUpdates { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.DownloadingUpdates"); } }
            public static string ClientIncorrectProtocolVersion { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.ClientIncorrectProtocolVersion"); } }
            /// <summary>
            /// DifferentVersionsWarning, DifferentTypesWarning and DifferentTypesWarningConf are
            /// separate keys, as are ClientIncorrectProtocolVersion, ConfIncorrectProtocolVersion
            /// and ConfIncorrectProtocolVersionUpdateServer, so the message for one case can change
            /// without touching the others.
            /// </summary>
            public static string DifferentVersionsWarning { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.DifferentVersionsWarning"); } }
            public static string DifferentTypesWarning { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.DifferentTypesWarning"); } }
            public static string ConfIncorrectProtocolVersion { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.ConfIncorrectProtocolVersion"); } }
            public static string DifferentTypesWarningConf { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.DifferentTypesWarningConf"); } }
            public static string ServerDisconnected { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.ServerDisconnected"); } }
            public static string ProgramInfo { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.ProgramInfo"); } }
            public static string ConfIncorrectProtocolVersionUpdateServer { get { return LocalizationManager.Instance.Translate("GUI.AutoUpdate.ConfIncorrectProtocolVersionUpdateServer"); } }
        }
    }
}
