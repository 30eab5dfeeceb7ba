/*
 * Exposes read-only string properties whose getters each call
 * LocalizationManager.Instance.Translate with a fixed dotted key on every read, keeping nothing
 * between reads. Properties directly on UnifiedLog use the prefix UnifiedLog., and those in the
 * nested EventDescriptions class use UnifiedLog.EventDescriptions., so each key is the class path
 * plus the property name. Many entries come in pairs, a name on the outer class and a description
 * in the nested one; these are separate keys whose texts change independently. No call order or
 * shared state is involved.
 */
namespace Localization.Strings
{
    /// <summary>
    /// Unlike ConfigStorage, this class holds properties directly as well as the nested
    /// EventDescriptions group.
    /// </summary>
    public static class UnifiedLog
    {

        /// <summary>
        /// Looked up as UnifiedLog.ExternalEventInitiatorName; the five initiator-name keys here
        /// end in EventInitiatorName.
        /// </summary>
        public static string ExternalEventInitiatorName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.ExternalEventInitiatorName"); }
        }

        /// <summary>
        /// Scenary is spelled as it stands in both the property and the key, so this key differs
        /// from EventDescriptions.ScenarioEventInitiatorDescription in more than its prefix.
        /// </summary>
        public static string ScenaryEventInitiatorName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.ScenaryEventInitiatorName"); }
        }

        /// <summary>
        /// Its description counterpart is EventDescriptions.SchedulerEventInitiatorDescription, a
        /// separate key.
        /// </summary>
        public static string SchedulerEventInitiatorName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.SchedulerEventInitiatorName"); }
        }

        /// <summary>
        /// Pairs by name with EventDescriptions.UserInitiatorDescription, though the two keys have
        /// different shapes and are looked up separately.
        /// </summary>
        public static string UserEventInitiatorName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.UserEventInitiatorName"); }
        }

        /// <summary>
        /// SystemEventInitiatorName has no matching key in EventDescriptions.
        /// </summary>
        public static string SystemEventInitiatorName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.SystemEventInitiatorName"); }
        }

        /// <summary>
        /// InfoEventInfoTypeName, AlarmEventInfoTypeName and ErrorEventInfoTypeName form a set of
        /// three separate keys, each ending in EventInfoTypeName.
        /// </summary>
        public static string InfoEventInfoTypeName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.InfoEventInfoTypeName"); }
        }

        public static string AlarmEventInfoTypeName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.AlarmEventInfoTypeName"); }
        }

        public static string ErrorEventInfoTypeName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.ErrorEventInfoTypeName"); }
        }

        public static string UnfindedZoneName
        {
            // Used as it stands: the key is UnifiedLog.UnfindedZoneName.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.UnfindedZoneName"); }
        }

        public static string TimeHeader
        {
            // TimeHeader through InitiatorsHeader are five keys sharing the Header suffix; each is
            // fetched on its own read, so nothing here holds them together.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.TimeHeader"); }
        }

        public static string ChannelsHeader
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.ChannelsHeader"); }
        }

        public static string InfoTypesHeader
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.InfoTypesHeader"); }
        }

        public static string EventsHeader
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.EventsHeader"); }
        }

        public static string InitiatorsHeader
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.InitiatorsHeader"); }
        }

        public static string NewItemsToolTip
        {
            // The getter passes only the key, so it fills in no count of items itself.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.NewItemsToolTip"); }
        }

        public static string MotionStartEventName
        {
            // Pairs with EventDescriptions.MotionStartEventDescription; the name key is
            // UnifiedLog.MotionStartEventName and the description key is
            // UnifiedLog.EventDescriptions.MotionStartEventDescription.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.MotionStartEventName"); }
        }

        public static string MotionEndEventName
        {
            // Its description counterpart is EventDescriptions.MotionEndEventDescription.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.MotionEndEventName"); }
        }

        public static string DetectedProblemsWithFunctioningHddsEventName
        {
            // Its counterpart
            // EventDescriptions.DetectedProblemsWithFunctioningHddsEventDescription has the same
            // stem and a different suffix and prefix.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.DetectedProblemsWithFunctioningHddsEventName"); }
        }

        public static string LeaveVideowallControlEventName
        {
            // The four videowall name keys pair with four description keys in EventDescriptions;
            // those are declared in a different order, which does not matter because lookup is by
            // key text.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.LeaveVideowallControlEventName"); }
        }

        public static string LeaveVideowallConfigureEventName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.LeaveVideowallConfigureEventName"); }
        }

        public static string EnterVideowallControlEventName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.EnterVideowallControlEventName"); }
        }

        public static string EnterVideowallConfigureEventName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.EnterVideowallConfigureEventName"); }
        }

        public static string ChangeUserPasswordFromClientEvent
        {
            // The matching description property drops the Event suffix: its key is
            // UnifiedLog.EventDescriptions.ChangeUserPasswordFromClient, while this one is
            // UnifiedLog.ChangeUserPasswordFromClientEvent.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.ChangeUserPasswordFromClientEvent"); }
        }

        public static string SslCertificateWasResetEventName
        {
            // The four Ssl name keys pair with four Ssl description keys further down, each pair
            // sharing the stem before Name or Description.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.SslCertificateWasResetEventName"); }
        }

        public static string SslCertificateChangedEventName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.SslCertificateChangedEventName"); }
        }

        public static string SslCertificateExpiredEventName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.SslCertificateExpiredEventName"); }
        }

        public static string AcceptedSslCertificateEventName
        {
            get { return LocalizationManager.Instance.Translate("UnifiedLog.AcceptedSslCertificateEventName"); }
        }

        public static string HttpRequestEvent
        {
            // Ends in Event rather than EventName; its counterpart is
            // EventDescriptions.HttpRequestDescription.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.HttpRequestEvent"); }
        }

        public static string ReservingStartedEventName
        {
            // Its description counterpart is named ReservingStarted without any suffix, so the two
            // keys are UnifiedLog.ReservingStartedEventName and
            // UnifiedLog.EventDescriptions.ReservingStarted.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.ReservingStartedEventName"); }
        }

        public static string ReservingStoppedEventName
        {
            // Pairs in the same way with EventDescriptions.ReservingStopped.
            get { return LocalizationManager.Instance.Translate("UnifiedLog.ReservingStoppedEventName"); }
        }

        /// <summary>
        /// Every key in this group begins with UnifiedLog.EventDescriptions., even for properties
        /// whose names do not end in Description.
        /// </summary>
        public static class EventDescriptions
        {
            public static string AcceptedAlarmDescription
            {
                // AcceptedAlarmDescription, LostAlarmDescription and NewAlarmDescription form a
                // set of three, with a matching set for user scenarios near the end of this class.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.AcceptedAlarmDescription"); }
            }

            public static string ArchiveExportDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ArchiveExportDescription"); }
            }

            public static string ArchiveMarkDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ArchiveMarkDescription"); }
            }

            public static string ArchiveWriteSpeedDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ArchiveWriteSpeedDescription"); }
            }

            public static string AuthorizationDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.AuthorizationDescription"); }
            }

            public static string CmdUpBarrierAutomaticDescription
            {
                // The four barrier keys combine Up or Down with Automatic or Manual; each
                // combination is its own key, so there are four entries and no shared one.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.CmdUpBarrierAutomaticDescription"); }
            }

            public static string CmdUpBarrierManualDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.CmdUpBarrierManualDescription"); }
            }

            public static string CmdDownBarrierAutomaticDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.CmdDownBarrierAutomaticDescription"); }
            }

            public static string CmdDownBarrierManualDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.CmdDownBarrierManualDescription"); }
            }

            public static string CommonConfigApplyDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.CommonConfigApplyDescription"); }
            }

            public static string DeviceContiniousNoConnectionDescription
            {
                // Used as it stands; the key is
                // UnifiedLog.EventDescriptions.DeviceContiniousNoConnectionDescription.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.DeviceContiniousNoConnectionDescription"); }
            }

            public static string DeviceDoorphoneCallDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.DeviceDoorphoneCallDescription"); }
            }

            public static string DeviceEstablishedDataConnectionDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.DeviceEstablishedDataConnectionDescription"); }
            }

            public static string DeviceInputSignalLevelChangedDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.DeviceInputSignalLevelChangedDescription"); }
            }

            /// <summary>
            /// DeviceNoDataConnectionDescription and DeviceEstablishedDataConnectionDescription
            /// above are two separate keys.
            /// </summary>
            public static string DeviceNoDataConnectionDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.DeviceNoDataConnectionDescription"); }
            }

            public static string DisableRecordDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.DisableRecordDescription"); }
            }

            /// <summary>
            /// EnableRecordDescription and the Hours, Minutes and Seconds variants below are four
            /// separate keys; the getter passes no duration, so it inserts no number itself.
            /// </summary>
            public static string EnableRecordDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnableRecordDescription"); }
            }

            public static string EnableRecordHoursDescription
            {
                // One key per time unit, so the hours, minutes and seconds texts are each fetched
                // on their own.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnableRecordHoursDescription"); }
            }

            public static string EnableRecordMinutesDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnableRecordMinutesDescription"); }
            }

            public static string EnableRecordSecondsDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnableRecordSecondsDescription"); }
            }

            public static string EnterArchiveDeviceDescription
            {
                // EnterArchiveDeviceDescription and EnterArchiveDescription below differ only by
                // Device and are separate keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterArchiveDeviceDescription"); }
            }

            public static string EnterArchiveDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterArchiveDescription"); }
            }

            public static string EnterClientGridDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterClientGridDescription"); }
            }

            public static string EnterClientMapAutomaticDescription
            {
                // The Automatic variant is a separate key from EnterClientMapDescription below.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterClientMapAutomaticDescription"); }
            }

            public static string EnterClientMapDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterClientMapDescription"); }
            }

            public static string EnterMultipictureModeDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterMultipictureModeDescription"); }
            }

            public static string EnterRealtimeDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterRealtimeDescription"); }
            }

            public static string ExternalAlarmEndDescription
            {
                // ExternalAlarmEndDescription and ExternalAlarmStartDescription are independent
                // keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ExternalAlarmEndDescription"); }
            }

            public static string ExternalAlarmStartDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ExternalAlarmStartDescription"); }
            }

            public static string FaceDetectedNotifyDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.FaceDetectedNotifyDescription"); }
            }

            public static string InteractiveSearchDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.InteractiveSearchDescription"); }
            }

            public static string LostAlarmDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.LostAlarmDescription"); }
            }

            public static string NewAlarmDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.NewAlarmDescription"); }
            }

            public static string OrionRecognizedDescription
            {
                // Used as it stands; PlateRecognizedDescription below is a separate key.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.OrionRecognizedDescription"); }
            }

            public static string PauseDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.PauseDescription"); }
            }

            public static string PlateRecognizedDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.PlateRecognizedDescription"); }
            }

            public static string ReLoginDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ReLoginDescription"); }
            }

            public static string RunExternalApplicationDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.RunExternalApplicationDescription"); }
            }

            public static string RunWasherDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.RunWasherDescription"); }
            }

            public static string SaveFrameDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SaveFrameDescription"); }
            }

            public static string ScenarioEventInitiatorDescription
            {
                // Spelled Scenario here, while the outer property ScenaryEventInitiatorName uses
                // Scenary; the two keys do not share that stem.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ScenarioEventInitiatorDescription"); }
            }

            public static string SchedulerEventInitiatorDescription
            {
                // Counterpart of the outer SchedulerEventInitiatorName.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SchedulerEventInitiatorDescription"); }
            }

            public static string SendEmailEventDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SendEmailEventDescription"); }
            }

            public static string SendSmsDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SendSmsDescription"); }
            }

            public static string ServerConfigApplyDescription
            {
                // ServerConfigApplyDescription and CommonConfigApplyDescription above are separate
                // keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ServerConfigApplyDescription"); }
            }

            public static string ServerStartedDescription
            {
                // ServerStartedDescription and ServerStoppingDescription are independent keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ServerStartedDescription"); }
            }

            public static string ServerStoppingDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ServerStoppingDescription"); }
            }

            public static string SetAutoFocusDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SetAutoFocusDescription"); }
            }

            public static string SetCameraOutputDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SetCameraOutputDescription"); }
            }

            public static string SetCameraPresetInternalDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SetCameraPresetInternalDescription"); }
            }

            public static string UserAlarmDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.UserAlarmDescription"); }
            }

            public static string UserGroupChangedRightsDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.UserGroupChangedRightsDescription"); }
            }

            public static string UserInitiatorDescription
            {
                // UserInitiatorDescription, UserInitiatorAdditionalDescription and
                // UserInitiatorShortAdditionalDescription further down are three separate keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.UserInitiatorDescription"); }
            }

            public static string UserInitiatorAdditionalDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.UserInitiatorAdditionalDescription"); }
            }

            public static string CloseClientDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.CloseClientDescription"); }
            }

            public static string ArchiveSubSystemDescription
            {
                // ArchiveSubSystemDescription and CoreSubSystemDescription form a pair of separate
                // keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ArchiveSubSystemDescription"); }
            }

            public static string CoreSubSystemDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.CoreSubSystemDescription"); }
            }

            public static string EnterExpertModeDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterExpertModeDescription"); }
            }

            public static string EnterPlanWindowDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterPlanWindowDescription"); }
            }

            public static string EnterUnifiedLogDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterUnifiedLogDescription"); }
            }

            public static string AutomaticDisableRecordTaskName
            {
                // Ends in TaskName but still lives in this group, so its key is
                // UnifiedLog.EventDescriptions.AutomaticDisableRecordTaskName.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.AutomaticDisableRecordTaskName"); }
            }

            public static string ClientMonitorDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ClientMonitorDescription"); }
            }

            public static string GoHomePtzDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.GoHomePtzDescription"); }
            }

            public static string Intercept
            {
                // Has no Description suffix; the key is UnifiedLog.EventDescriptions.Intercept.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.Intercept"); }
            }

            public static string AnalogCameraDisconnectedDescription
            {
                // Its connected counterpart, AnalogCameraConnectedDescription, is declared further
                // down under its own key.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.AnalogCameraDisconnectedDescription"); }
            }

            public static string MotionStartEventDescription
            {
                // Description half of the pair whose name half is the outer MotionStartEventName.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.MotionStartEventDescription"); }
            }

            public static string MotionEndEventDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.MotionEndEventDescription"); }
            }

            public static string DetectedProblemsWithFunctioningHddsEventDescription
            {
                // Description half of the outer DetectedProblemsWithFunctioningHddsEventName.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.DetectedProblemsWithFunctioningHddsEventDescription"); }
            }

            public static string AnalogCameraConnectedDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.AnalogCameraConnectedDescription"); }
            }

            public static string LeaveVideowallControlDescription
            {
                // Description keys for the videowall entries end in Description, while their outer
                // name keys end in EventName.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.LeaveVideowallControlDescription"); }
            }

            public static string LeaveVideowallConfigureDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.LeaveVideowallConfigureDescription"); }
            }

            public static string EnterVideowallConfigureDescription
            {
                // Declared before the Control variant, in the reverse of the outer class's order;
                // lookup by key makes the order irrelevant.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterVideowallConfigureDescription"); }
            }

            public static string EnterVideowallControlDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.EnterVideowallControlDescription"); }
            }

            public static string ChangeUserPasswordFromClient
            {
                // Its key omits the Event suffix that the outer ChangeUserPasswordFromClientEvent
                // key carries.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ChangeUserPasswordFromClient"); }
            }

            public static string WatchdogNotRespondEventDescription
            {
                // The two watchdog description keys have no name counterparts on the outer class.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.WatchdogNotRespondEventDescription"); }
            }

            public static string WatchdogResetInvokedEventDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.WatchdogResetInvokedEventDescription"); }
            }

            public static string SslCertificateWasResetDescription
            {
                // Description half of the outer SslCertificateWasResetEventName.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SslCertificateWasResetDescription"); }
            }

            public static string SslCertificateChangedDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SslCertificateChangedDescription"); }
            }

            public static string UserInitiatorShortAdditionalDescription
            {
                // Declared among the Ssl entries but belongs to the UserInitiator set of three
                // keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.UserInitiatorShortAdditionalDescription"); }
            }

            public static string SslCertificateExpiredDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.SslCertificateExpiredDescription"); }
            }

            public static string AcceptedSslCertificateDescription
            {
                // Description half of the outer AcceptedSslCertificateEventName.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.AcceptedSslCertificateDescription"); }
            }

            public static string HttpRequestDescription
            {
                // Description half of the outer HttpRequestEvent.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.HttpRequestDescription"); }
            }

            public static string UserScenarioDescription
            {
                // UserScenarioDescription and UserScenarioEventInitiatorDescription below are
                // separate keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.UserScenarioDescription"); }
            }

            public static string UserScenarioEventInitiatorDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.UserScenarioEventInitiatorDescription"); }
            }

            public static string NewUserScenariosAlarmDescription
            {
                // New, Lost and Accepted user-scenario alarm keys mirror NewAlarmDescription,
                // LostAlarmDescription and AcceptedAlarmDescription but are separate entries.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.NewUserScenariosAlarmDescription"); }
            }

            public static string LostUserScenariosAlarmDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.LostUserScenariosAlarmDescription"); }
            }

            public static string AcceptedUserScenariosAlarmDescription
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.AcceptedUserScenariosAlarmDescription"); }
            }

            public static string FrameSavedFromCellEventDescription
            {
                // FrameSavedFromCellEventDescription and SaveFrameDescription are separate keys.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.FrameSavedFromCellEventDescription"); }
            }

            public static string ReservingStopped
            {
                // Has no suffix, unlike the outer ReservingStoppedEventName it pairs with.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ReservingStopped"); }
            }

            public static string ReservingStarted
            {
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ReservingStarted"); }
            }

            public static string ServerNotRespondingReservingReason
            {
                // ServerNotRespondingReservingReason and ArchiveProblemReservingReason below are
                // two keys ending in ReservingReason.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ServerNotRespondingReservingReason"); }
            }

            public static string ArchiveProblemReservingReason
            {
                // The last key in this file,
                // UnifiedLog.EventDescriptions.ArchiveProblemReservingReason.
                get { return LocalizationManager.Instance.Translate("UnifiedLog.EventDescriptions.ArchiveProblemReservingReason"); }
            }
        }
    }
}
