/*
 * Supplies localized interface and message text as read-only static properties, grouped into
 * nested static classes, and holds no state of its own. Each getter passes a fixed key to
 * LocalizationManager.Instance.Translate and returns what that call gives back. Because nothing is
 * cached, the lookup runs again on every read. Each key is a hand-written literal that mirrors the
 * class path, for example Common.Config.SecChannel.DefaultZoneName. Moving or renaming a property
 * therefore leaves its key as it was. The only requirement on call order is that
 * LocalizationManager.Instance can be used by the time a property is first read.
 */
using System;

namespace Localization.Strings
{
    /// <summary>
    /// Being static, the class cannot be instantiated or inherited, so callers reach the text as
    /// Common.Name or through a nested path such as Common.Action.SMSSend. Top-level properties use
    /// keys made of the prefix Common. and the property name, so MsgServerActive reads the key
    /// Common.MsgServerActive.
    /// </summary>
    public static class Common
    {
        #region Статические свойства

        #region Строки литералов

        /// <summary>The queue counter report's settings (009's QueueCounterReportSettings.xaml).</summary>
        public static string PleaseSelectChannels { get { return LocalizationManager.Instance.Translate("Common.PleaseSelectChannels"); } }

        /// <summary>
        /// This one-line form behaves exactly like the expanded getters that follow: each read
        /// makes its own Translate call, here with the key Common.ShowAvailableOnly.
        /// </summary>
        public static string ShowAvailableOnly { get { return LocalizationManager.Instance.Translate("Common.ShowAvailableOnly"); } }

