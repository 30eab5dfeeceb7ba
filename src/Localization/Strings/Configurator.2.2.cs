/*
 * Supplies the license installation window's user-visible text as static read-only string
 * properties. Every getter passes one fixed dotted key to LocalizationManager.Instance.Translate
 * and returns what comes back. Each key is "Configurator.LicenseInstallWindow." followed by the
 * property's own name, so the key prefix mirrors the nesting of the classes. No result is stored,
 * so every read calls Translate again through the current Instance. Both classes are partial, so
 * other declarations in the same namespace can add members to them.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class LicenseInstallWindow
        {
            /// <summary>
            /// The key is a string literal and is not derived from the property name. Renaming the
            /// property through a refactoring tool leaves the literal unchanged, so the lookup
            /// still uses the old key. Editing the literal changes which entry Translate is asked
            /// for, even though every caller still compiles.
            /// </summary>
            public static string LicenseDialogFilter { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.LicenseDialogFilter"); } }

            /// <summary>
            /// Instance is read again on every call rather than captured once. If the manager's
            /// Instance is replaced, the next read of any property here goes to the new object.
            /// </summary>
            public static string FileNotFoundError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.FileNotFoundError"); } }

            /// <summary>
            /// The key keeps the spelling "SoftLicence". Translate receives exactly this text, so
            /// the key must match its entry character for character.
            /// </summary>
            public static string SoftLicenceDialogFilter { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenceDialogFilter"); } }

            /// <summary>
            /// The key differs from SoftLicenceDialogFilter only by "Request". That makes it a
            /// separate lookup that can return different text.
            /// </summary>
            public static string SoftLicenceRequestDialogFilter { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenceRequestDialogFilter"); } }

            public static string Title { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.Title"); } }

            public static string ServerAddressSubTitle { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ServerAddressSubTitle"); } }

            /// <summary>
            /// C2VGenerationError, C2VGenerationSuccess and C2VErrorEmptyKey all begin with "C2V"
            /// and are three independent keys. Nothing here links them or picks between them; that
            /// choice is made by whoever reads the property.
            /// </summary>
            public static string C2VGenerationError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.C2VGenerationError"); } }

            public static string C2VGenerationSuccess { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.C2VGenerationSuccess"); } }

            public static string C2VErrorEmptyKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.C2VErrorEmptyKey"); } }

            /// <summary>
            /// USBKey uses upper-case "USB" in both the name and the key, while later members use
            /// "Usb". Key comparison is done by Translate, so the casing here is kept as written.
            /// </summary>
            public static string USBKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.USBKey"); } }

            public static string SoftKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKey"); } }

            /// <summary>
            /// C2VIncorrectNoAdminMode is an ordinary text lookup. The getter performs no privilege
            /// check of its own.
            /// </summary>
            public static string C2VIncorrectNoAdminMode { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.C2VIncorrectNoAdminMode"); } }

            public static string NextButton { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.NextButton"); } }

            public static string BackButton { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.BackButton"); } }

            /// <summary>
            /// The digits in UsbLicenseHint1 and the SoftLicenseHint keys below are literal
            /// characters of the key, not an index. No loop or formatted key can reach them, so
            /// each hint needs its own property.
            /// </summary>
            public static string UsbLicenseHint1 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbLicenseHint1"); } }

            public static string SoftLicenseHint1 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseHint1"); } }

            public static string SoftLicenseHint2 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseHint2"); } }

            public static string SoftLicenseHint4 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseHint4"); } }

            public static string UsbLicenseInstallOpenFile { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbLicenseInstallOpenFile"); } }

            public static string UsbLicenseInstallRun { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbLicenseInstallRun"); } }

            /// <summary>
            /// SoftLicenseStep1 to SoftLicenseStep4 are four separate literals. Ordering them on
            /// screen is up to the caller, because nothing here sequences them. Adding a fifth step
            /// means adding a fifth property with its own key.
            /// </summary>
            public static string SoftLicenseStep1 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseStep1"); } }

            public static string SoftLicenseStep2 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseStep2"); } }

            public static string SoftLicenseStep3 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseStep3"); } }

            public static string SoftLicenseStep4 { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseStep4"); } }

            public static string SoftLicenseInstallRun { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseInstallRun"); } }

            /// <summary>
            /// The key keeps the spelling "ChoiseUsbOrSoftKey" exactly as written. Translate is
            /// asked for that exact text.
            /// </summary>
            public static string ChoiseUsbOrSoftKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ChoiseUsbOrSoftKey"); } }

            /// <summary>
            /// This member starts the group of keys prefixed "UsbKeysAvailableSelector", which runs
            /// to UsbKeysAvailableSelectorStatus. UsbKeysAvailableSelectorKeyType further down
            /// shares the prefix but is declared apart from the group. The shared prefix is only a
            /// naming convention and no code groups these keys.
            /// </summary>
            public static string UsbKeysAvailableSelectorHeader { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorHeader"); } }

            public static string UsbKeysAvailableSelectorText { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorText"); } }

            public static string UsbKeysAvailableSelectorWhenNoKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorWhenNoKey"); } }

            public static string UsbKeysAvailableSelectorUpdateKeys { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorUpdateKeys"); } }

            public static string UsbKeysAvailableSelectorReceivingKeys { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorReceivingKeys"); } }

            /// <summary>
            /// UsbKeysAvailableSelectorKeyId and UsbKeysAvailableSelectorStatus return label text
            /// only. Any key identifier or status value shown beside them comes from elsewhere.
            /// </summary>
            public static string UsbKeysAvailableSelectorKeyId { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorKeyId"); } }

            public static string UsbKeysAvailableSelectorStatus { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorStatus"); } }

            /// <summary>
            /// The online activation keys below are independent lookups. They cover activation,
            /// connecting, the failure and unavailable messages, retrying, and falling back to
            /// offline. None of these getters contacts a service; each returns only translated
            /// text.
            /// </summary>
            public static string OnlineKeyActivation { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineKeyActivation"); } }

            public static string OnlineKeyActivationConnecting { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineKeyActivationConnecting"); } }

            public static string KeyActivationUnsuccess { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.KeyActivationUnsuccess"); } }

            public static string ActivationServiceUnavailable { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ActivationServiceUnavailable"); } }

            public static string RetryConnectionToActivationService { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.RetryConnectionToActivationService"); } }

            /// <summary>
            /// ShouldActivateOffline has a companion key, ShouldActivateOfflineHint, declared much
            /// later. The same applies to RetryConnectionToActivationService and
            /// RetryConnectionToActivationServiceHint. The pairing exists only in the names.
            /// </summary>
            public static string ShouldActivateOffline { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ShouldActivateOffline"); } }

            public static string UsbKeyOfflineHeader { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeyOfflineHeader"); } }

            public static string UsbKeyOfflineHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeyOfflineHint"); } }

            public static string UsbKeyOfflineLittleHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeyOfflineLittleHint"); } }

            /// <summary>
            /// The EnterActivation* keys here are the general ones. EnterActivationHeaderUsb and
            /// EnterActivationHintUsb further down are separate keys with a "Usb" suffix, so
            /// changing one does not affect the other.
            /// </summary>
            public static string EnterActivationHeader { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.EnterActivationHeader"); } }

            public static string EnterActivationText { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.EnterActivationText"); } }

            public static string EnterActivationLabel { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.EnterActivationLabel"); } }

            public static string EnterActivationHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.EnterActivationHint"); } }

            /// <summary>
            /// EnterActivationExample returns whatever sample text the translation holds. No format
            /// is checked or produced here.
            /// </summary>
            public static string EnterActivationExample { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.EnterActivationExample"); } }

            public static string OnlineSoftKeyActivating { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineSoftKeyActivating"); } }

            /// <summary>
            /// The Soft and Usb variants from here to OnlineUsbKeyInstalling differ only in their
            /// key text. Each variant is its own Translate call, and selecting the right one is
            /// left to the caller.
            /// </summary>
            public static string OnlineSoftKeyReceivingLicence { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineSoftKeyReceivingLicence"); } }

            public static string OnlineUsbKeyReceivingLicence { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineUsbKeyReceivingLicence"); } }

            public static string OnlineSoftKeyInstalling { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineSoftKeyInstalling"); } }

            public static string OnlineUsbKeyInstalling { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineUsbKeyInstalling"); } }

            public static string SearchingLicenses { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SearchingLicenses"); } }

            public static string FinishButton { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.FinishButton"); } }

            /// <summary>
            /// AreYouSureFinishInstallation returns only the question text. Asking the question and
            /// handling the answer are done by the code that reads this property.
            /// </summary>
            public static string AreYouSureFinishInstallation { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.AreYouSureFinishInstallation"); } }

            /// <summary>
            /// KeyActivated and KeyNotActivated are two separate keys rather than one key with a
            /// flag. A caller chooses between them by which property it reads.
            /// </summary>
            public static string KeyActivated { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.KeyActivated"); } }

            public static string KeyNotActivated { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.KeyNotActivated"); } }

            /// <summary>
            /// The SoftKeyOffline* keys, here and again further down, all share a prefix but are
            /// unrelated lookups. Each can be translated independently.
            /// </summary>
            public static string SoftKeyOfflineHeader { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineHeader"); } }

            public static string SoftKeyOfflineCreateHash { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineCreateHash"); } }

            public static string SoftKeyOfflineLicInstall { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineLicInstall"); } }

            public static string InstallationSuccessFinished { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.InstallationSuccessFinished"); } }

            public static string InstallationSuccessFinishedHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.InstallationSuccessFinishedHint"); } }

            public static string InstallationFailed { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.InstallationFailed"); } }

            public static string AvailableLicensesError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.AvailableLicensesError"); } }

            public static string SoftKeyLicenseActivationError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyLicenseActivationError"); } }

            public static string SoftKeyOfflineInstallKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineInstallKey"); } }

            public static string SoftKeyOfflineInstallKeyHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineInstallKeyHint"); } }

            public static string SoftKeyOfflineMakeHash { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineMakeHash"); } }

            public static string SoftKeyOfflineMakeHashHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineMakeHashHint"); } }

            /// <summary>
            /// The four *KeyDetected keys are two separate dimensions: Activated versus
            /// NonActivated, and Soft versus Usb. They are spelled out as four literals with no
            /// composition. Adding a key type therefore means adding properties, not changing a
            /// format string.
            /// </summary>
            public static string ActivatedSoftKeyDetected { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ActivatedSoftKeyDetected"); } }

            public static string ActivatedUsbKeyDetected { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ActivatedUsbKeyDetected"); } }

            public static string NonActivatedSoftKeyDetected { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.NonActivatedSoftKeyDetected"); } }

            public static string NonActivatedUsbKeyDetected { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.NonActivatedUsbKeyDetected"); } }

            /// <summary>
            /// UpdateSoftKey, ActivateSoftKey, UpdateUsbKey and ActivateUsbKey are declared as four
            /// separate literals. Each returns action text and triggers no action itself.
            /// </summary>
            public static string UpdateSoftKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UpdateSoftKey"); } }

            public static string ActivateSoftKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ActivateSoftKey"); } }

            public static string UpdateUsbKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UpdateUsbKey"); } }

            public static string ActivateUsbKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ActivateUsbKey"); } }

            public static string AnotherInstallActions { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.AnotherInstallActions"); } }

            public static string FileC2VSavedToDisk { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.FileC2VSavedToDisk"); } }

            /// <summary>
            /// OpenMcKeyRequestInWindowsExplorer returns label text only. Opening anything is done
            /// by the caller.
            /// </summary>
            public static string OpenMcKeyRequestInWindowsExplorer { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OpenMcKeyRequestInWindowsExplorer"); } }

            public static string McKeyReceiveInstructions { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.McKeyReceiveInstructions"); } }

            public static string ReceivingSoftKeyOfflineC2V { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ReceivingSoftKeyOfflineC2V"); } }

            /// <summary>
            /// Each error key from here to SoftKeyLicenseInstallingCloneDetected is looked up on
            /// its own. Message text can therefore change per failure without touching callers, as
            /// long as the key literals stay the same.
            /// </summary>
            public static string SoftKeyOfflineSavingToDriveC2VError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyOfflineSavingToDriveC2VError"); } }

            public static string UsbKeyLicenseReceivingError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeyLicenseReceivingError"); } }

            public static string SoftKeyLicenseReceivingError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyLicenseReceivingError"); } }

            public static string VideoServerUnavailableError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.VideoServerUnavailableError"); } }

            public static string VideoServerNotSupportOnlineActivationError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.VideoServerNotSupportOnlineActivationError"); } }

            public static string UsbKeyLicenseInstallingError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeyLicenseInstallingError"); } }

            public static string SoftKeyLicenseInstallingError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyLicenseInstallingError"); } }

            public static string LicenceFileNotMatchUsbId { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.LicenceFileNotMatchUsbId"); } }

            public static string SoftKeyLicenseInstallingCloneDetected { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeyLicenseInstallingCloneDetected"); } }

            /// <summary>
            /// ManualMode and AutoModeRecommended are independent keys. Any recommendation is part
            /// of the translated text, not logic here.
            /// </summary>
            public static string ManualMode { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ManualMode"); } }

            public static string AutoModeRecommended { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.AutoModeRecommended"); } }

            /// <summary>
            /// OnlineActivation and OfflineActivation each have a *Hint key two properties later.
            /// That pairing is by name only.
            /// </summary>
            public static string OnlineActivation { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineActivation"); } }

            public static string OfflineActivation { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OfflineActivation"); } }

            public static string OnlineActivationHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OnlineActivationHint"); } }

            public static string OfflineActivationHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OfflineActivationHint"); } }

            /// <summary>
            /// IHaveSoftLicFile and ReceiveSoftLicFile use "Lic" in both name and key. Translate
            /// receives the short form exactly as written.
            /// </summary>
            public static string IHaveSoftLicFile { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.IHaveSoftLicFile"); } }

            public static string ReceiveSoftLicFile { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ReceiveSoftLicFile"); } }

            public static string RetryConnectionToActivationServiceHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.RetryConnectionToActivationServiceHint"); } }

            public static string ShouldActivateOfflineHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ShouldActivateOfflineHint"); } }

            public static string SaveInstructionsLink { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SaveInstructionsLink"); } }

            /// <summary>
            /// The McKeyRequest and McKey instruction keys below are separate strings. Their
            /// wording, and any link or file name inside it, comes entirely from the translation.
            /// </summary>
            public static string SaveMcKeyRequest { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SaveMcKeyRequest"); } }

            public static string SaveMcKeyRequestInstruction { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SaveMcKeyRequestInstruction"); } }

            public static string SendMcKeyRequestInstruction { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SendMcKeyRequestInstruction"); } }

            public static string McKeyReceiveHint { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.McKeyReceiveHint"); } }

            public static string OpenMcKeyInstruction { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.OpenMcKeyInstruction"); } }

            public static string ReceivingSoftLicFile { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ReceivingSoftLicFile"); } }

            public static string IncorrectActivationCode { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.IncorrectActivationCode"); } }

            public static string Continue { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.Continue"); } }

            public static string StartFromBeginning { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.StartFromBeginning"); } }

            /// <summary>
            /// LicServiceEmail returns whatever the translation holds for this key. No address is
            /// built or checked here.
            /// </summary>
            public static string LicServiceEmail { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.LicServiceEmail"); } }

            public static string DetailedInfo { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.DetailedInfo"); } }

            /// <summary>
            /// UserHasNoRightsToInstallLicence is only message text. The getter performs no rights
            /// check.
            /// </summary>
            public static string UserHasNoRightsToInstallLicence { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UserHasNoRightsToInstallLicence"); } }

            /// <summary>
            /// The four *NeedInternet keys cross Usb or Soft with Update or Activate. As elsewhere,
            /// each combination is a separate literal, so the caller must read the matching
            /// property.
            /// </summary>
            public static string UsbUpdateNeedInternet { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbUpdateNeedInternet"); } }

            public static string SoftUpdateNeedInternet { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftUpdateNeedInternet"); } }

            public static string UsbActivateNeedInternet { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbActivateNeedInternet"); } }

            public static string SoftActivateNeedInternet { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftActivateNeedInternet"); } }

            public static string Instructions { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.Instructions"); } }

            /// <summary>
            /// HaspKeyIncorrectTypeSoftError and HaspKeyIncorrectTypeUsbError are two independent
            /// keys for the two key kinds. Neither getter inspects a key.
            /// </summary>
            public static string HaspKeyIncorrectTypeSoftError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.HaspKeyIncorrectTypeSoftError"); } }

            public static string HaspKeyIncorrectTypeUsbError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.HaspKeyIncorrectTypeUsbError"); } }

            public static string EnterActivationHeaderUsb { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.EnterActivationHeaderUsb"); } }

            public static string EnterActivationHintUsb { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.EnterActivationHintUsb"); } }

            /// <summary>
            /// IncompatibleModulesError, IncorrectProductTypeError and IncompatibleKeyForServer are
            /// three distinct lookups. Any values they refer to would have to be inserted by the
            /// caller after translation.
            /// </summary>
            public static string IncompatibleModulesError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.IncompatibleModulesError"); } }

            public static string IncorrectProductTypeError { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.IncorrectProductTypeError"); } }

            public static string IncompatibleKeyForServer { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.IncompatibleKeyForServer"); } }

            public static string UsbKeysAvailableSelectorKeyType { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbKeysAvailableSelectorKeyType"); } }

            /// <summary>
            /// NetworkKeyType and LocalKeyType are short labels looked up on their own. They are
            /// typically placed under UsbKeysAvailableSelectorKeyType, but nothing here enforces
            /// that.
            /// </summary>
            public static string NetworkKeyType { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.NetworkKeyType"); } }

            public static string LocalKeyType { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.LocalKeyType"); } }

            public static string ActivateNewSoftKey { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.ActivateNewSoftKey"); } }

            public static string SoftKeysAvailableSelectorText { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeysAvailableSelectorText"); } }

            /// <summary>
            /// SwitchToNetworkKeys is the last member of this nested class. Its key follows the
            /// same prefix-plus-name rule as every property above it.
            /// </summary>
            public static string SwitchToNetworkKeys { get { return LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SwitchToNetworkKeys"); } }
        }
    }
}
