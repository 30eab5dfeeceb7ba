/*
 * Supplies the localized strings grouped under ServerSettingsEditor as static, get-only string
 * properties. Each key is Configurator.ServerSettingsEditor followed by the property's own name,
 * and each getter passes it to LocalizationManager.Instance.Translate. The getter returns the
 * result without caching or changing it. Many entries come in related families that differ only by
 * suffix: Failed and Success outcomes, Request texts, ReplicationStatus states and CheckLogicDrive
 * messages. Every member reads its own literal, so no entry is derived from another. The class is
 * partial inside the partial Configurator, so the language allows it to take members from other
 * declarations.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ServerSettingsEditor
        {
            /// <summary>
            /// Reads Configurator.ServerSettingsEditor.ApplyConfigFailed on every access. No value
            /// is held between reads, so two reads can differ if Translate returns different text.
            /// </summary>
            public static string ApplyConfigFailed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ApplyConfigFailed"); }
            }
            public static string ArchivePathChangeConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchivePathChangeConfirm"); }
            }
            public static string ArchiveSizeInDaysChangeConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchiveSizeInDaysChangeConfirm"); }
            }
            /// <summary>
            /// ComputerResetRequestFailed and ComputerResetRequestSuccess, like the
            /// ServerResetRequest pair further down, are separate keys. The getters do not choose
            /// by outcome, so the caller reads the one matching its result.
            /// </summary>
            public static string ComputerResetRequestFailed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ComputerResetRequestFailed"); }
            }
            public static string ComputerResetRequestSuccess
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ComputerResetRequestSuccess"); }
            }
            public static string ConfigIsApplied
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ConfigIsApplied"); }
            }
            public static string ConfigName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ConfigName"); }
            }
            public static string ConfigTimestamp
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ConfigTimestamp"); }
            }
            /// <summary>
            /// FirstReplicationFrameTime and LastReplicationFrameTime are independent keys. The
            /// getters supply text only and do no time formatting.
            /// </summary>
            public static string FirstReplicationFrameTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.FirstReplicationFrameTime"); }
            }
            public static string IncorrectArchivePath
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.IncorrectArchivePath"); }
            }
            public static string LastReplicationFrameTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LastReplicationFrameTime"); }
            }
            /// <summary>
            /// The four Licence properties, from LicenceFileInstallError to
            /// LicenceFileWasntSelected, keep the spelling Licence in both name and key. A search
            /// for License will not find these literals.
            /// </summary>
            public static string LicenceFileInstallError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LicenceFileInstallError"); }
            }
            public static string LicenceFileTransferCompleted
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LicenceFileTransferCompleted"); }
            }
            public static string LicenceFileTransferError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LicenceFileTransferError"); }
            }
            public static string LicenceFileWasntSelected
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LicenceFileWasntSelected"); }
            }
            public static string LinuxNVRLimits
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LinuxNVRLimits"); }
            }
            public static string LogDownloadRequestError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LogDownloadRequestError"); }
            }
            /// <summary>
            /// The dialog filter and title are returned exactly as Translate gives them. This
            /// getter neither parses nor checks the text.
            /// </summary>
            public static string LogsArchiveSaveDialogFilter
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LogsArchiveSaveDialogFilter"); }
            }
            public static string LogsArchiveSaveDialogTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LogsArchiveSaveDialogTitle"); }
            }
            public static string LogsDownloadRequestSuccess
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.LogsDownloadRequestSuccess"); }
            }
            /// <summary>
            /// The block-bodied getter here and the one below behave like the one-line form: one
            /// Translate call per read.
            /// </summary>
            public static string NewNetworkInterfaceSettingsApplied
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NewNetworkInterfaceSettingsApplied");
                }
            }
            public static string NewNetworkInterfaceSettingsError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NewNetworkInterfaceSettingsError");
                }
            }
            /// <summary>
            /// NoSelectedDrives and NVRDriveNotSelected, further down, are different keys. Neither
            /// getter falls back to the other.
            /// </summary>
            public static string NoSelectedDrives
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NoSelectedDrives"); }
            }
            /// <summary>
            /// The NVR entries, NVRDriveFormatError, NVRDriveFormatSuccess, NVRDriveNotSelected and
            /// NVRWrongPartitionForFormat, share only the NVR prefix. Each literal is looked up on
            /// its own.
            /// </summary>
            public static string NVRDriveFormatError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NVRDriveFormatError"); }
            }
            public static string NVRDriveFormatSuccess
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NVRDriveFormatSuccess"); }
            }
            public static string NVRDriveNotSelected
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NVRDriveNotSelected"); }
            }
            public static string NVRWrongPartitionForFormat
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.NVRWrongPartitionForFormat"); }
            }
            public static string OpenLicenceDialogFilter
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.OpenLicenceDialogFilter"); }
            }
            /// <summary>
            /// Replication entries start here. The ReplicationStatus family below, Init,
            /// NotAllServersAvailable, WaitingByScheduler, WaitingByTime and WorkingNow, has five
            /// keys, and this class maps no state value to any of them. Callers pick the property
            /// themselves.
            /// </summary>
            public static string ReplicationDeactivated
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationDeactivated"); }
            }
            public static string ReplicationDepth
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationDepth"); }
            }
            public static string ReplicationError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationError"); }
            }
            public static string ReplicationManualEnabled
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationManualEnabled"); }
            }
            /// <summary>
            /// ReplicationProgressHint and ReplicationTimeProgressHint are distinct keys. Both are
            /// returned as plain strings with no arguments applied.
            /// </summary>
            public static string ReplicationProgressHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationProgressHint"); }
            }
            public static string ReplicationScheduleEnabled
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationScheduleEnabled"); }
            }
            public static string ReplicationStatusInit
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationStatusInit"); }
            }
            /// <summary>
            /// This key and the next one are long enough that the getter uses a block body.
            /// Otherwise they behave the same as the shorter getters.
            /// </summary>
            public static string ReplicationStatusNotAllServersAvailable
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationStatusNotAllServersAvailable");
                }
            }
            public static string ReplicationStatusWaitingByScheduler
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationStatusWaitingByScheduler");
                }
            }
            public static string ReplicationStatusWaitingByTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationStatusWaitingByTime"); }
            }
            public static string ReplicationStatusWorkingNow
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationStatusWorkingNow"); }
            }
            public static string ReplicationTimeProgressHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationTimeProgressHint"); }
            }
            /// <summary>
            /// Returns the translated warning unchanged. Any decision about when to show it lies
            /// outside this getter, which only performs the lookup.
            /// </summary>
            public static string RtspEnabledWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.RtspEnabledWarning"); }
            }
            public static string ServerAddress
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerAddress"); }
            }
            /// <summary>
            /// ServerArchiveDepth, ServerArchiveFirstTime and ServerArchiveLastTime each read their
            /// own key. ReplicationDepth above is a different entry.
            /// </summary>
            public static string ServerArchiveDepth
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerArchiveDepth"); }
            }
            public static string ServerArchiveFirstTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerArchiveFirstTime"); }
            }
            public static string ServerArchiveLastTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerArchiveLastTime"); }
            }
            public static string ServerInitTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerInitTime"); }
            }
            public static string ServerIsUnblocked
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerIsUnblocked"); }
            }
            /// <summary>
            /// Reading this property has no effect beyond the Translate call. It changes no port
            /// setting.
            /// </summary>
            public static string ServerPortChangeWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerPortChangeWarning"); }
            }
            /// <summary>
            /// ServerResetRequestFailed and ServerResetRequestSuccess mirror the
            /// ComputerResetRequest pair above but use different keys. Editing one pair's literals
            /// leaves the other pair unaffected.
            /// </summary>
            public static string ServerResetRequestFailed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerResetRequestFailed"); }
            }
            public static string ServerResetRequestSuccess
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerResetRequestSuccess"); }
            }
            public static string ServerState
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerState"); }
            }
            public static string ServerUnavailable
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerUnavailable"); }
            }
            public static string UnblockServerFailed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.UnblockServerFailed"); }
            }
            /// <summary>
            /// UpdateFileDialogFilter, UpdateFileWasntSelected, UpdateTransferCompleted and
            /// UpdateTransferError form one Update family. Each getter reads only its own literal.
            /// </summary>
            public static string UpdateFileDialogFilter
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.UpdateFileDialogFilter"); }
            }
            public static string UpdateFileWasntSelected
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.UpdateFileWasntSelected"); }
            }
            public static string UpdateTransferCompleted
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.UpdateTransferCompleted"); }
            }
            public static string UpdateTransferError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.UpdateTransferError"); }
            }
            /// <summary>
            /// The three WrongInput entries validate nothing themselves. They only return the text
            /// stored for their keys.
            /// </summary>
            public static string WrongAddressMaskInput
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WrongAddressMaskInput"); }
            }
            /// <summary>
            /// The property name and key both use the spelling Adress. Keeping them identical
            /// preserves the name-equals-key pattern, and a search for Address will not match this
            /// literal.
            /// </summary>
            public static string WrongGatewayAdressInput
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WrongGatewayAdressInput"); }
            }
            public static string WrongIpAddressInput
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.WrongIpAddressInput"); }
            }
            /// <summary>
            /// The Request-suffixed entries start here: GetNetworkAdaptersRequest, the Drives,
            /// Replication and Server requests, and ServerInfoRequest further down. Each is a plain
            /// text lookup and sends nothing.
            /// </summary>
            public static string GetNetworkAdaptersRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.GetNetworkAdaptersRequest"); }
            }
            public static string DrivesHardwareInfoRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DrivesHardwareInfoRequest"); }
            }
            public static string DrivesInfoRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DrivesInfoRequest"); }
            }
            public static string ReplicationInfoRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ReplicationInfoRequest"); }
            }
            public static string ServerUnbindRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerUnbindRequest"); }
            }
            public static string ApplyServerSettingsRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ApplyServerSettingsRequest"); }
            }
            public static string UnblockServerRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.UnblockServerRequest"); }
            }
            /// <summary>
            /// ServerBindRequest pairs with ServerUnbindRequest above. Each has its own key, and
            /// the block body here behaves like the one-line form.
            /// </summary>
            public static string ServerBindRequest
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerBindRequest");
                }
            }
            /// <summary>
            /// ServerSettingsWasntApplied and ApplyConfigFailed are separate keys. The getters do
            /// not link them.
            /// </summary>
            public static string ServerSettingsWasntApplied
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerSettingsWasntApplied");
                }
            }
            /// <summary>
            /// Like the other getters, it returns the Translate result for its key and enforces no
            /// rule about archive paths itself.
            /// </summary>
            public static string ArchivePathChangeDeniedForNvr
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ArchivePathChangeDeniedForNvr"); }
            }
            /// <summary>
            /// The fifteen CheckLogicDrive properties, from CheckLogicDriveReceiveError through
            /// CheckLogicDriveDeleteWarningQuestion, share a prefix but no logic. Each builds no
            /// message from the others and reads only its own key.
            /// </summary>
            public static string CheckLogicDriveReceiveError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveReceiveError"); }
            }
            public static string CheckLogicDriveSuccessAppend
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveSuccessAppend"); }
            }
            public static string CheckLogicDriveSuccessDelete
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveSuccessDelete"); }
            }
            /// <summary>
            /// ConflictResolverTitle and ConflictResolverSubTitle are two keys. A caller needing
            /// both reads both properties, which makes two Translate calls.
            /// </summary>
            public static string CheckLogicDriveConflictResolverTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveConflictResolverTitle"); }
            }
            public static string CheckLogicDriveConflictResolverSubTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveConflictResolverSubTitle"); }
            }
            public static string CheckLogicDriveDriveNotFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveDriveNotFound"); }
            }
            /// <summary>
            /// CheckLogicDriveDublicateDriveIdFound and CheckLogicDriveDublicateDriveLetterFound
            /// keep the spelling Dublicate in both name and key. A search for Duplicate will not
            /// find them.
            /// </summary>
            public static string CheckLogicDriveDublicateDriveIdFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveDublicateDriveIdFound"); }
            }
            public static string CheckLogicDriveDublicateDriveLetterFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveDublicateDriveLetterFound"); }
            }
            public static string CheckLogicDriveWithStrangeArchiveFiles
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveWithStrangeArchiveFiles"); }
            }
            public static string CheckLogicDriveFoundForeignArchive
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveFoundForeignArchive"); }
            }
            public static string CheckLogicDriveUnexpectedError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveUnexpectedError"); }
            }
            /// <summary>
            /// The Action entries, AppendToArchive, DeleteArchive and Cancel, are separate texts.
            /// This class attaches no behaviour to any of them.
            /// </summary>
            public static string CheckLogicDriveAppendToArchiveAction
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveAppendToArchiveAction"); }
            }
            public static string CheckLogicDriveDeleteArchiveAction
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveDeleteArchiveAction"); }
            }
            public static string CheckLogicDriveCancelAction
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveCancelAction"); }
            }
            public static string CheckLogicDriveDeleteWarningQuestion
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.CheckLogicDriveDeleteWarningQuestion"); }
            }
            public static string ServerInfoRequest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.ServerInfoRequest"); }
            }
            /// <summary>
            /// The DriveConfFiles entries, BlockedOrCorrupted, NotExists and NotMatch, along with
            /// DriveNotExists, are independent from the CheckLogicDriveDriveNotFound key above.
            /// Each reads a different literal.
            /// </summary>
            public static string DriveConfFilesBlockedOrCorrupted
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DriveConfFilesBlockedOrCorrupted"); }
            }
            public static string DriveConfFilesNotExists
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DriveConfFilesNotExists"); }
            }
            public static string DriveConfFilesNotMatch
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DriveConfFilesNotMatch"); }
            }
            public static string DriveNotExists
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DriveNotExists"); }
            }
            /// <summary>
            /// DublicateDriveId and DublicateDriveName use the same Dublicate spelling in name and
            /// key. They are distinct from the CheckLogicDriveDublicate keys above.
            /// </summary>
            public static string DublicateDriveId
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DublicateDriveId"); }
            }
            public static string DublicateDriveName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DublicateDriveName"); }
            }
            /// <summary>
            /// The last getter follows the same pattern: a fresh Translate call on each read, with
            /// the result passed through unchanged.
            /// </summary>
            public static string DownloadingErrorLogs
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ServerSettingsEditor.DownloadingErrorLogs"); }
            }
        }
    }
}
