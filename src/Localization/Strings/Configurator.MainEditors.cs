/*
 * Supplies the configurator's user-facing text as read-only static string properties, grouped in
 * nested static classes inside the Configurator class. Every getter passes one fixed dotted key to
 * LocalizationManager.Instance.Translate and returns whatever that call yields, so no text is
 * stored here and each read performs a new lookup. Each key is built as "Configurator.", then the
 * nested class name, then the property name, so the class nesting mirrors the key hierarchy in the
 * translation data. The properties share no state, take no arguments and can be read in any order.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        /// <summary>
        /// This group holds a single string. Its key prefix is
        /// "Configurator.ConfiguratorStartPage.", which contains the word Configurator twice
        /// because both the outer class name and the nested class name go into the key.
        /// </summary>
        public static class ConfiguratorStartPage
        {
            /// <summary>
            /// The value is fetched from Translate on every read, so a caller that copies it into a
            /// field keeps the text of whatever language was active at that moment and will not
            /// follow a later language switch.
            /// </summary>
            public static string OpenConfigDialogFilter
            {
                // The key is a literal string rather than one built with nameof. Renaming the
                // property leaves the key as it is, while editing the key string means the
                // matching entry in the translation data has to be renamed too, or the lookup will
                // no longer hit it.
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorStartPage.OpenConfigDialogFilter"); }
            }
        }

        public static partial class CommonConfigEditor
        {
            /// <summary>
            /// In this group the middle key segment is "CommonConfigEditor", so this property looks
            /// up "Configurator.CommonConfigEditor.ConfiguratorHelpTextBadArchive". If a property
            /// is moved to another nested class and its key string is left alone, the old key is
            /// still used: the literal decides which translation is found, not the class the
            /// property sits in.
            /// </summary>
            public static string ConfiguratorHelpTextBadArchive
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpTextBadArchive"); }
            }

            /// <summary>
            /// The header and the text that follow are two independent keys with two separate
            /// lookups. Nothing here ties them together, so if the active language changes between
            /// the two reads, the pair can come back in different languages.
            /// </summary>
            public static string ConfiguratorHelpHeaderNoCameras
            {
                // Key traced: outer "Configurator", group "CommonConfigEditor", member
                // "ConfiguratorHelpHeaderNoCameras", joined with dots.
                get { return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpHeaderNoCameras"); }
            }

            /// <summary>
            /// Pairs with the header above only by name. The code does not link the two keys, so
            /// each needs its own entry in the translation data.
            /// </summary>
            public static string ConfiguratorHelpTextNoCameras
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpTextNoCameras"); }
            }

            /// <summary>
            /// This text and the one below share the "ConfiguratorHelpButtonText" stem in their
            /// names and keys. Each is still a separate entry that is resolved on its own.
            /// </summary>
            public static string ConfiguratorHelpButtonTextAddCamera
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpButtonTextAddCamera"); }
            }

            /// <summary>
            /// Translate gets no arguments besides the key, so if the text needs any value filled
            /// in, the caller has to insert it after the getter returns.
            /// </summary>
            public static string ConfiguratorHelpButtonTextSaveChanges
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpButtonTextSaveChanges"); }
            }

            /// <summary>
            /// Off and On are the shortest keys in this group. What they return depends entirely on
            /// the translation data, so code that compares the result to the literal "On" or "Off"
            /// will only match in a language whose entry happens to be those exact words.
            /// </summary>
            public static string Off
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.Off"); }
            }

            /// <summary>
            /// Like Off, this is resolved again on every read. A caller that needs the on and off
            /// texts to be the same language should read both at the same point in time.
            /// </summary>
            public static string On
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.On"); }
            }
        }

        /// <summary>
        /// This is the largest group. All its keys start with "Configurator.GeneralEditor.", and
        /// its members are not sorted by name. A new entry can go anywhere in the class, but its
        /// key must carry this prefix and end in the exact property name for the pattern to hold.
        /// </summary>
        public static class GeneralEditor
        {
            /// <summary>
            /// Key traced: "Configurator" + "." + "GeneralEditor" + "." + "ActionConditionError"
            /// gives "Configurator.GeneralEditor.ActionConditionError", the one string passed to
            /// Translate.
            /// </summary>
            public static string ActionConditionError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ActionConditionError"); }
            }

            public static string ChannelRecordingSettingsError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChannelRecordingSettingsError"); }
            }

            /// <summary>
            /// The getter supplies no count or limit value to Translate, so any number shown with
            /// this text has to be added by the code that uses the result.
            /// </summary>
            public static string ChannelsCountLimit
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChannelsCountLimit"); }
            }

            public static string ChannelServersSettingsError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChannelServersSettingsError"); }
            }

            /// <summary>
            /// The key repeats the property name exactly, including the run-together "Wasnt"
            /// spelling. The entry in the translation data has to match that spelling character for
            /// character.
            /// </summary>
            public static string ConfigWasntAppliedEarly
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ConfigWasntAppliedEarly"); }
            }

            /// <summary>
            /// From here on, several members share a stem with only the last word changed
            /// (EmptyGroupNameFound, EmptyReplicationServer, EmptyTemplateError and so on). Each
            /// one is a distinct key, so a translation added for one never covers another.
            /// </summary>
            public static string EmptyGroupNameFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EmptyGroupNameFound"); }
            }

            public static string EmptyReplicationServer
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EmptyReplicationServer"); }
            }

            public static string EmptyTemplateError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EmptyTemplateError"); }
            }

            /// <summary>
            /// The name differs from EmptyTemplateError above only in its last two words. The two
            /// keys are different strings and resolve independently.
            /// </summary>
            public static string EmptyTemplateNameFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EmptyTemplateNameFound"); }
            }

            public static string EmptyTourNameError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EmptyTourNameError"); }
            }

            public static string EmptyUsernameFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EmptyUsernameFound"); }
            }

            /// <summary>
            /// This entry and WarningMessageStart further down are separate lookups. Nothing here
            /// joins them to other texts; any joining happens wherever the results are used.
            /// </summary>
            public static string ErrorMessageStart
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ErrorMessageStart"); }
            }

            /// <summary>
            /// This key and IncorrectUsername are looked up separately, each under its own full
            /// "Configurator.GeneralEditor." key.
            /// </summary>
            public static string IncorrectGroupName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.IncorrectGroupName"); }
            }

            /// <summary>
            /// The key ends in "IncorrectTourPresetNum", using the abbreviated "Num" exactly as the
            /// property name has it.
            /// </summary>
            public static string IncorrectTourPresetNum
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.IncorrectTourPresetNum"); }
            }

            public static string IncorrectTourStayingInterval
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.IncorrectTourStayingInterval"); }
            }

            public static string IncorrectUsername
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.IncorrectUsername"); }
            }

            /// <summary>
            /// This name and its key use the spelling "Licence", while later members such as
            /// MaxCameraBuiltInAnalystChannelsLicenseError use "License". Each key copies its own
            /// property's spelling, so a search of the translation data for one spelling will miss
            /// the other.
            /// </summary>
            public static string LicenceParamsError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.LicenceParamsError"); }
            }

            public static string LicenceServerLimitsError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.LicenceServerLimitsError"); }
            }

            /// <summary>
            /// This entry and MainServerTimeSynchronization further down share a prefix but are
            /// separate keys: "...MainServerTimeSyncFailed" and "...MainServerTimeSynchronization".
            /// </summary>
            public static string MainServerTimeSyncFailed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MainServerTimeSyncFailed"); }
            }

            /// <summary>
            /// This opens a run of members shaped "Max...ChannelsLicenceError". Each one has its
            /// own key, and the getter passes no limit value to Translate.
            /// </summary>
            public static string MaxCamerasLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxCamerasLicenceError"); }
            }

            public static string MaxFaceDetectorChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxFaceDetectorChannelsLicenceError"); }
            }

            public static string MaxInteractiveSearchChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxInteractiveSearchChannelsLicenceError"); }
            }

            public static string MaxPTZChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxPTZChannelsLicenceError"); }
            }

            public static string MaxSoundChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxSoundChannelsLicenceError"); }
            }

            /// <summary>
            /// Like every getter in this group, reading it only performs a lookup. It does not
            /// check or change anything in the configuration.
            /// </summary>
            public static string NobodyCanChangeConfig
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.NobodyCanChangeConfig"); }
            }

            public static string ReplicationBindingErrors
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ReplicationBindingErrors"); }
            }

            /// <summary>
            /// Both this and ConfiguratorStartPage.OpenConfigDialogFilter end in "DialogFilter",
            /// but they sit under different groups and so resolve different keys. Whatever format
            /// the caller needs is set by the translation entry, not by this code.
            /// </summary>
            public static string SaveCommonConfigDialogFilter
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.SaveCommonConfigDialogFilter"); }
            }

            /// <summary>
            /// A message text and its title, resolved as two separate keys. If the language changes
            /// between reading them, they can disagree.
            /// </summary>
            public static string SavingCommonConfigError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.SavingCommonConfigError"); }
            }

            public static string SavingCommonConfigErrorTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.SavingCommonConfigErrorTitle"); }
            }

            /// <summary>
            /// The key keeps the property's spelling "Unbinded", so the translation entry must use
            /// that same spelling.
            /// </summary>
            public static string UnbindedChannelFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UnbindedChannelFound"); }
            }

            /// <summary>
            /// The key copies the property name exactly, spelled "Uncofigured". If the spelling is
            /// changed in one place but not the other, the lookup will stop matching the
            /// translation entry.
            /// </summary>
            public static string UncofiguredTourFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UncofiguredTourFound"); }
            }

            public static string UnconfiguredActionError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UnconfiguredActionError"); }
            }

            /// <summary>
            /// The "Uncorrect" stem here and in UncorrectChannelName is carried into both keys
            /// unchanged.
            /// </summary>
            public static string UncorrectConfiguredChannel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UncorrectConfiguredChannel"); }
            }

            public static string UserWithoutGroupFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UserWithoutGroupFound"); }
            }

            public static string WarningMessageStart
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WarningMessageStart"); }
            }

            /// <summary>
            /// This entry and ZeroServersCount below are separate entries that share only their
            /// leading word.
            /// </summary>
            public static string ZeroChannelsCount
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ZeroChannelsCount"); }
            }

            public static string ZeroServersCount
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ZeroServersCount"); }
            }

            /// <summary>
            /// The keys for this entry and ChannelsWithEqualMulticastGroupFound differ only in
            /// their ending, "Addrs" against "MulticastGroup", and are resolved independently.
            /// </summary>
            public static string ChannelsWithEqualAddrsFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChannelsWithEqualAddrsFound"); }
            }

            public static string MaxPlateRecognitionChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxPlateRecognitionChannelsLicenceError"); }
            }

            /// <summary>
            /// The abbreviation "Cnt" is kept in the key. MaxPeopleCnt3DChannelsLicenceError
            /// further down is a different key that adds "3D".
            /// </summary>
            public static string MaxPeopleCntChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxPeopleCntChannelsLicenceError"); }
            }

            public static string MaxTrackingChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxTrackingChannelsLicenceError"); }
            }

            public static string MainServerTimeSynchronization
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MainServerTimeSynchronization"); }
            }

            public static string NoGroupsFoundError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.NoGroupsFoundError"); }
            }

            /// <summary>
            /// This entry and GroupsDuplicatesFound differ only in their first word. Each must have
            /// its own translation entry.
            /// </summary>
            public static string UsersDuplicatesFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UsersDuplicatesFound"); }
            }

            public static string GroupsDuplicatesFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.GroupsDuplicatesFound"); }
            }

            /// <summary>
            /// The key ends in "IncorrectConfiguredTrackerAndPcnt", using the short "Pcnt" form
            /// exactly as written in the name.
            /// </summary>
            public static string IncorrectConfiguredTrackerAndPcnt
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.IncorrectConfiguredTrackerAndPcnt"); }
            }

            /// <summary>
            /// Next to IncorrectConfiguredRegistratorChannel below, this is a separate key under
            /// the same prefix.
            /// </summary>
            public static string RegistratorChannelsError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.RegistratorChannelsError"); }
            }

            public static string IncorrectConfiguredRegistratorChannel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.IncorrectConfiguredRegistratorChannel"); }
            }

            public static string NoAltStreams
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.NoAltStreams"); }
            }

            /// <summary>
            /// WrongAnalyseAltStream and WrongAnalyseMainStream differ only in "Alt" against
            /// "Main". Mixing up the two properties at a call site would show the other message,
            /// because nothing else tells them apart.
            /// </summary>
            public static string WrongAnalyseAltStream
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WrongAnalyseAltStream"); }
            }

            public static string WrongAnalyseMainStream
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WrongAnalyseMainStream"); }
            }

            /// <summary>
            /// Unlike the "...LicenceError" members, this name and its key carry no suffix after
            /// "Channels". Its key is just "Configurator.GeneralEditor.MaxCrowdCountingChannels".
            /// </summary>
            public static string MaxCrowdCountingChannels
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxCrowdCountingChannels"); }
            }

            public static string CrowdCounterNoPerspective
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.CrowdCounterNoPerspective"); }
            }

            public static string UncorrectChannelName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UncorrectChannelName"); }
            }

            /// <summary>
            /// Reading this returns text only. Whether it is shown as a warning or an error is
            /// decided by the caller, not here.
            /// </summary>
            public static string RotationWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.RotationWarning"); }
            }

            public static string MaxHeatMapChannels
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxHeatMapChannels"); }
            }

            public static string ChannelsWithEqualMulticastGroupFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChannelsWithEqualMulticastGroupFound"); }
            }

            public static string WrongMulticastGroup
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WrongMulticastGroup"); }
            }

            /// <summary>
            /// PeopleCounterTrackingAndQueueCounterErrorMessage further down contains this whole
            /// name after a "PeopleCounter" prefix, but it is a different key. Each must be
            /// translated separately.
            /// </summary>
            public static string TrackingAndQueueCounterErrorMessage
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.TrackingAndQueueCounterErrorMessage"); }
            }

            public static string MaxQueueCounterChannels
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxQueueCounterChannels"); }
            }

            public static string MaxAbandonedObjectChannels
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxAbandonedObjectChannels"); }
            }

            public static string HeatMapAutoSaveError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.HeatMapAutoSaveError"); }
            }

            /// <summary>
            /// The "Max..." members from here on, such as MaxFireAndSmoke, MaxLoudSound and
            /// MaxFishEye, drop the "Channels" word from both name and key.
            /// </summary>
            public static string MaxReservedChannels
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxReservedChannels"); }
            }

            public static string MaxFireAndSmoke
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxFireAndSmoke"); }
            }

            public static string MaxPersonalControl
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxPersonalControl"); }
            }

            public static string MaxLoudSound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxLoudSound"); }
            }

            public static string MaxFishEye
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxFishEye"); }
            }

            /// <summary>
            /// This entry and DifferentLanguagesServersError below are separate lookups. The text
            /// returned follows the language active in LocalizationManager.Instance at the time of
            /// the read.
            /// </summary>
            public static string WrongLanguage
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WrongLanguage"); }
            }

            public static string DifferentLanguagesServersError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.DifferentLanguagesServersError"); }
            }

            /// <summary>
            /// The key is "Configurator.GeneralEditor.MaxLannoNia", copied from the property name
            /// with its capitalisation unchanged. Translation keys may be case-sensitive, so the
            /// entry should match it exactly.
            /// </summary>
            public static string MaxLannoNia
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxLannoNia"); }
            }

            /// <summary>
            /// This entry and LPRSettingsNotAssigned differ only by the word "Obligatory". They are
            /// two keys, not one message with a variant.
            /// </summary>
            public static string LPRObligatorySettingsNotAssigned
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.LPRObligatorySettingsNotAssigned"); }
            }

            public static string LPRSettingsNotAssigned
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.LPRSettingsNotAssigned"); }
            }

            public static string PeopleCountingUsingDeprecatedSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.PeopleCountingUsingDeprecatedSettings"); }
            }

            /// <summary>
            /// Reading this property only fetches text. It does not remove anything itself.
            /// </summary>
            public static string EmptyObjectsWillRemove
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EmptyObjectsWillRemove"); }
            }

            /// <summary>
            /// The only difference from DifferentStreamTypesAnalyzeFacesAndPlates below is the
            /// trailing "Error". The two are separate entries, so the caller picks which one to
            /// show by choosing the property.
            /// </summary>
            public static string DifferentStreamTypesAnalyzeFacesAndPlatesError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.DifferentStreamTypesAnalyzeFacesAndPlatesError"); }
            }

            public static string DifferentStreamTypesAnalyzeFacesAndPlates
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.DifferentStreamTypesAnalyzeFacesAndPlates"); }
            }

            /// <summary>
            /// The getter's body follows the same single-call pattern as all its neighbours: one
            /// Translate call with a literal key.
            /// </summary>
            public static string PriorityPtzWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.PriorityPtzWarning"); }
            }            

            public static string PeopleCounterTrackingAndQueueCounterErrorMessage
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.PeopleCounterTrackingAndQueueCounterErrorMessage"); }
            }
            
            /// <summary>
            /// The key keeps the run of capitals "PC3DML". PC3DNVRLicense below is a different key
            /// that changes only the letters after "PC3D".
            /// </summary>
            public static string PC3DMLLicense
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.PC3DMLLicense"); }
            }

            public static string ChannelsWithoutMulticastGroup
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChannelsWithoutMulticastGroup"); }
            }

            public static string PC3DNVRLicense
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.PC3DNVRLicense"); }
            }

            public static string MaxPeopleCnt3DChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxPeopleCnt3DChannelsLicenceError"); }
            }

            public static string MaxHardHatDetectionChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxHardHatDetectionChannelsLicenceError"); }
            }

            /// <summary>
            /// This is one of several short, general-purpose words (EntryType, SourceType,
            /// SourceName, Cameras and the ones after it) kept in this group under the same prefix.
            /// Their keys are still namespaced to GeneralEditor, so they do not clash with any
            /// similarly named entry in another group.
            /// </summary>
            public static string AndOthers
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.AndOthers"); }
            }

            public static string EntryType
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.EntryType"); }
            }

            public static string SourceType
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.SourceType"); }
            }

            public static string SourceName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.SourceName"); }
            }

            /// <summary>
            /// Key traced: "Configurator.GeneralEditor.Cameras". Any entry named "Cameras" under a
            /// different group would be a different key.
            /// </summary>
            public static string Cameras
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Cameras"); }
            }

            public static string License
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.License"); }
            }

            public static string Servers
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Servers"); }
            }

            public static string Users
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Users"); }
            }

            public static string Other
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Other"); }
            }

            public static string Description
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Description"); }
            }

            /// <summary>
            /// Error and Warning have short keys, separate from ErrorMessageStart and
            /// WarningMessageStart above. All four must exist in the translation data on their own.
            /// </summary>
            public static string Error
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Error"); }
            }

            public static string Warning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Warning"); }
            }

            /// <summary>
            /// This entry and ErrorsAndWarningsNotFound below are looked up one at a time. Reading
            /// one does not load or warm up the other.
            /// </summary>
            public static string CheckingConfiguration
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.CheckingConfiguration"); }
            }

            public static string ErrorsAndWarningsNotFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ErrorsAndWarningsNotFound"); }
            }

            /// <summary>
            /// Changes and ChangesList are different keys even though one name contains the other.
            /// </summary>
            public static string Changes
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Changes"); }
            }

            public static string ChangesList
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChangesList"); }
            }

            /// <summary>
            /// Section and Category, like the nearby section names (Plans, Views, Groups,
            /// Analytics), each resolve as "Configurator.GeneralEditor." followed by the bare word.
            /// </summary>
            public static string Section
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Section"); }
            }

            public static string Category
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Category"); }
            }

            public static string Plans
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Plans"); }
            }

            public static string Views
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Views"); }
            }

            public static string ArchiveMarksCategory
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ArchiveMarksCategory"); }
            }

            public static string ChannelToServersBinding
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChannelToServersBinding"); }
            }

            public static string Groups
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Groups"); }
            }

            public static string Analytics
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Analytics"); }
            }

            public static string ProfileSwitchers
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ProfileSwitchers"); }
            }

            /// <summary>
            /// NoChanges and ChangesInConfigNotFound further down have different keys. Using one
            /// where the other is expected shows different text.
            /// </summary>
            public static string NoChanges
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.NoChanges"); }
            }

            /// <summary>
            /// WasChanged, WasAdded and WasRemoved form a set of three separate keys. Adding a
            /// fourth kind of change needs both a new property here and a new entry in the
            /// translation data.
            /// </summary>
            public static string WasChanged
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WasChanged"); }
            }

            public static string WasAdded
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WasAdded"); }
            }

            public static string WasRemoved
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.WasRemoved"); }
            }
            
            public static string Monitoring
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Monitoring"); }
            }

            public static string TypeOfChange
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.TypeOfChange"); }
            }

            /// <summary>
            /// Reading this only returns the text. Nothing in this code triggers any restart.
            /// </summary>
            public static string RestartButton
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.RestartButton"); }
            }

            public static string ChangesInConfigNotFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ChangesInConfigNotFound"); }
            }

            public static string BotSettingsChanged
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.BotSettingsChanged"); }
            }

            public static string Automation
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.Automation"); }
            }

            /// <summary>
            /// PerspectiveNotSet and CrowdCounterNoPerspective further up are two different keys.
            /// </summary>
            public static string PerspectiveNotSet
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.PerspectiveNotSet"); }
            }

            public static string MaxShelfFullnessChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxShelfFullnessChannelsLicenceError"); }
            }

            /// <summary>
            /// The face-recognition limit entries from here to
            /// MaxVisitorStatisticsFaceRecognitionChannelsLicenceError differ only in the word
            /// before "FaceRecognition". Each needs its own translation entry.
            /// </summary>
            public static string MaxLightFaceRecognitionChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxLightFaceRecognitionChannelsLicenceError"); }
            }

            public static string MaxCompleteFaceRecognitionChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxCompleteFaceRecognitionChannelsLicenceError"); }
            }

            public static string MaxVisitorStatisticsFaceRecognitionChannelsLicenceError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxVisitorStatisticsFaceRecognitionChannelsLicenceError"); }
            }

            public static string UserWithoutRightToCreateViews
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.UserWithoutRightToCreateViews"); }
            }
            
            /// <summary>
            /// This key differs from LicenceParamsError both in its leading "Different" and in its
            /// "License" spelling.
            /// </summary>
            public static string DifferentLicenseParamsError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.DifferentLicenseParamsError"); }
            }
            
            public static string NewUltraError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.NewUltraError"); }
            }

            /// <summary>
            /// The four "VideoAnalystsAre..." entries come in two pairs, one about each other and
            /// one about Ptz. Within each pair, "Incompatible" and "NotGuarantied" are separate
            /// keys that keep the spelling used in their names.
            /// </summary>
            public static string VideoAnalystsAreIncompatibleWithEachOther
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalystsAreIncompatibleWithEachOther"); }
            }

            public static string VideoAnalystsAreNotGuarantiedToWorkTogether
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalystsAreNotGuarantiedToWorkTogether"); }
            }

            public static string VideoAnalystsAreIncompatibleWithPtz
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalystsAreIncompatibleWithPtz"); }
            }

            public static string VideoAnalystsAreNotGuarantiedToWorkWithPtz
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalystsAreNotGuarantiedToWorkWithPtz"); }
            }

            public static string MaxCameraBuiltInAnalystChannelsLicenseError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxCameraBuiltInAnalystChannelsLicenseError"); }
            }

            /// <summary>
            /// The three "VideoAnalyticsServerError..." entries differ only in their final word:
            /// General, Reservation and Replication.
            /// </summary>
            public static string VideoAnalyticsServerErrorGeneralBinding
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalyticsServerErrorGeneralBinding"); }
            }

            public static string VideoAnalyticsServerErrorReservationBinding
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalyticsServerErrorReservationBinding"); }
            }

            public static string VideoAnalyticsServerErrorReplicationBinding
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalyticsServerErrorReplicationBinding"); }
            }

            /// <summary>
            /// The "...OnWindows7OrOlderError" entries below also differ only in their leading
            /// subject. Each is resolved on its own.
            /// </summary>
            public static string ArchiveServerOnWindows7OrOlderError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ArchiveServerOnWindows7OrOlderError"); }
            }

            public static string VideoAnalyticsServerOnWindows7OrOlderError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.VideoAnalyticsServerOnWindows7OrOlderError"); }
            }

            public static string ClientConnectionsLimitWithServerOnWindows7OrOlderError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.ClientConnectionsLimitWithServerOnWindows7OrOlderError"); }
            }

            public static string FaceTemperatureRequiredAnalyst
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.FaceTemperatureRequiredAnalyst"); }
            }

            /// <summary>
            /// This is the last member of this group. Its key is
            /// "Configurator.GeneralEditor.MaxPosTerminalChannelsLicenseError", using the "License"
            /// spelling.
            /// </summary>
            public static string MaxPosTerminalChannelsLicenseError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.GeneralEditor.MaxPosTerminalChannelsLicenseError"); }
            }
        }

        /// <summary>
        /// This group's keys all start with "Configurator.ConfiguratorMain.". As elsewhere, the
        /// value is computed on each read rather than stored.
        /// </summary>
        public static class ConfiguratorMain
        {
            public static string ServerAddress
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ServerAddress"); }
            }

            /// <summary>
            /// ServerSettings and ServerSettingsUnavailable are separate keys. The longer name is
            /// not derived from the shorter one.
            /// </summary>
            public static string ServerSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ServerSettings"); }
            }

            public static string ServerSettingsUnavailable
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ServerSettingsUnavailable"); }
            }

            /// <summary>
            /// A caller that sets a window title from this once keeps that text until it reads the
            /// property again. The getter has no way to notify anyone of a language change.
            /// </summary>
            public static string WindowTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.WindowTitle"); }
            }

            public static string ConnectingToServer
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ConnectingToServer"); }
            }

            public static string UserHasNoRights
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.UserHasNoRights"); }
            }

            /// <summary>
            /// OpenConfigError and OpenConfigErrorTitle are separate lookups under the same prefix,
            /// in the same way as the message and title pair in GeneralEditor.
            /// </summary>
            public static string OpenConfigError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.OpenConfigError"); }
            }

            public static string OpenConfigErrorTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.OpenConfigErrorTitle"); }
            }

            public static string ConnectServerSubTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ConnectServerSubTitle"); }
            }

            public static string WorkStartTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.WorkStartTitle"); }
            }

            /// <summary>
            /// Completed and Error texts for the same subject are distinct keys. Each must exist in
            /// the translation data.
            /// </summary>
            public static string LicenceFileTransferCompleted
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.LicenceFileTransferCompleted"); }
            }

            public static string LicenceFileTransferError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.LicenceFileTransferError"); }
            }

            public static string FileInstallError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.FileInstallError"); }
            }

            /// <summary>
            /// The "Conf" abbreviation in this name and its title counterpart is copied into both
            /// keys unchanged.
            /// </summary>
            public static string LicenceNotFoundConfDialog
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.LicenceNotFoundConfDialog"); }
            }

            public static string LicenceNotFoundConfDialogTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.LicenceNotFoundConfDialogTitle"); }
            }

            /// <summary>
            /// ConfiguratorWrongProtocolVersionUpdateServer below extends this name with
            /// "UpdateServer" but is a different key, so the two can carry unrelated texts.
            /// </summary>
            public static string ConfiguratorWrongProtocolVersion
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ConfiguratorWrongProtocolVersion"); }
            }

            public static string ErrorServerNotExist
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ErrorServerNotExist"); }
            }

            public static string ProgramName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ProgramName"); }
            }

            /// <summary>
            /// The "...TryAnotherSystem" entries here and two members down keep the same shape of
            /// name, but each resolves its own key.
            /// </summary>
            public static string LicenceWasntInstalledTryAnotherSystem
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.LicenceWasntInstalledTryAnotherSystem"); }
            }

            public static string ServerWasUnblockedSuccessfully
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ServerWasUnblockedSuccessfully"); }
            }

            public static string ServerWasntUnblockedTryAnotherSystem
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ServerWasntUnblockedTryAnotherSystem"); }
            }

            public static string ConfiguratorWrongProtocolVersionUpdateServer
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ConfiguratorMain.ConfiguratorWrongProtocolVersionUpdateServer"); }
            }
        }

        public static partial class LicParamsViewer
        {
            /// <summary>
            /// This group's prefix is "Configurator.LicParamsViewer.", so this property resolves
            /// "Configurator.LicParamsViewer.AudioUnitsCount".
            /// </summary>
            public static string AudioUnitsCount
            {
                get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.AudioUnitsCount"); }
            }
            
            public static string FaceDetectorsUnitsCount
            {
                get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.FaceDetectorsUnitsCount"); }
            }
            
            public static string InteractiveSearchUnitsCount
            {
                get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.InteractiveSearchUnitsCount"); }
            }
            
            /// <summary>
            /// The key keeps "IPCamera" and the "Licence" spelling exactly as in the property name.
            /// </summary>
            public static string IPCameraLicenceCount
            {
                get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.IPCameraLicenceCount"); }
            }
            
            public static string ProductType
            {
                get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.ProductType"); }
            }
        }

        /// <summary>
        /// This group's keys start with "Configurator.IOAdvanced.", with the capital "IO" kept as
        /// written.
        /// </summary>
        public static class IOAdvanced
        {
            /// <summary>
            /// InputActivated and InputDeactivated differ only by the "De" prefix. They are two
            /// keys, and the caller picks which one to read.
            /// </summary>
            public static string InputActivated
            {
                get { return LocalizationManager.Instance.Translate("Configurator.IOAdvanced.InputActivated"); }
            }

            public static string InputDeactivated
            {
                get { return LocalizationManager.Instance.Translate("Configurator.IOAdvanced.InputDeactivated"); }
            }

            /// <summary>
            /// AddInputs and AddOutputs, the last two members, follow the same pattern. Each
            /// resolves on read under "Configurator.IOAdvanced." plus its name.
            /// </summary>
            public static string AddInputs
            {
                get { return LocalizationManager.Instance.Translate("Configurator.IOAdvanced.AddInputs"); }
            }

            public static string AddOutputs
            {
                get { return LocalizationManager.Instance.Translate("Configurator.IOAdvanced.AddOutputs"); }
            }
        }
    }
}
