namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ServerSettingsEditor
        {
            public static string GetServerTimeRequest { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.GetServerTimeRequest"); } }

            public static string SetSystemTime { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SetSystemTime"); } }

            public static string RemoteComputerCurrentTime { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.RemoteComputerCurrentTime"); } }

            public static string LocalComputerCurrentTime { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LocalComputerCurrentTime"); } }

            public static string SyncTimeAction { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SyncTimeAction"); } }

            public static string SyncTimeTip { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SyncTimeTip"); } }

            public static string UseUpnp { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.UseUpnp"); } }

            public static string RtspForLinuxWarning { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.RtspForLinuxWarning"); } }

            public static string FirmwareTransfer { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.FirmwareTransfer"); } }

            public static string NvrDIskInUseByMcFormatError { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NvrDIskInUseByMcFormatError"); } }

            public static string PortOpeningEnable { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.PortOpeningEnable"); } }

            public static string MobileServerDescription { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.MobileServerDescription"); } }

            public static string CLientAutoUpdateSettingsHeader { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CLientAutoUpdateSettingsHeader"); } }

            public static string ClientAutoUpdateAvailabilityStatusOK { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ClientAutoUpdateAvailabilityStatusOK"); } }

            public static string ClientAutoUpdateAvailabilityStatusFail { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ClientAutoUpdateAvailabilityStatusFail"); } }

            public static string ClientAutoUpdateEnabled { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ClientAutoUpdateEnabled"); } }

            public static string ClientAutoUpdateAvailabilityStatusVersionMismatch { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ClientAutoUpdateAvailabilityStatusVersionMismatch"); } }

            public static string EnableDatabaseOnDrive { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.EnableDatabaseOnDrive"); } }

            public static string EmergencyDrive { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.EmergencyDrive"); } }

            public static string WaitingServerResponse { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WaitingServerResponse"); } }

            public static string GetNetworkAdapters { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.GetNetworkAdapters"); } }

            public static string RtspIsMjpegEnabled { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.RtspIsMjpegEnabled"); } }

            public static string RtspIsMjpegEnabledHelpCaption { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.RtspIsMjpegEnabledHelpCaption"); } }

            public static string ShutdownComputer { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ShutdownComputer"); } }

            public static string ConfirmShutdownComputer { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ConfirmShutdownComputer"); } }

            public static string ComputerShutdownRequestSuccess { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ComputerShutdownRequestSuccess"); } }

            public static string ComputerShutdownRequestFailed { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ComputerShutdownRequestFailed"); } }

            public static string SettingsType { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SettingsType"); } }

            public static string DatabaseOnNetworkDriveWarning { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DatabaseOnNetworkDriveWarning"); } }

            public static string NotificationForDbOnNetworkDrive { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NotificationForDbOnNetworkDrive"); } }

            public static string ReservedServer { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReservedServer"); } }

            public static string ArchivingLogsProcess { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchivingLogsProcess"); } }

            public static string MainServer { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.MainServer"); } }

            public static string NotChosen { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NotChosen"); } }

            public static string ArchivDescription { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchivDescription"); } }

            public static string DriveConfFilesNotMatchInfo { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DriveConfFilesNotMatchInfo"); } }

            public static string DublicateDriveInfo { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DublicateDriveInfo"); } }

            public static string NotActualConfiguration { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NotActualConfiguration"); } }

            public static string ApplyIpNetworkSettings { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ApplyIpNetworkSettings"); } }

            public static string NetworkSettingsHaveBeenApplied { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NetworkSettingsHaveBeenApplied"); } }

            public static string OnLinuxDisabledTooltip { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.OnLinuxDisabledTooltip"); } }

            public static string ApplyConfigNetworkDiskWarning { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ApplyConfigNetworkDiskWarning"); } }

            public static class ArchiveOptionsExpander
            {
                public static string DriveArchiveMode { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.DriveArchiveMode"); } }
                public static string NotUsed { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.NotUsed"); } }
                public static string ArchiveOnly { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.ArchiveOnly"); } }
                public static string ArchiveAndDb { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.ArchiveAndDb"); } }
                public static string Emergency { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.Emergency"); } }
                public static string EmergencyAndDb { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.EmergencyAndDb"); } }
                public static string Duplicate { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.Duplicate"); } }
                public static string DbOnly { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveOptionsExpander.DbOnly"); } }
            }
            public static class WatchdogSettings
            {
                public static string From1To255 { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WatchdogSettings.From1To255"); } }
                public static string RestartQuestion { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WatchdogSettings.RestartQuestion"); } }
                public static string WatchdogSettingsTitle { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WatchdogSettings.WatchdogSettingsTitle"); } }
                public static string Error { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WatchdogSettings.Error"); } }
                public static string OK { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WatchdogSettings.OK"); } }
                public static string NotConnected { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WatchdogSettings.NotConnected"); } }
            }
            public static class SslCertificateSettings
            {
                public static string CertificateName { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.CertificateName"); } }
                public static string ExpiredDate { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.ExpiredDate"); } }
                public static string ResetButton { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.ResetButton"); } }
                public static string UploadNewButton { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.UploadNewButton"); } }
                public static string SslCertificateSettingsTitle { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.SslCertificateSettingsTitle"); } }
                public static string EnterCertificatePasswordTitle { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.EnterCertificatePasswordTitle"); } }
                public static string IncorrectCertificatePassword { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.IncorrectCertificatePassword"); } }
                public static string Password { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.Password"); } }
                public static string ExpiredMessege { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.ExpiredMessege"); } }
                public static string NotInstalledCertificate { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.SslCertificateSettings.NotInstalledCertificate"); } }
            }
            public static class ExternalSystemSync
            {
                public static string RestApiDatabase { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.RestApiDatabase"); } }
                public static string RestApiModule { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.RestApiModule"); } }
                public static string RestApiLogin { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.RestApiLogin"); } }
                public static string RestApiPassword { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.RestApiPassword"); } }
                public static string OrionProHandler { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.OrionProHandler"); } }
                public static string OrionAddress { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.OrionAddress"); } }
                public static string OrionPort { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.OrionPort"); } }
                public static string OrionLogin { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.OrionLogin"); } }
                public static string OrionPassword { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.OrionPassword"); } }
                public static string SyncStatusHandler { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SyncStatusHandler"); } }
                public static string LastStatusUpdate { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.LastStatusUpdate"); } }
                public static string AlreadySynchronized { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.AlreadySynchronized"); } }
                public static string CantSynchronize { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.CantSynchronize"); } }
                public static string MoreInfo { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.MoreInfo"); } }
                public static string SyncInterval { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SyncInterval"); } }
                public static string Minutes { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.Minutes"); } }
                public static string Hours { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.Hours"); } }
                public static string Days { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.Days"); } }
                public static string Light { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.Light"); } }
                public static string Complete { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.Complete"); } }
                public static string Header { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.Header"); } }
                public static string SyncPortion { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SyncPortion"); } }
                public static string MultiServerEnableWarning { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.MultiServerEnableWarning"); } }

                public static string RecordWord { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.RecordWord"); } }

                public static class SynchronizationStatus
                {
                    public static string Unknown { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.Unknown"); } }
                    public static string ErrorConnectingToModule { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.ErrorConnectingToModule"); } }
                    public static string ErrorConnectingToExternalSystem { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.ErrorConnectingToExternalSystem"); } }
                    public static string InProgress { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.InProgress"); } }
                    public static string SuccessfullyCompleted { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.SuccessfullyCompleted"); } }
                    public static string CompletedWithErrors { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.CompletedWithErrors"); } }
                }
            }
        }

        public static class ServerSettingsWindow
        {
            public static string ServerAddressSubTitle { get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsWindow.ServerAddressSubTitle"); } }
        }

        public static class ServersConfigEditor
        {
            public static string ReplicationServer { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ReplicationServer"); } }

            public static string MoveUp { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.MoveUp"); } }

            public static string MoveDown { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.MoveDown"); } }

            public static string Rename { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.Rename"); } }

            public static string Configure { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.Configure"); } }

            public static string LicenceLimits { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.LicenceLimits"); } }

            public static string UpnpStatusActive { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UpnpStatusActive"); } }

            public static string UpnpStatusIncorrectConfig { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UpnpStatusIncorrectConfig"); } }

            public static string UpnpStatusLicenceError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UpnpStatusLicenceError"); } }

            public static string UpnpNotConfigured { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UpnpNotConfigured"); } }

            public static string SoundModuleIconHint { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.SoundModuleIconHint"); } }

            public static string PTZModuleIconHint { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.PTZModuleIconHint"); } }

            public static string FaceDetectModuleIconHint { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.FaceDetectModuleIconHint"); } }

            public static string InteractiveModuleIconHint { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.InteractiveModuleIconHint"); } }

            public static string MoveUpHotkey { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.MoveUpHotkey"); } }

            public static string MoveDownHotkey { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.MoveDownHotkey"); } }

            public static string NewServerDefaultName { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.NewServerDefaultName"); } }

            public static string ServerIsAlreadyConnected { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServerIsAlreadyConnected"); } }

            public static string ServersLimitsExceeded { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServersLimitsExceeded"); } }

            public static string ServerLoopbackAddressConfirm { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServerLoopbackAddressConfirm"); } }

            public static string IncorrectServerEdition { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.IncorrectServerEdition"); } }

            public static string UnbindServerConfirm { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UnbindServerConfirm"); } }

            public static string UnbindServerError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UnbindServerError"); } }

            public static string ServerUnbinded { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServerUnbinded"); } }

            public static string ClearChannelsDistributionConfirm { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ClearChannelsDistributionConfirm"); } }

            public static string AutoChannelsDistributionNoServers { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoChannelsDistributionNoServers"); } }

            public static string AutoChannelsDistributionImp { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoChannelsDistributionImp"); } }

            public static string AutoChannelsDistributionConfirm { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoChannelsDistributionConfirm"); } }

            public static string ChannelsLimitsExceeded { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ChannelsLimitsExceeded"); } }

            public static string AutoSoundsModulesDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoSoundsModulesDistributionError"); } }

            public static string AutoPtzModulesDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoPtzModulesDistributionError"); } }

            public static string AutoFaceDetectorsDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoFaceDetectorsDistributionError"); } }

            public static string AutoInterSearchModulesDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoInterSearchModulesDistributionError"); } }

            public static string AutoChannelsDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoChannelsDistributionError"); } }

            public static string AutoChooseReservedChannelsConfirm { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoChooseReservedChannelsConfirm"); } }

            public static string AutoReservedChannelsDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoReservedChannelsDistributionError"); } }

            public static string NewServerAdressInputDialog { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.NewServerAdressInputDialog"); } }

            public static string NewServerAdressInputDialogTitle { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.NewServerAdressInputDialogTitle"); } }

            public static string ServerIsAlreadyBinded { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServerIsAlreadyBinded"); } }

            public static string DeactivateReplicationServerConfirm { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.DeactivateReplicationServerConfirm"); } }

            public static string ServerAddressIsChanged { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServerAddressIsChanged"); } }

            public static string WaitForServerReload { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.WaitForServerReload"); } }

            public static string AutoFaceRecognitionsDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoFaceRecognitionsDistributionError"); } }

            public static string AutoPlateRecognitionsDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoPlateRecognitionsDistributionError"); } }

            public static string AutoTrackingDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoTrackingDistributionError"); } }

            public static string AutoPeopleCntDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoPeopleCntDistributionError"); } }

            public static string AutoCrowdCountingDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoCrowdCountingDistributionError"); } }

            public static string AutoHeatMapDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoHeatMapDistributionError"); } }

            public static string AutoQueueCountingDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoQueueCountingDistributionError"); } }

            public static string AutoAbandObjectDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoAbandObjectDistributionError"); } }

            public static string CanSendMobilePush { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.CanSendMobilePush"); } }

            public static string CanSendMobilePushPermission { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.CanSendMobilePushPermission"); } }

            public static string UseFastReservation { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UseFastReservation"); } }

            public static string UseFastReservationTooltip { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UseFastReservationTooltip"); } }

            public static string ServerRestartingCaption { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServerRestartingCaption"); } }

            public static string ContinueWaitingRestartingServerDialogText { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ContinueWaitingRestartingServerDialogText"); } }

            public static string ChannelsDistributionMode { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ChannelsDistributionMode"); } }

            public static string AutoPlaterecognitionsLannoniaDistributorError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoPlaterecognitionsLannoniaDistributorError"); } }

            public static string AutoPersonalControlDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoPersonalControlDistributionError"); } }

            public static string AutoFireAndSmokeDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoFireAndSmokeDistributionError"); } }

            public static string ErrorChangeBindToServer { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ErrorChangeBindToServer"); } }

            public static string ChannelIsBindToServer { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ChannelIsBindToServer"); } }

            public static string AutoPeopleCnt3DDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoPeopleCnt3DDistributionError"); } }

            public static string AutoHardHatDetectionDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoHardHatDetectionDistributionError"); } }

            public static string InsufficientRightsForBindChannels { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.InsufficientRightsForBindChannels"); } }

            public static string LicenseTabName { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.LicenseTabName"); } }

            public static string ServerInfoTabName { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.ServerInfoTabName"); } }

            public static string AdditionalSettings { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AdditionalSettings"); } }

            public static string AutoShelfFullnessDistributionError { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.AutoShelfFullnessDistributionError"); } }

            public static string UsePermanentReservationTooltip { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UsePermanentReservationTooltip"); } }

            public static string UsePermanentReservation { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.UsePermanentReservation"); } }

            public static string VideoAnalyticsServer { get { return LocalizationManager.Instance.Translate("Configurator.ServersConfigEditor.VideoAnalyticsServer"); } }
        }
    }
}
