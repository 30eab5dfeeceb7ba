/*
 * Holds the status window's translated labels, menu captions and server, archive and disk
 * messages, all inside the single nested class MainWindow. Each getter sends one fixed key to
 * LocalizationManager.Instance.Translate and returns the result without storing it, so every read
 * makes a new call on the shared instance. Because no member depends on another, entries can be
 * added, removed or reordered one at a time, provided that each new literal keeps the
 * "BrirarelStatusInfo.MainWindow." prefix.
 */
namespace Localization.Strings
{
    /// <summary>
    /// BrirarelStatusInfo has no members of its own, so every string in it is reached through
    /// MainWindow.
    /// </summary>
    public static class BrirarelStatusInfo
    {
        /// <summary>
        /// Keys take the form "BrirarelStatusInfo.MainWindow.&lt;property&gt;".
        /// </summary>
        public static class MainWindow
        {
            /// <summary>
            /// Each read returns the current result of Translate, so reading the same label again
            /// later returns whatever Translate gives at that time, not an earlier value.
            /// </summary>
            public static string ArchiveDepth
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ArchiveDepth"); }
            }

            public static string ArchiveDisk
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ArchiveDisk"); }
            }

            public static string ArchiveSize
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ArchiveSize"); }
            }

            public static string ArchiveWriteSpeed
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ArchiveWriteSpeed"); }
            }

            public static string ConfigurationName
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ConfigurationName"); }
            }

            /// <summary>
            /// ConfirmDlgText is returned as Translate gives it; this class formats nothing, so any
            /// placeholders in the translated text must be filled in by the caller.
            /// </summary>
            public static string ConfirmDlgText
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ConfirmDlgText"); }
            }

            public static string ConstantReplicationEnabled
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ConstantReplicationEnabled"); }
            }

            public static string CurrentState
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.CurrentState"); }
            }

            /// <summary>
            /// Message texts and short labels are treated the same way here: each is one key and
            /// one call, with no checks on the text returned.
            /// </summary>
            public static string CurrentUserCantShutdown
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.CurrentUserCantShutdown"); }
            }

            public static string LastTimeConfigurationApplied
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.LastTimeConfigurationApplied"); }
            }

            public static string LicenseNotInstalled
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.LicenseNotInstalled"); }
            }

            /// <summary>
            /// MenuItemClose and MenuItemShow are independent lookups; the order in which they are
            /// read makes no difference.
            /// </summary>
            public static string MenuItemClose
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.MenuItemClose"); }
            }

            public static string MenuItemShow
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.MenuItemShow"); }
            }

            public static string ReplicationServer
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ReplicationServer"); }
            }

            public static string ReservedModeActivated
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ReservedModeActivated"); }
            }

            public static string ServerActive
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ServerActive"); }
            }

            public static string ServerBlocked
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ServerBlocked"); }
            }

            public static string ServerInitTime
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ServerInitTime"); }
            }

            public static string ServerIsStopped
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ServerIsStopped"); }
            }

            public static string ServerNotConfigured
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ServerNotConfigured"); }
            }

            public static string ServerPort
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ServerPort"); }
            }

            public static string ServerVersion
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ServerVersion"); }
            }

            /// <summary>
            /// The three SMART status labels are separate keys; this class does not count disks, so
            /// choosing among them happens where they are read.
            /// </summary>
            public static string SmartStatusLabelFail
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.SmartStatusLabelFail"); }
            }

            public static string SmartStatusLabelOneDiskGood
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.SmartStatusLabelOneDiskGood"); }
            }

            public static string SmartStatusLabelSomeDisksGood
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.SmartStatusLabelSomeDisksGood"); }
            }

            public static string ProcessOfGettingData
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ProcessOfGettingData"); }
            }

            public static string RunConfigurator
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.RunConfigurator"); }
            }

            public static string RunConfiguratorTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.RunConfiguratorTooltip"); }
            }

            /// <summary>
            /// ProgramName here is keyed under BrirarelStatusInfo.MainWindow and is distinct from
            /// McMonitorClient.MainWindow.ProgramName and BrirarelPlayer.Main.ProgrammName.
            /// </summary>
            public static string ProgramName
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ProgramName"); }
            }

            /// <summary>
            /// InstallLicence spells "Licence" in both the property and the key, while
            /// LicenseNotInstalled spells "License"; each literal is sent exactly as written, so
            /// the two spellings are not interchangeable.
            /// </summary>
            public static string InstallLicence
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.InstallLicence"); }
            }

            public static string InstallLicenceTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.InstallLicenceTooltip"); }
            }

            /// <summary>
            /// ArchiveDiskType, MainDrives, DuplicateDrives and ReservedDrives are independent
            /// entries, and their place among the other keys has no effect.
            /// </summary>
            public static string ArchiveDiskType
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ArchiveDiskType"); }
            }

            public static string MainDrives
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.MainDrives"); }
            }

            public static string DuplicateDrives
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.DuplicateDrives"); }
            }

            public static string ReservedDrives
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.ReservedDrives"); }
            }

            public static string SmartStatus
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.SmartStatus"); }
            }

            public static string OneDrive
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.OneDrive"); }
            }

            public static string MultiplyDrives
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.MultiplyDrives"); }
            }

            public static string Other
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.Other"); }
            }

            public static string LastServerProblem
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.LastServerProblem"); }
            }

            /// <summary>
            /// Drives and Drive are separate entries, and no plural rule is applied here, so the
            /// caller reads whichever form it needs.
            /// </summary>
            public static string Drives
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.Drives"); }
            }

            public static string Drive
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.Drive"); }
            }

            /// <summary>
            /// Adding an entry after this one means a new property whose literal follows the same
            /// "BrirarelStatusInfo.MainWindow." prefix.
            /// </summary>
            public static string MsgServerNotAvailable
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelStatusInfo.MainWindow.MsgServerNotAvailable"); }
            }
        }
    }
}