        /// <summary>
        /// This is a property, not a const, so its value cannot be used in attribute arguments,
        /// case labels or default parameter values, all of which need compile-time constants. Code
        /// that needs the text must read the property at run time.
        /// </summary>
        public static string MsgArchiveFilesCorrupted
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgArchiveFilesCorrupted");
            }
        }       

            
        /// <summary>
        /// No result is stored, so reading this twice can give different text if Translate returns
        /// something different between the two reads. A caller that must show one consistent
        /// message should read it once into a local.
        /// </summary>
        public static string MsgIncorrectConfig
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgIncorrectConfig");
            }
        }       

            
        public static string MsgIncorrectLicense
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgIncorrectLicense");
            }
        }       

            
        /// <summary>
        /// The key repeats the property name letter for letter. Renaming the property alone does
        /// not touch the key. Editing the literal instead needs a matching entry under the new key
        /// wherever Translate finds its text.
        /// </summary>
        public static string MsgNotAuthorizated
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgNotAuthorizated");
            }
        }       

            
        /// <summary>
        /// If LocalizationManager.Instance evaluates to null, this getter and every other one in
        /// the file throws NullReferenceException when Translate is called on it. Nothing here
        /// catches that or supplies a fallback.
        /// </summary>
        public static string MsgNotConfigured
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgNotConfigured");
            }
        }       

            
        /// <summary>
        /// This key is separate from Common.MsgNoKeyOrIncorrectKey further down, so the two
        /// messages are translated on their own and changing one entry leaves the other unchanged.
        /// </summary>
        public static string MsgNoUSBKeyOrIncorrectKey
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgNoUSBKeyOrIncorrectKey");
            }
        }       

            
        public static string MsgOutOfMemory
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgOutOfMemory");
            }
        }       

            
        /// <summary>
        /// MsgServerActive and MsgServerUnavailable use separate keys. Code that shows one or the
        /// other has to choose the property itself; this class only returns text.
        /// </summary>
        public static string MsgServerActive
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgServerActive");
            }
        }       

            
        public static string MsgServerUnavailable
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgServerUnavailable");
            }
        }       

            
        /// <summary>
        /// This key and Common.MsgAdAuthorizationFailed near the end of the section are unrelated
        /// entries. The odd spelling in the name is carried into the key and must match the
        /// translation table as written.
        /// </summary>
        public static string MsgWrongAuthentificate
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgWrongAuthentificate");
            }
        }       

            
        public static string MsgX64NotAvail
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgX64NotAvail");
            }
        }       

            
        /// <summary>
        /// Like the other Msg properties, this returns only the text of the message. Detecting the
        /// condition it describes and showing the text are left to the caller.
        /// </summary>
        public static string MsgPlansCorrupted
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgPlansCorrupted");
            }
        }       

            
        public static string MsgFileNotExists
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgFileNotExists");
            }
        }       

            
        /// <summary>
        /// DialogNoValue, DialogYesValue and DialogOkValue form one set of button captions under
        /// Common.; the OK and Cancel captions in Action read different keys
        /// (Common.Action.OKButton, Common.Action.CancelButton), so the two sets can be translated
        /// differently.
        /// </summary>
        public static string DialogNoValue
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.DialogNoValue");
            }
        }       

            
        /// <summary>
        /// The dialog title is fetched like any other string, so a window that sets its title once
        /// at creation keeps that text until it reads this property again.
        /// </summary>
        public static string DialogTitle
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.DialogTitle");
            }
        }       

            
        public static string DialogYesValue
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.DialogYesValue");
            }
        }       

            
        public static string DialogOkValue
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.DialogOkValue");
            }
        }       

            
        /// <summary>
        /// Product type and product edition, further down, have their own keys
        /// (Common.MsgIncorrectProductType and Common.MsgIncorrectProductEdition), so each message
        /// is edited separately.
        /// </summary>
        public static string MsgIncorrectProductType
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgIncorrectProductType");
            }
        }       

            
        /// <summary>
        /// The license and key messages in this stretch (no license file, incorrect license file,
        /// no soft key, key not initialised, key and licence mismatch, time limit) are separate
        /// entries. Picking the right one for a given failure happens outside this class.
        /// </summary>
        public static string MsgNoLicFileFound
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgNoLicFileFound");
            }
        }       

            
        public static string MsgNoKeyOrIncorrectKey
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgNoKeyOrIncorrectKey");
            }
        }       

            
        public static string MsgIncorrectLicenseFile
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgIncorrectLicenseFile");
            }
        }       

            
        public static string MsgNoSoftKeyFound
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgNoSoftKeyFound");
            }
        }       

            
        public static string MsgCouldNotInitKey
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgCouldNotInitKey");
            }
        }       

            
        /// <summary>
        /// The name mixes spellings ("Licence" here, "License" in the neighbouring properties), and
        /// each key copies its own property's spelling exactly. A search for one spelling will not
        /// find keys that use the other.
        /// </summary>
        public static string MsgKeyAndLicenceMismatch
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgKeyAndLicenceMismatch");
            }
        }       

            
        public static string MsgKeyTimeLimitExceded
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgKeyTimeLimitExceded");
            }
        }       

            
        /// <summary>
        /// Unlike its neighbours, this name has no Msg prefix, but it is fetched the same way. The
        /// getter does no formatting, so any version value shown with it has to be put into the
        /// text by the caller.
        /// </summary>
        public static string IpDevicePackVersion
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.IpDevicePackVersion");
            }
        }       

            
        public static string MsgSauUnavailable
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgSauUnavailable");
            }
        }       

            
        public static string MsgIncorrectProductEdition
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgIncorrectProductEdition");
            }
        }       

            
        /// <summary>
        /// The long name goes into the key unchanged as
        /// Common.MsgNotEnoughInterserverReservingLicenses. Key length has no effect on how it is
        /// looked up here.
        /// </summary>
        public static string MsgNotEnoughInterserverReservingLicenses
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgNotEnoughInterserverReservingLicenses");
            }
        }       

            
        public static string MsgConfigSyncProblemDetected
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgConfigSyncProblemDetected");
            }
        }       

            
        /// <summary>
        /// ColorTheme, StandartColors and ExtColors sit next to each other but are three unrelated
        /// lookups; the spelling StandartColors is carried into its key as written.
        /// </summary>
        public static string ColorTheme
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.ColorTheme");
            }
        }       

            
        public static string StandartColors
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.StandartColors");
            }
        }       

            
        public static string ExtColors
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.ExtColors");
            }
        }       

            
        /// <summary>
        /// Like the other getters, this returns the translated text as it stands and formats
        /// nothing.
        /// </summary>
        public static string ExportTitle
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.ExportTitle");
            }
        }       

            
        /// <summary>
        /// No port number or other detail is put into this message here. If the translated text is
        /// meant to carry one, the caller must format it in.
        /// </summary>
        public static string MsgPortAlreadyUsed
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgPortAlreadyUsed");
            }
        }       

            
        /// <summary>
        /// MsgHttpConnectionsDeny ends the top-level run of message strings;
        /// MsgAdAuthorizationFailed after it is the last top-level property before the nested
        /// classes.
        /// </summary>
        public static string MsgHttpConnectionsDeny
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgHttpConnectionsDeny");
            }
        }       

            
        /// <summary>
        /// Key Common.MsgAdAuthorizationFailed; it is read exactly as the properties above and
        /// shares no state with them.
        /// </summary>
        public static string MsgAdAuthorizationFailed
        {
            get
            {
                return LocalizationManager.Instance.Translate("Common.MsgAdAuthorizationFailed");
            }
        }       

        #endregion

        #region Вложенные классы

        /// <summary>
        /// Collects labels, hints and errors for the configurable actions. Its keys start with
        /// Common.Action., and its nested classes extend that prefix one step further, so
        /// SystemAction.EmailServerInfo reads Common.Action.SystemAction.EmailServerInfo.
        /// </summary>
        public static class Action
        {
            /// <summary>
            /// The returned text is not checked or changed here. If it is used as a file dialog
            /// filter, the filter syntax comes entirely from the translation entry.
            /// </summary>
            public static string ApplicationsDialogFilter
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ApplicationsDialogFilter");
                }
            }       

            
            /// <summary>
            /// The camera output strings (number, value, activated, deactivated) are four separate
            /// keys. Activated and deactivated are independent entries, so one can be changed
            /// without the other.
            /// </summary>
            public static string CameraOutputNumber
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.CameraOutputNumber");
                }
            }       

            
            public static string CameraOutputValue
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.CameraOutputValue");
                }
            }       

            
            public static string CameraOutputValueActivated
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.CameraOutputValueActivated");
                }
            }       

            
            public static string CameraOutputValueDeactivated
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.CameraOutputValueDeactivated");
                }
            }       

            
            /// <summary>
            /// Common.Action.CancelButton and Common.Action.OKButton are separate from the
            /// top-level dialog captions, so action dialogs and general dialogs may show different
            /// wording.
            /// </summary>
            public static string CancelButton
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.CancelButton");
                }
            }       

            
            /// <summary>
            /// DisableRecAction and EnableRecAction are a pair of separate lookups; which one
            /// applies is decided by the caller.
            /// </summary>
            public static string DisableRecAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.DisableRecAction");
                }
            }       

            
            /// <summary>
            /// The add, edit and remove server hints use three separate keys, EmailAddServerHint,
            /// EmailEditServerHint and EmailRemoveServerHint, one per hint.
            /// </summary>
            public static string EmailAddServerHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailAddServerHint");
                }
            }       

            
            public static string EmailEditServerHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailEditServerHint");
                }
            }       

            
            public static string EmailFromLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailFromLabel");
                }
            }       

            
            public static string EmailRemoveServerHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailRemoveServerHint");
                }
            }       

            
            public static string EmailSend
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailSend");
                }
            }       

            
            /// <summary>
            /// EmailSendError is a label or message text. It does not report or hold any error
            /// state; it just returns the translation for Common.Action.EmailSendError.
            /// </summary>
            public static string EmailSendError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailSendError");
                }
            }       

            
            public static string EmailServerLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailServerLabel");
                }
            }       

            
            /// <summary>
            /// The empty-name and empty-port errors are separate entries. Checking whether a field
            /// is actually empty happens elsewhere.
            /// </summary>
            public static string EmailServerNameEmptyError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailServerNameEmptyError");
                }
            }       

            
            /// <summary>
            /// The key uses the word Theme although the property sits among the email server
            /// strings. The key copies the property name as it stands.
            /// </summary>
            public static string EmailServerNotifyTheme
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailServerNotifyTheme");
                }
            }       

            
            public static string EmailServerPortEmptyError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailServerPortEmptyError");
                }
            }       

            
            public static string EmailText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailText");
                }
            }       

            
            public static string EmailToLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailToLabel");
                }
            }       

            
            public static string EnableRecAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EnableRecAction");
                }
            }       

            
            public static string ErrorLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ErrorLabel");
                }
            }       

            
            /// <summary>
            /// The arguments and path labels for running an external application are separate from
            /// the help texts ExternalAppPathHelpButtonText and ExternalAppPathHelpText further
            /// down.
            /// </summary>
            public static string ExternalApplicationArguments
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ExternalApplicationArguments");
                }
            }       

            
            public static string ExternalApplicationPath
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ExternalApplicationPath");
                }
            }       

            
            /// <summary>
            /// GenerateAlarm and GenerateAlarmActionActivateViewer, further down, have unrelated
            /// keys even though their names share a prefix.
            /// </summary>
            public static string GenerateAlarm
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.GenerateAlarm");
                }
            }       

            
            /// <summary>
            /// Common.Action.OKButton is not the same key as the top-level Common.DialogOkValue.
            /// </summary>
            public static string OKButton
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.OKButton");
                }
            }       

            
            public static string PresetNumberLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.PresetNumberLabel");
                }
            }       

            
            public static string RecTimeLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.RecTimeLabel");
                }
            }       

            
            /// <summary>
            /// The action names RunExternalApplicationAction, SendEmailAction, SendSMSAction,
            /// SetCameraOutputAction and SetCameraPresetAction are each a single lookup. Their
            /// order here has no effect on lookups, because each one is found by its own key.
            /// </summary>
            public static string RunExternalApplicationAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.RunExternalApplicationAction");
                }
            }       

            
            public static string SendEmailAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SendEmailAction");
                }
            }       

            
            public static string SendSMSAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SendSMSAction");
                }
            }       

            
            public static string SetCameraOutputAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetCameraOutputAction");
                }
            }       

            
            public static string SetCameraPresetAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetCameraPresetAction");
                }
            }       

            
            public static string SetExternalApplicationButtonHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetExternalApplicationButtonHint");
                }
            }       

            
            /// <summary>
            /// The GSM modem add, edit and remove captions use keys of the form
            /// Common.Action.SMSAddGSMModem and so on, each translated on its own.
            /// </summary>
            public static string SMSAddGSMModem
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSAddGSMModem");
                }
            }       

            
            /// <summary>
            /// Finding COM ports is not done here. This returns only the message for the case where
            /// none are found.
            /// </summary>
            public static string SMSComPortsNotFound
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSComPortsNotFound");
                }
            }       

            
            /// <summary>
            /// The default modem name comes from the translation table, so any name a caller builds
            /// from it follows whatever language Translate returns at the time it is read.
            /// </summary>
            public static string SMSDefaultModemName
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSDefaultModemName");
                }
            }       

            
            public static string SMSEditGSMModem
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSEditGSMModem");
                }
            }       

            
            public static string SMSGSMModemLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSGSMModemLabel");
                }
            }       

            
            /// <summary>
            /// The COM port, transfer speed, speed unit, parity, data bits and stop bits labels
            /// form the modem settings group. Each one reads its own key under Common.Action.
            /// </summary>
            public static string SMSModemComPort
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemComPort");
                }
            }

            public static string SMSModemTransferSpeed
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemTransferSpeed");
                }
            }

            /// <summary>
            /// The unit text for transfer speed is a separate key from the speed label itself, so a
            /// caller that wants both has to read both properties.
            /// </summary>
            public static string SMSModemTransferSpeedMeasure
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemTransferSpeedMeasure");
                }
            }

            public static string SMSModemParityControl
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemParityControl");
                }
            }

            public static string SMSModemDataBits
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemDataBits");
                }
            }

            public static string SMSModemStopBits
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemStopBits");
                }
            }

            /// <summary>
            /// The five parity items differ only in the trailing digit of the name and key, Item1
            /// to Item5. Nothing here maps a parity setting to an item, so code that picks one by
            /// number must choose the matching property itself.
            /// </summary>
            public static string SMSModemParityControlItem1
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemParityControlItem1");
                }
            }       

            
            public static string SMSModemParityControlItem2
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemParityControlItem2");
                }
            }       

            
            public static string SMSModemParityControlItem3
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemParityControlItem3");
                }
            }       

            
            public static string SMSModemParityControlItem4
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemParityControlItem4");
                }
            }       

            
            public static string SMSModemParityControlItem5
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemParityControlItem5");
                }
            }       

            
            /// <summary>
            /// SMSModemSettingsTitle1 and SMSModemSettingsTitle2 are two independent title entries.
            /// Which one a dialog shows is decided outside this class.
            /// </summary>
            public static string SMSModemSettingsTitle1
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemSettingsTitle1");
                }
            }       

            
            public static string SMSModemSettingsTitle2
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSModemSettingsTitle2");
                }
            }       

            
            public static string SMSRemoveGSMModem
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSRemoveGSMModem");
                }
            }       

            
            /// <summary>
            /// SMSSend, SMSSendError and SendingSMS further down are three separate keys with
            /// similar names; a wrong choice still compiles and simply shows different text.
            /// </summary>
            public static string SMSSend
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSSend");
                }
            }       

            
            public static string SMSSendError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSSendError");
                }
            }       

            
            public static string SMSTelephoneNumber
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSTelephoneNumber");
                }
            }       

            
            public static string SMSText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SMSText");
                }
            }       

            
            /// <summary>
            /// The spelling SmtpServerAdress is carried into the key Common.Action.SmtpServerAdress
            /// and has to match the translation entry exactly.
            /// </summary>
            public static string SmtpServerAdress
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SmtpServerAdress");
                }
            }       

            
            public static string SmtpServerAuthLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SmtpServerAuthLabel");
                }
            }       

            
            /// <summary>
            /// Returns a translated label from the lookup; it does not hold or supply a credential
            /// value.
            /// </summary>
            public static string SmtpServerPassword
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SmtpServerPassword");
                }
            }       

            
            public static string SmtpServerPort
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SmtpServerPort");
                }
            }       

            
            /// <summary>
            /// The two SMTP settings titles mirror the two SMS modem titles above, with separate
            /// keys ending in Title1 and Title2.
            /// </summary>
            public static string SmtpServerSettingsTitle1
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SmtpServerSettingsTitle1");
                }
            }       

            
            public static string SmtpServerSettingsTitle2
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SmtpServerSettingsTitle2");
                }
            }       

            
            public static string SmtpServerUserName
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SmtpServerUserName");
                }
            }       

            
            /// <summary>
            /// Key Common.Action.ChannelsGroupName; it shares nothing with EmailChannelInfo that
            /// follows apart from the Common.Action. prefix.
            /// </summary>
            public static string ChannelsGroupName
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ChannelsGroupName");
                }
            }       

            
            public static string EmailChannelInfo
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailChannelInfo");
                }
            }       

            
            /// <summary>
            /// The save-frame strings (action name, format, path, path hint, size limit and folder
            /// dialog warning further down) are separate entries spread through the class. Grouping
            /// them in a dialog is up to the caller.
            /// </summary>
            public static string SaveFrameAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SaveFrameAction");
                }
            }       

            
            public static string SaveFrameFormat
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SaveFrameFormat");
                }
            }       

            
            /// <summary>
            /// PauseAction and PauseActionInterval are separate keys; the interval label carries no
            /// value and no unit of its own.
            /// </summary>
            public static string PauseAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.PauseAction");
                }
            }       

            
            public static string PauseActionInterval
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.PauseActionInterval");
                }
            }       

            
            public static string SaveFramePath
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SaveFramePath");
                }
            }       

            
            public static string SetFramePathHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetFramePathHint");
                }
            }       

            
            /// <summary>
            /// The name suggests a megabyte figure, but the getter returns only text. Any number
            /// shown with it comes from elsewhere.
            /// </summary>
            public static string SetMaxFramesSizeMb
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetMaxFramesSizeMb");
                }
            }       

            
            public static string AttachFrameToEmail
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.AttachFrameToEmail");
                }
            }       

            
            public static string SetAutoFocusAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetAutoFocusAction");
                }
            }       

            
            public static string RunWasherAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.RunWasherAction");
                }
            }       

            
            public static string AddToDoorphoneEventsLogAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.AddToDoorphoneEventsLogAction");
                }
            }       

            
            public static string MobilePushServiceAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.MobilePushServiceAction");
                }
            }       

            
            /// <summary>
            /// The temporary archive-record strings come in disable and enable pairs, one pair for
            /// the action names and one for the parameter labels, four keys in total.
            /// </summary>
            public static string DisableArchiveRecordTempAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.DisableArchiveRecordTempAction");
                }
            }       

            
            public static string EnableArchiveRecordTempAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EnableArchiveRecordTempAction");
                }
            }       

            
            public static string DisableArchiveRecordTempParameterLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.DisableArchiveRecordTempParameterLabel");
                }
            }       

            
            public static string EnableArchiveRecordTempParameterLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EnableArchiveRecordTempParameterLabel");
                }
            }       

            
            /// <summary>
            /// MobilePushServiceAction, MobilePushActionText and MobilePushReceiversLabel are three
            /// independent lookups sharing only the Common.Action. prefix.
            /// </summary>
            public static string MobilePushActionText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.MobilePushActionText");
                }
            }       

            
            /// <summary>
            /// ChangeStreamBackIntervalText and ChangeArchiveStreamAction sit next to each other
            /// but use unrelated keys.
            /// </summary>
            public static string ChangeStreamBackIntervalText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ChangeStreamBackIntervalText");
                }
            }       

            
            public static string ChangeArchiveStreamAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ChangeArchiveStreamAction");
                }
            }       

            
            public static string GenerateAlarmActionActivateViewer
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.GenerateAlarmActionActivateViewer");
                }
            }       

            
            public static string MobilePushReceiversLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.MobilePushReceiversLabel");
                }
            }       

            
            /// <summary>
            /// The caption and tooltip texts for using a frame from the archive are three keys:
            /// UseFrameFromArchive, UseFrameFromArchiveToolTipCaption and
            /// UseFrameFromArchiveToolTipText.
            /// </summary>
            public static string UseFrameFromArchive
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.UseFrameFromArchive");
                }
            }       

            
            public static string UseFrameFromArchiveToolTipCaption
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.UseFrameFromArchiveToolTipCaption");
                }
            }       

            
            public static string UseFrameFromArchiveToolTipText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.UseFrameFromArchiveToolTipText");
                }
            }       

            
            /// <summary>
            /// PortWarning returns warning text only; it does not check any port.
            /// </summary>
            public static string PortWarning
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.PortWarning");
                }
            }       

            
            public static string SSLSetting
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SSLSetting");
                }
            }       

            
            /// <summary>
            /// SetServer and SetServerManually are separate entries, so the two captions can be
            /// worded independently.
            /// </summary>
            public static string SetServer
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetServer");
                }
            }       

            
            public static string SetServerManually
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SetServerManually");
                }
            }       

            
            public static string SaveFrameActionOpenFolderDialogWarning
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SaveFrameActionOpenFolderDialogWarning");
                }
            }       

            
            /// <summary>
            /// MinutesLower, HoursLower and DaysLower are plain unit words with their own keys.
            /// Putting a number before one is left to the caller, and no plural handling is done
            /// here.
            /// </summary>
            public static string MinutesLower
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.MinutesLower");
                }
            }       

            
            public static string HoursLower
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.HoursLower");
                }
            }       

            
            public static string DaysLower
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.DaysLower");
                }
            }       

            
            /// <summary>
            /// ForChannel and TotalForChannel are separate lookups; nothing here joins them with a
            /// channel name or a total.
            /// </summary>
            public static string ForChannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ForChannel");
                }
            }       

            
            public static string TotalForChannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.TotalForChannel");
                }
            }       

            
            /// <summary>
            /// Short property names such as From and To still produce fully qualified keys, here
            /// Common.Action.From, so they do not clash with any similarly named key elsewhere.
            /// </summary>
            public static string From
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.From");
                }
            }       

            
            public static string To
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.To");
                }
            }       

            
            public static string Amount
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.Amount");
                }
            }       

            
            public static string Image
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.Image");
                }
            }       

            
            /// <summary>
            /// The subject is returned unformatted. Any report name or date the subject should
            /// contain has to be added by the caller.
            /// </summary>
            public static string EmailReportSubject
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailReportSubject");
                }
            }       

            
            public static string SendReportAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SendReportAction");
                }
            }       

            
            /// <summary>
            /// The channel, module and not-attached warnings for the report action are three
            /// entries. Checking the conditions they describe happens outside this class.
            /// </summary>
            public static string ReportActionChannelsWarning
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ReportActionChannelsWarning");
                }
            }       

            
            public static string ReportActionModulesWarning
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ReportActionModulesWarning");
                }
            }       

            
            /// <summary>
            /// MailSent and SendingMail are separate status texts; which one is shown, and when, is
            /// decided by the caller.
            /// </summary>
            public static string MailSent
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.MailSent");
                }
            }       

            
            public static string SendingMail
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SendingMail");
                }
            }       

            
            /// <summary>
            /// The two email validation texts cover an invalid address and an empty one. No
            /// validation is done in this getter.
            /// </summary>
            public static string EmailValidationResultNotValid
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailValidationResultNotValid");
                }
            }       

            
            public static string EmailValidationResultEmpty
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.EmailValidationResultEmpty");
                }
            }       

            
            public static string ReportActionAnalystNotAttachedWarning
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ReportActionAnalystNotAttachedWarning");
                }
            }       

            
            public static string AddMailer
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.AddMailer");
                }
            }       

            
            public static string ExternalAppPathHelpButtonText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ExternalAppPathHelpButtonText");
                }
            }       

            
            public static string ExternalAppPathHelpText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.ExternalAppPathHelpText");
                }
            }       

            
            /// <summary>
            /// Even a file format name such as Xlsx goes through Translate, so the displayed text
            /// is whatever the entry holds.
            /// </summary>
            public static string Xlsx
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.Xlsx");
                }
            }       

            
            public static string SendingSMS
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Action.SendingSMS");
                }
            }       

            /// <summary>
            /// Nested two levels down, so its keys begin Common.Action.HttpRequestAction.; for
            /// example, Get reads Common.Action.HttpRequestAction.Get.
            /// </summary>
            public static class HttpRequestAction
            {
                public static string ActionName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.ActionName");
                    }
                }       

                
                /// <summary>
                /// Get, Post, Put and Delete return the translated display text for each method.
                /// Code that builds a request should not take the HTTP method token from these
                /// strings.
                /// </summary>
                public static string Get
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Get");
                    }
                }       

                
                public static string Post
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Post");
                    }
                }       

                
                public static string Put
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Put");
                    }
                }       

                
                public static string Delete
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Delete");
                    }
                }       

                
                /// <summary>
                /// Test and Status are captions only; no request is sent or checked from here.
                /// </summary>
                public static string Test
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Test");
                    }
                }       

                
                public static string Status
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Status");
                    }
                }       

                
                /// <summary>
                /// The basic-auth, user name and password labels are separate entries and return
                /// label text only.
                /// </summary>
                public static string BasicAuth
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.BasicAuth");
                    }
                }       

                
                public static string UserName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.UserName");
                    }
                }       

                
                public static string Password
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Password");
                    }
                }       

                
                public static string HttpBody
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.HttpBody");
                    }
                }       

                
                /// <summary>
                /// Text, Json and Xml are body-type captions with keys such as
                /// Common.Action.HttpRequestAction.Json; the request body itself is not affected by
                /// them.
                /// </summary>
                public static string Text
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Text");
                    }
                }       

                
                public static string Json
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Json");
                    }
                }       

                
                public static string Xml
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.Xml");
                    }
                }       

                
                /// <summary>
                /// The no-response, incorrect-URL and unknown error texts are separate keys.
                /// Mapping a failure to one of them is left to the caller.
                /// </summary>
                public static string NotResponseError
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.NotResponseError");
                    }
                }       

                
                public static string IncorrectUrlError
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.IncorrectUrlError");
                    }
                }       

                
                public static string UnknownError
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.HttpRequestAction.UnknownError");
                    }
                }       

            }

            /// <summary>
            /// A second class nested inside Action; its two keys start with
            /// Common.Action.SystemAction. and do not overlap with the email keys directly under
            /// Action.
            /// </summary>
            public static class SystemAction
            {
                public static string EmailServerInfo
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.SystemAction.EmailServerInfo");
                    }
                }       

                
                public static string EmailServerNotifySubject
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Action.SystemAction.EmailServerNotifySubject");
                    }
                }       

            }

        }

        /// <summary>
        /// The camera position texts for analysis have keys under Common.Analysis.; the street and
        /// room variants are seven independent entries.
        /// </summary>
        public static class Analysis
        {
            public static string CamPosStreetHorizontal
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Analysis.CamPosStreetHorizontal");
                }
            }       

            
            public static string CamPosStreetVertical
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Analysis.CamPosStreetVertical");
                }
            }       

            
            public static string CamPosBigRoomHorizontal
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Analysis.CamPosBigRoomHorizontal");
                }
            }       

            
            public static string CamPosSmallRoomHorizontal
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Analysis.CamPosSmallRoomHorizontal");
                }
            }       

            
            public static string CamPosRoomVertical
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Analysis.CamPosRoomVertical");
                }
            }       

            
            public static string CamPosRoom
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Analysis.CamPosRoom");
                }
            }       

            
            public static string CamPosStreet
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.Analysis.CamPosStreet");
                }
            }       

        }

        /// <summary>
        /// Archiving has no members besides ArchiveEvents, whose keys begin with
        /// Common.Archiving.ArchiveEvents.
        /// </summary>
        public static class Archiving
        {
            public static class ArchiveEvents
            {
                public static string MotionObjectsEventColIndex
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Archiving.ArchiveEvents.MotionObjectsEventColIndex");
                    }
                }       

                
                public static string FrameSavedFromCellEventName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Archiving.ArchiveEvents.FrameSavedFromCellEventName");
                    }
                }       

            }

        }

        /// <summary>
        /// IncorrectArgs is the only member, read as Common.CommandLineArgs.IncorrectArgs; it
        /// returns message text and parses no arguments.
        /// </summary>
        public static class CommandLineArgs
        {
            public static string IncorrectArgs
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.CommandLineArgs.IncorrectArgs");
                }
            }       

        }

        /// <summary>
        /// Config has no properties of its own, only the nested classes CommonConfig, GridTypes and
        /// SecChannel, each adding its own name to the Common.Config. prefix.
        /// </summary>
        public static class Config
        {
            public static class CommonConfig
            {
                /// <summary>
                /// DefaultAdminsGroupName and DefaultName are translated on each read, so any
                /// default created from them follows the text Translate returns at the moment of
                /// creation.
                /// </summary>
                public static string DefaultAdminsGroupName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.CommonConfig.DefaultAdminsGroupName");
                    }
                }       

                
                public static string DefaultName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.CommonConfig.DefaultName");
                    }
                }       

            }

            /// <summary>
            /// Each layout here has a long form GridTypeN and a short form GridTypeShortN under
            /// separate keys. For example, GridType16 reads Common.Config.GridTypes.GridType16 and
            /// GridTypeShort16 reads Common.Config.GridTypes.GridTypeShort16. The declaration order
            /// is irregular (1, 10, 100, 12 and so on), but it has no effect, because each property
            /// is found by name and each key is fixed.
            /// </summary>
            public static class GridTypes
            {
                public static string GridType1
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType1");
                    }
                }       

                
                public static string GridType10
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType10");
                    }
                }       

                
                public static string GridType100
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType100");
                    }
                }       

                
                public static string GridType12
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType12");
                    }
                }       

                
                public static string GridType13
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType13");
                    }
                }       

                
                public static string GridType16
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType16");
                    }
                }       

                
                public static string GridType20
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType20");
                    }
                }       

                
                public static string GridType25
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType25");
                    }
                }       

                
                public static string GridType36
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType36");
                    }
                }       

                
                public static string GridType4
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType4");
                    }
                }       

                
                public static string GridType6
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType6");
                    }
                }       

                
                public static string GridType64
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType64");
                    }
                }       

                
                public static string GridType7
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType7");
                    }
                }       

                
                public static string GridType8
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType8");
                    }
                }       

                
                public static string GridType9
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType9");
                    }
                }       

                
                /// <summary>
                /// The short forms start here and repeat the sizes of the long forms above. Adding
                /// a new layout means adding both properties, each with its own key literal.
                /// </summary>
                public static string GridTypeShort1
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort1");
                    }
                }       

                
                public static string GridTypeShort10
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort10");
                    }
                }       

                
                public static string GridTypeShort100
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort100");
                    }
                }       

                
                public static string GridTypeShort12
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort12");
                    }
                }       

                
                public static string GridTypeShort13
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort13");
                    }
                }       

                
                public static string GridTypeShort16
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort16");
                    }
                }       

                
                public static string GridTypeShort20
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort20");
                    }
                }       

                
                public static string GridTypeShort25
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort25");
                    }
                }       

                
                public static string GridTypeShort36
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort36");
                    }
                }       

                
                public static string GridTypeShort4
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort4");
                    }
                }       

                
                public static string GridTypeShort6
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort6");
                    }
                }       

                
                public static string GridTypeShort64
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort64");
                    }
                }       

                
                public static string GridTypeShort7
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort7");
                    }
                }       

                
                public static string GridTypeShort8
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort8");
                    }
                }       

                
                public static string GridTypeShort9
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort9");
                    }
                }       

                
                /// <summary>
                /// GridType2 and GridType24, with their short forms after them, are declared after
                /// the first run of short forms; their place in the file does not change how they
                /// are looked up.
                /// </summary>
                public static string GridType2
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType2");
                    }
                }       

                
                public static string GridType24
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType24");
                    }
                }       

                
                public static string GridTypeShort2
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort2");
                    }
                }       

                
                public static string GridTypeShort24
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort24");
                    }
                }       

                
                /// <summary>
                /// This key writes the separator as a lower-case x,
                /// Common.Config.GridTypes.GridType1x4, and GridTypeShort1x4 does the same.
                /// </summary>
                public static string GridType1x4
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType1x4");
                    }
                }       

                
                public static string GridType256
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType256");
                    }
                }       

                
                public static string GridTypeShort256
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort256");
                    }
                }       

                
                public static string GridTypeShort262
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort262");
                    }
                }       

                
                public static string GridType262
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType262");
                    }
                }       

                
                public static string GridTypeShort1x4
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort1x4");
                    }
                }       

                
                /// <summary>
                /// Here the long form uses an upper-case X, GridType2X4, while its short form,
                /// GridTypeShort2x4, uses a lower-case x. Each key must match its translation entry
                /// in exactly the case written.
                /// </summary>
                public static string GridType2X4
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType2X4");
                    }
                }       

                
                public static string GridTypeShort2x4
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort2x4");
                    }
                }       

                
                public static string GridTypeShort30
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort30");
                    }
                }       

                
                public static string GridType30
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType30");
                    }
                }       

                
                public static string GridType110
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType110");
                    }
                }       

                
                public static string GridTypeShort110
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort110");
                    }
                }       

                
                /// <summary>
                /// Both forms of this layout use an upper-case X in the key: GridType12X11 and
                /// GridTypeShort12X11.
                /// </summary>
                public static string GridType12X11
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType12X11");
                    }
                }       

                
                public static string GridTypeShort12X11
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort12X11");
                    }
                }       

                
                public static string GridType17
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType17");
                    }
                }       

                
                public static string GridTypeShort17
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort17");
                    }
                }       

                
                /// <summary>
                /// From here on the short form often comes before the long one, as with
                /// GridTypeShort3 before GridType3. The order does not matter to lookups.
                /// </summary>
                public static string GridTypeShort3
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort3");
                    }
                }       

                
                public static string GridTypeShort42
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort42");
                    }
                }       

                
                public static string GridTypeShort49
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort49");
                    }
                }       

                
                public static string GridTypeShort56
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort56");
                    }
                }       

                
                public static string GridType3
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType3");
                    }
                }       

                
                public static string GridType42
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType42");
                    }
                }       

                
                public static string GridType49
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType49");
                    }
                }       

                
                public static string GridType56
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType56");
                    }
                }       

                
                public static string GridTypeShort81
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort81");
                    }
                }       

                
                public static string GridType81
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType81");
                    }
                }       

                
                /// <summary>
                /// The larger layouts, 150 to 240, follow the same short and long pattern, with
                /// every key under Common.Config.GridTypes.
                /// </summary>
                public static string GridTypeShort150
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort150");
                    }
                }       

                
                public static string GridType150
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType150");
                    }
                }       

                
                public static string GridTypeShort168
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort168");
                    }
                }       

                
                public static string GridType168
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType168");
                    }
                }       

                
                public static string GridTypeShort182
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort182");
                    }
                }       

                
                public static string GridType182
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType182");
                    }
                }       

                
                public static string GridTypeShort204
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort204");
                    }
                }       

                
                public static string GridType204
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType204");
                    }
                }       

                
                public static string GridTypeShort224
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort224");
                    }
                }       

                
                public static string GridType224
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType224");
                    }
                }       

                
                public static string GridTypeShort240
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridTypeShort240");
                    }
                }       

                
                public static string GridType240
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.GridTypes.GridType240");
                    }
                }       

            }

            /// <summary>
            /// The rotation mode names and the default zone name have keys under
            /// Common.Config.SecChannel. Each rotation text is its own entry, and nothing here ties
            /// it to a rotation value.
            /// </summary>
            public static class SecChannel
            {
                public static string DefaultZoneName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.SecChannel.DefaultZoneName");
                    }
                }       

                
                /// <summary>
                /// The 180-degree, 90-degree anticlockwise, 90-degree clockwise and no-rotation
                /// texts are four independent lookups.
                /// </summary>
                public static string RotationModeBy180Degree
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.SecChannel.RotationModeBy180Degree");
                    }
                }       

                
                public static string RotationModeBy90AntiClockwiseDegree
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.SecChannel.RotationModeBy90AntiClockwiseDegree");
                    }
                }       

                
                public static string RotationModeBy90ClockwiseDegree
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.SecChannel.RotationModeBy90ClockwiseDegree");
                    }
                }       

                
                public static string RotationModeNone
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Config.SecChannel.RotationModeNone");
                    }
                }       

            }

        }

        /// <summary>
        /// The joystick action names all sit under Common.JoystickDefinitions.; most property names
        /// end in JoystickAction, and that suffix is part of each key.
        /// </summary>
        public static class JoystickDefinitions
        {
            public static string MoveUpJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.MoveUpJoystickAction");
                }
            }       

            
            public static string MoveDownJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.MoveDownJoystickAction");
                }
            }       

            
            public static string MoveLeftJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.MoveLeftJoystickAction");
                }
            }       

            
            public static string MoveRightJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.MoveRightJoystickAction");
                }
            }       

            
            /// <summary>
            /// The zoom and focus texts (in, out, far, near, auto) are separate entries. Binding
            /// them to joystick input happens elsewhere.
            /// </summary>
            public static string ZoomInJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ZoomInJoystickAction");
                }
            }       

            
            public static string ZoomOutJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ZoomOutJoystickAction");
                }
            }       

            
            public static string FocusFarJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.FocusFarJoystickAction");
                }
            }       

            
            public static string FocusNearJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.FocusNearJoystickAction");
                }
            }       

            
            public static string AutoFocusJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.AutoFocusJoystickAction");
                }
            }       

            
            public static string PresetJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.PresetJoystickAction");
                }
            }       

            
            public static string SetTourJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.SetTourJoystickAction");
                }
            }       

            
            public static string SecMapSwitcherJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.SecMapSwitcherJoystickAction");
                }
            }       

            
            public static string SwitchChannelModeJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.SwitchChannelModeJoystickAction");
                }
            }       

            
            public static string SwitchModeJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.SwitchModeJoystickAction");
                }
            }       

            
            public static string UserAlarmJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.UserAlarmJoystickAction");
                }
            }       

            
            public static string SwitchManualRecordJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.SwitchManualRecordJoystickAction");
                }
            }       

            
            public static string PlayArchiveForwardJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.PlayArchiveForwardJoystickAction");
                }
            }       

            
            public static string PlayArchiveBackwardJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.PlayArchiveBackwardJoystickAction");
                }
            }       

            
            public static string ArchiveNextFrameJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ArchiveNextFrameJoystickAction");
                }
            }       

            
            public static string ArchivePrevFrameJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ArchivePrevFrameJoystickAction");
                }
            }       

            
            public static string FullscreenModeJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.FullscreenModeJoystickAction");
                }
            }       

            
            /// <summary>
            /// The four channel-selection directions, left, up, right and down, use four keys that
            /// differ only in the direction word.
            /// </summary>
            public static string ChangeChannelSelectionLeftJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ChangeChannelSelectionLeftJoystickAction");
                }
            }       

            
            public static string ChangeChannelSelectionUpJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ChangeChannelSelectionUpJoystickAction");
                }
            }       

            
            public static string ChangeChannelSelectionRightJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ChangeChannelSelectionRightJoystickAction");
                }
            }       

            
            public static string ChangeChannelSelectionDownJoystickAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ChangeChannelSelectionDownJoystickAction");
                }
            }       

            
            /// <summary>
            /// Unlike its neighbours, this name has no Joystick part, and its key follows the name
            /// exactly: Common.JoystickDefinitions.ArchiveStartStopAction.
            /// </summary>
            public static string ArchiveStartStopAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.JoystickDefinitions.ArchiveStartStopAction");
                }
            }       

        }

        /// <summary>
        /// LogError is the only member here and reads Common.McLogger.LogError; it returns text and
        /// writes no log itself.
        /// </summary>
        public static class McLogger
        {
            public static string LogError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.McLogger.LogError");
                }
            }       

        }

        /// <summary>
        /// RealTimeFrameProviding holds two nested classes and no properties of its own, so all its
        /// keys carry at least one more segment after Common.RealTimeFrameProviding.
        /// </summary>
        public static class RealTimeFrameProviding
        {
            public static class RealTimeFrameReceiver
            {
                /// <summary>
                /// The main and alternative stream names here use different keys from the stream
                /// type names in SDK, so the same words shown in the two places are translated
                /// separately.
                /// </summary>
                public static string StreamAlternative
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.RealTimeFrameReceiver.StreamAlternative");
                    }
                }       

                
                public static string StreamMain
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.RealTimeFrameReceiver.StreamMain");
                    }
                }       

                
                /// <summary>
                /// The motion, sound and video stream type texts are three entries; nothing here
                /// chooses between them.
                /// </summary>
                public static string StreamTypeMotion
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.RealTimeFrameReceiver.StreamTypeMotion");
                    }
                }       

                
                public static string StreamTypeSound
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.RealTimeFrameReceiver.StreamTypeSound");
                    }
                }       

                
                public static string StreamTypeVideo
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.RealTimeFrameReceiver.StreamTypeVideo");
                    }
                }       

            }

            /// <summary>
            /// SystemEventClasses has only the nested ExternalEvent class, which gives the deepest
            /// keys in the file. For example, EventCode reads
            /// Common.RealTimeFrameProviding.SystemEventClasses.ExternalEvent.EventCode.
            /// </summary>
            public static class SystemEventClasses
            {
                public static class ExternalEvent
                {
                    /// <summary>
                    /// The five external-event field labels (event name, system name, information,
                    /// description, event code) are independent lookups that share one key prefix.
                    /// </summary>
                    public static string ExternalEventName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.SystemEventClasses.ExternalEvent.ExternalEventName");
                        }
                    }       

                    
                    public static string SystemName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.SystemEventClasses.ExternalEvent.SystemName");
                        }
                    }       

                    
                    public static string Information
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.SystemEventClasses.ExternalEvent.Information");
                        }
                    }       

                    
                    public static string Description
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.SystemEventClasses.ExternalEvent.Description");
                        }
                    }       

                    
                    public static string EventCode
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Common.RealTimeFrameProviding.SystemEventClasses.ExternalEvent.EventCode");
                        }
                    }       

                }

            }

        }

        /// <summary>
        /// The SDK column headers and stream type names are keyed under Common.SDK.; the main,
        /// alternative, second alternative and third alternative stream texts are four separate
        /// entries.
        /// </summary>
        public static class SDK
        {
            public static string AlarmColumn
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.AlarmColumn");
                }
            }       

            
            public static string ChannelColumn
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.ChannelColumn");
                }
            }       

            
            public static string CommentColumn
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.CommentColumn");
                }
            }       

            
            /// <summary>
            /// Only the column header text comes from here; formatting the event time shown under
            /// it is left to the caller.
            /// </summary>
            public static string EventTimeColumn
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.EventTimeColumn");
                }
            }       

            
            public static string StreamTypeAlternative
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.StreamTypeAlternative");
                }
            }       

            
            public static string StreamTypeMain
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.StreamTypeMain");
                }
            }       

            
            public static string StreamTypeSecondAlternative
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.StreamTypeSecondAlternative");
                }
            }       

            
            public static string StreamTypeThirdAlternative
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.SDK.StreamTypeThirdAlternative");
                }
            }       

        }

        /// <summary>
        /// Tracker has no properties of its own; AnalystResult and TrackerUtils below it give keys
        /// starting Common.Tracker.AnalystResult. and Common.Tracker.TrackerUtils.
        /// </summary>
        public static class Tracker
        {
            public static class AnalystResult
            {
                public static string TrackingAlert
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.AnalystResult.TrackingAlert");
                    }
                }       

            }

            /// <summary>
            /// The description, alert type and people-counting method texts are separate entries.
            /// Matching a tracker setting to its text happens outside this class.
            /// </summary>
            public static class TrackerUtils
            {
                public static string DescriptionLineIntersection
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionLineIntersection");
                    }
                }       

                
                public static string DescriptionMovingInZone
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionMovingInZone");
                    }
                }       

                
                public static string DescriptionLongTimeZoneMoving
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionLongTimeZoneMoving");
                    }
                }       

                
                public static string DescriptionStoppedObject
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionStoppedObject");
                    }
                }       

                
                public static string DescriptionPeopleCounting
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionPeopleCounting");
                    }
                }       

                
                /// <summary>
                /// DescriptionBothDirection, DescriptionDirectionOne and DescriptionDirectionSecond
                /// are three independent keys; the mixed naming (One, Second) is kept in the keys
                /// as written.
                /// </summary>
                public static string DescriptionBothDirection
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionBothDirection");
                    }
                }       

                
                public static string DescriptionDirectionOne
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionDirectionOne");
                    }
                }       

                
                public static string DescriptionDirectionSecond
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.DescriptionDirectionSecond");
                    }
                }       

                
                public static string AlertTypeLineIntersection
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.AlertTypeLineIntersection");
                    }
                }       

                
                public static string AlertTypePeopleCounting
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.AlertTypePeopleCounting");
                    }
                }       

                
                public static string AlertTypeZone
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.AlertTypeZone");
                    }
                }       

                
                public static string PeopleCountingTracking
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.PeopleCountingTracking");
                    }
                }       

                
                /// <summary>
                /// The optical flow method text and its variant with the CV suffix are different
                /// keys, so each can be worded on its own.
                /// </summary>
                public static string PeopleCountingOpticalFlow
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.PeopleCountingOpticalFlow");
                    }
                }       

                
                public static string PeopleCountingOpticalFlowCV
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.Tracker.TrackerUtils.PeopleCountingOpticalFlowCV");
                    }
                }       

            }

        }

        /// <summary>
        /// The certificate selector title and message are two keys under
        /// Common.ExportedFilesSigning.; they return text only and select no certificate.
        /// </summary>
        public static class ExportedFilesSigning
        {
            public static string CertificateSelectorTitle
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.ExportedFilesSigning.CertificateSelectorTitle");
                }
            }       

            
            public static string CertificateSelectorMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Common.ExportedFilesSigning.CertificateSelectorMessage");
                }
            }       

        }

        /// <summary>
        /// Holds only FileSignatureStatus, so each key here starts
        /// Common.DigitalSignature.FileSignatureStatus.
        /// </summary>
        public static class DigitalSignature
        {
            public static class FileSignatureStatus
            {
                /// <summary>
                /// Each signature status text (data file not found, valid, invalid hash, untrusted
                /// certificate, corrupted signature) is its own property. Code that turns a status
                /// value into text must choose the matching property, because no mapping is done
                /// here.
                /// </summary>
                public static string DataFileNotFound
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.DigitalSignature.FileSignatureStatus.DataFileNotFound");
                    }
                }       

                
                public static string Valid
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.DigitalSignature.FileSignatureStatus.Valid");
                    }
                }       

                
                public static string InvalidHash
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.DigitalSignature.FileSignatureStatus.InvalidHash");
                    }
                }       

                
                public static string UntrustedCertificate
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.DigitalSignature.FileSignatureStatus.UntrustedCertificate");
                    }
                }       

                
                public static string CorruptedSignature
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Common.DigitalSignature.FileSignatureStatus.CorruptedSignature");
                    }
                }       

            }

        }
        #endregion

        #endregion
    }
}
