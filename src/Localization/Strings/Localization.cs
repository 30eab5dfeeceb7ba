namespace Localization.Strings
{
	/// <summary>
    /// Represents DordeTec local settings
    /// </summary>
	public static class DordeTec
	{
		/// <summary>
        /// StatusWindow local settings
        /// </summary>
		public static class StatusWindow
		{
			/// <summary>
            /// Get loclized "About server" text
            /// </summary>
			public static string AboutServer { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.AboutServer"); } }

            /// <summary>
            /// Get loclized "StatusWindow title" text
            /// </summary>
			public static string WindowTitle { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.WindowTitle"); } }

            /// <summary>
            /// Get loclized "Open configurator" text
            /// </summary>
			public static string BrirarelConfigurator { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.BrirarelConfigurator"); } }

            /// <summary>
            /// Get loclized "Server start time" text
            /// </summary>
			public static string StartTime { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.StartTime"); } }

            /// <summary>
            /// Get loclized "Server version" text
            /// </summary>
			public static string ServerVersion { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ServerVersion"); } }

            /// <summary>
            /// Get loclized "Recording Speed" text
            /// </summary>
			public static string RecordingSpeed { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.RecordingSpeed"); } }

            /// <summary>
            /// Get loclized "Exit application?" text
            /// </summary>
			public static string ExitConfirm { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ExitConfirm"); } }

            /// <summary>
            /// Get loclized "Server port" text
            /// </summary>
			public static string ServerPort { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ServerPort"); } }

            /// <summary>
            /// Get loclized "Archive size" text
            /// </summary>
			public static string ArchiveSize { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ArchiveSize"); } }

            /// <summary>
            /// Get loclized "Archive deepness" text
            /// </summary>
			public static string ArchiveDeepness { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ArchiveDeepness"); } }

            /// <summary>
            /// Get loclized "Recording drive types" text
            /// </summary>
			public static string ArchiveRecordingDriveTypes { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ArchiveRecordingDriveTypes"); } }

            /// <summary>
            /// Get loclized "Get data process" text
            /// </summary>
			public static string ProcessOfGettingData { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ProcessOfGettingData"); } }

            /// <summary>
            /// Get loclized "Archive corrupted" text
            /// </summary>
			public static string ArchiveCorrupted { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ArchiveCorrupted"); } }

            /// <summary>
            /// Get loclized "Current state" text
            /// </summary>
			public static string CurrentState { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.CurrentState"); } }

            /// <summary>
            /// Get loclized "Errors list" text
            /// </summary>
			public static string ErrorsList { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ErrorsList"); } }

            /// <summary>
            /// Get loclized "Reserved drives" text
            /// </summary>
			public static string ReservedDrives { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ReservedDrives"); } }

            /// <summary>
            /// Get loclized "Main drives" text
            /// </summary>
			public static string MainDrives { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.MainDrives"); } }

            /// <summary>
            /// Get loclized "Select current logical disk" text
            /// </summary>
			public static string CurrentLogicalDisk { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.CurrentLogicalDisk"); } }

            /// <summary>
            /// Get loclized "System settings" text
            /// </summary>
			public static string SystemSettings { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.SystemSettings"); } }

            /// <summary>
            /// Get loclized "Faulty server found" text
            /// </summary>
			public static string FaultyServerFound { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.FaultyServerFound"); } }

            /// <summary>
            /// Get loclized "Name" text
            /// </summary>
			public static string ConfigurationName { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ConfigurationName"); } }

            /// <summary>
            /// Get loclized "Last time the config was used" text
            /// </summary>
			public static string LastTimeConfigApplied { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.LastTimeConfigApplied"); } }

            /// <summary>
            /// Get loclized "Demo version" text
            /// </summary>
			public static string DemoVersionTitle { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.DemoVersionTitle"); } }

            /// <summary>
            /// Get loclized "Brirarel_demo version" text
            /// </summary>
			public static string DemoVersionProgramName { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.DemoVersionProgramName"); } }

            /// <summary>
            /// Get loclized "You can't use Server on demand (NAT punchthrough) in the present version." text
            /// </summary>
			public static string DemoVersionInfo { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.DemoVersionInfo"); } }

            /// <summary>
            /// Get loclized "Warning" text
            /// </summary>
			public static string DemoVersionCloseConfirm { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.DemoVersionCloseConfirm"); } }

            /// <summary>
            /// Get loclized "New license loaded. Buy image archivation and online-archivation modules for maximal utilization of license?" text
            /// </summary>
            public static string ConfigResetConfirm { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ConfigResetConfirm"); } }

            /// <summary>
            /// Get loclized "Different disks with same label found" text
            /// </summary>
			public static string DuplicateDrives { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.DuplicateDrives"); } }

            /// <summary>
            /// Get loclized "WhereToPurchase" text
            /// </summary>
			public static string WhereToPurchase { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.WhereToPurchase"); } }

            /// <summary>
            /// Get loclized "BuyOnline" text
            /// </summary>
			public static string BuyOnline { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.BuyOnline"); } }

            /// <summary>
            /// Get loclized "BuyOnlineToolTip" text
            /// </summary>
			public static string BuyOnlineToolTip { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.BuyOnlineToolTip"); } }

            /// <summary>
            /// Get loclized "Enter" text
            /// </summary>
			public static string EnterToBrirarel { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.EnterToBrirarel"); } }

            /// <summary>
            /// Get loclized "Show" text
            /// </summary>
			public static string ShowWindowMenuItem { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ShowWindowMenuItem"); } }

            /// <summary>
            /// Get loclized "Stop & Exit" text
            /// </summary>
			public static string StopNExitMenuItem { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.StopNExitMenuItem"); } }
			
            /// <summary>
            /// Get loclized "Backup" text
            /// </summary>
			public static string NvrBrirarelShellSwitch { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.NvrBrirarelShellSwitch"); } }

            /// <summary>
            /// Get loclized "Restore" text
            /// </summary>
			public static string NvrBrirarelShellSwitchBack { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.NvrBrirarelShellSwitchBack"); } }

            /// <summary>
            /// Get loclized "Insufficient rights" text
            /// </summary>
			public static string UserHasNoRights { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.UserHasNoRights"); } }

            /// <summary>
            /// Get loclized "It isn't possible to start backup due to insufficient user rights. To make it possible, you have to launch program with administrator rights. Continue in regular mode?" text
            /// </summary>
			public static string NvrUserHasNoRightsShutdownReboot { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.NvrUserHasNoRightsShutdownReboot"); } }

            /// <summary>
            /// Get loclized "It isn't possible to start system shut down due to insufficient user rights. To make it possible, you have to launch program with administrator rights." text
            /// </summary>
            public static string NvrUserHasNoRightsShutdown { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.NvrUserHasNoRightsShutdown"); } }

            /// <summary>
            /// Get loclized "Create backup" text
            /// </summary>
			public static string NvrShellSwitchRunButtonHit { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.NvrShellSwitchRunButtonHit"); } }

            /// <summary>
            /// Get loclized "Restore from backup" text
            /// </summary>
			public static string NvrShellSwitchRunBackButtonHit { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.NvrShellSwitchRunBackButtonHit"); } }

            /// <summary>
            /// Get loclized "Login or password is wrong" text
            /// </summary>
			public static string WrongUserOrPassword { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.WrongUserOrPassword"); } }

            /// <summary>
            /// Get loclized "Constant replication enabled" text
            /// </summary>
			public static string ConstantReplicationEnabled { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ConstantReplicationEnabled"); } }

            /// <summary>
            /// Get loclized "Replication server" text
            /// </summary>
			public static string ReplicationServer { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ReplicationServer"); } }

            /// <summary>
            /// Get loclized "Set up a license" text
            /// </summary>
			public static string InstallLicence { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.InstallLicence"); } }

            /// <summary>
            /// Get loclized "Open the folder with the new license and launch the server from there to put it to use" text
            /// </summary>
			public static string InstallLicenceTooltip { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.InstallLicenceTooltip"); } }

            /// <summary>
            /// Get loclized "To set up a license, run Brirarel server from the folder with the license" text
            /// </summary>
			public static string ConfiguratorRunButtonHint { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ConfiguratorRunButtonHint"); } }	
			
            /// <summary>
            /// Get loclized "License activated" text
            /// </summary>
            public static string ConfiguratorRunButtonBalloon { get { return LocalizationManager.Instance.Translate("DordeTec.StatusWindow.ConfiguratorRunButtonBalloon"); } }
		}
		
		/// <summary>
        /// ResetConfigWindow local settings
        /// </summary>
		public static class ResetConfigWindow
		{
			/// <summary>
            /// Get loclized "New license loaded" text
            /// </summary>
			public static string WindowTitle { get { return LocalizationManager.Instance.Translate("DordeTec.ResetConfigWindow.WindowTitle"); } }
		}
	}
    /// <summary>
    /// Represents Archive local settings
    /// </summary>
	public static class Archive
	{
		/// <summary>
        /// ArchiveFilesRepository local settings
        /// </summary>
		public static class ArchiveFilesRepository
		{
			/// <summary>
            /// Get loclized "Common" text
            /// </summary>
			public static string ArchiveChannelOtherType { get { return LocalizationManager.Instance.Translate("Archive.ArchiveFilesRepository.ArchiveChannelOtherType"); } }

            /// <summary>
            /// Get loclized "Reserved" text
            /// </summary>
			public static string ArchiveChannelReservedType { get { return LocalizationManager.Instance.Translate("Archive.ArchiveFilesRepository.ArchiveChannelReservedType"); } }	
		}
	}
}
