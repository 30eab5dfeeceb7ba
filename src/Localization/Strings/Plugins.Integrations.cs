/*
 * Gives the integration plugins and the people-counting plugin their display texts, as static
 * read-only string properties grouped into nested static classes. Each getter passes one fixed
 * dotted key to LocalizationManager.Instance.Translate and returns whatever that call gives back.
 * The file declares no fields, so nothing is cached and every read of a property makes a new
 * Translate call. Every key equals the property's class path below the namespace plus its own
 * name, for example Plugins.Integration.Orion.Settings.Port. The keys are string literals, so
 * renaming a class or property does not change its key, and the two must be edited together.
 */
namespace Localization.Strings
{
    public static partial class Plugins
    {
        public static partial class Integration
        {
            public static partial class Orion
            {
                public static partial class EventTypeDescription
                {
                    /// <summary>
                    /// The class has 38 properties, from Event1701 to Event8201, and each key ends
                    /// in the property name, so Event3039 reads the key ending
                    /// EventTypeDescription.Event3039. No member takes a number, so this class
                    /// offers no lookup from a numeric code to its text. Adding a code needs both a
                    /// property and a key. Because the class is partial, every declaration of it
                    /// merges into one type, and a name used twice across them does not compile.
                    /// </summary>
                    public static string Event1701 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1701"); } }
                    public static string Event1702 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1702"); } }
                    public static string Event1703 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1703"); } }
                    /// <summary>
                    /// Event1750 and Event1751 open a new run after Event1703, and 1704 to 1749
                    /// have no property. Each getter stands alone, so the ascending order only
                    /// helps reading, and a new code can go in its numeric place.
                    /// </summary>
                    public static string Event1750 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1750"); } }
                    public static string Event1751 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1751"); } }
                    /// <summary>
                    /// Event3000 to Event3016 form the longest unbroken run, 17 properties in a
                    /// row.
                    /// </summary>
                    public static string Event3000 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3000"); } }
                    public static string Event3001 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3001"); } }
                    public static string Event3002 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3002"); } }
                    public static string Event3003 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3003"); } }
                    public static string Event3004 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3004"); } }
                    public static string Event3005 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3005"); } }
                    public static string Event3006 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3006"); } }
                    public static string Event3007 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3007"); } }
                    public static string Event3008 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3008"); } }
                    public static string Event3009 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3009"); } }
                    public static string Event3010 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3010"); } }
                    public static string Event3011 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3011"); } }
                    public static string Event3012 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3012"); } }
                    public static string Event3013 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3013"); } }
                    public static string Event3014 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3014"); } }
                    public static string Event3015 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3015"); } }
                    public static string Event3016 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3016"); } }
                    /// <summary>
                    /// After Event3016 the numbers jump to 3039, 3040, 3050 and 3052, so 3017 to
                    /// 3038 and 3041 to 3049 have no property, and neither does 3051.
                    /// </summary>
                    public static string Event3039 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3039"); } }
                    public static string Event3040 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3040"); } }
                    public static string Event3050 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3050"); } }
                    public static string Event3052 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3052"); } }
                    /// <summary>
                    /// Event4000 to Event4003 are four consecutive properties, and the next group,
                    /// Event5000 to Event5004, has five.
                    /// </summary>
                    public static string Event4000 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event4000"); } }
                    public static string Event4001 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event4001"); } }
                    public static string Event4002 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event4002"); } }
                    public static string Event4003 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event4003"); } }
                    public static string Event5000 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event5000"); } }
                    public static string Event5001 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event5001"); } }
                    public static string Event5002 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event5002"); } }
                    public static string Event5003 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event5003"); } }
                    public static string Event5004 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event5004"); } }
                    /// <summary>
                    /// Event8199 to Event8201 close the list. Renaming Event8200 to something else
                    /// would still read the key ending Event8200 until the literal is changed too.
                    /// </summary>
                    public static string Event8199 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event8199"); } }
                    public static string Event8200 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event8200"); } }
                    public static string Event8201 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event8201"); } }
                }

                /// <summary>
                /// PassMode is not partial, so its three texts, NotSelected, Input and Output, are
                /// all the members it can have.
                /// </summary>
                public static class PassMode
                {
                    /// <summary>
                    /// Each of the three reads its own key, and none is built from another, so
                    /// changing the Input translation leaves NotSelected and Output as they were.
                    /// </summary>
                    public static string NotSelected { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.PassMode.NotSelected"); } }
                    public static string Input { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.PassMode.Input"); } }
                    public static string Output { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.PassMode.Output"); } }
                }

                /// <summary>
                /// Orion.Settings holds 20 texts: 16 in the first block and four after the blank
                /// line. The blank line only groups them and has no effect on the keys.
                /// </summary>
                public static class Settings
                {
                    /// <summary>
                    /// NotTested, TestSuccessful and TestFailure are three separate keys. Translate
                    /// gets only the key and never a value to insert, so each status comes back as
                    /// one whole string.
                    /// </summary>
                    public static string NotTested { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.NotTested"); } }
                    public static string TestSuccessful { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.TestSuccessful"); } }
                    public static string TestFailure { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.TestFailure"); } }
                    /// <summary>
                    /// Login and Password read Orion keys. Parsec.Settings has its own UserName and
                    /// Password under Parsec keys, so the two Password properties can return
                    /// different text.
                    /// </summary>
                    public static string Login { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.Login"); } }
                    public static string Password { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.Password"); } }
                    public static string TestConnection { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.TestConnection"); } }
                    /// <summary>
                    /// ConnectionTab and DeviceTab are Orion's own tab captions. The Parsec tab
                    /// headers are GeneralTabHeader and ChannelTabHeader, read under
                    /// Parsec.Settings.
                    /// </summary>
                    public static string ConnectionTab { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.ConnectionTab"); } }
                    public static string DeviceTab { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.DeviceTab"); } }
                    public static string ConnectionStatus { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.ConnectionStatus"); } }
                    /// <summary>
                    /// IntegrationModuleAddress and Port are separate keys. Port sits at the end of
                    /// the block rather than next to the address, which makes no difference to the
                    /// lookup.
                    /// </summary>
                    public static string IntegrationModuleAddress { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.IntegrationModuleAddress"); } }
                    public static string PluginSettingsWindowHeader { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.PluginSettingsWindowHeader"); } }
                    public static string WrongAuth { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.WrongAuth"); } }
                    /// <summary>
                    /// SaveButton and CancelButton have the same names in Parsec.Settings but carry
                    /// the Orion prefix here. Callers choose between them by the enclosing class
                    /// path, for example Orion.Settings.SaveButton.
                    /// </summary>
                    public static string SaveButton { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.SaveButton"); } }
                    public static string CancelButton { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.CancelButton"); } }
                    /// <summary>
                    /// DevicesLoading is one fixed text. No count or progress value passes through
                    /// this getter.
                    /// </summary>
                    public static string DevicesLoading { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.DevicesLoading"); } }
                    public static string Port { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.Port"); } }

                    /// <summary>
                    /// These four messages, like WrongAuth, each have their own key, and Translate
                    /// receives no error detail, so telling the cases apart is done by choosing the
                    /// property. The short Integr in IntegrModuleDisabled appears in both the name
                    /// and the key, so both must keep that spelling.
                    /// </summary>
                    public static string IntegrModuleDisabled { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.IntegrModuleDisabled"); } }
                    public static string RemotePcDisabled { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.RemotePcDisabled"); } }
                    public static string NetworkError { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.NetworkError"); } }
                    public static string WrongProtocol { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Settings.WrongProtocol"); } }
                 }

                /// <summary>
                /// Orion.ChannelSettings sits beside Orion.Settings, not inside it, so its keys
                /// have no Settings segment, for example
                /// Plugins.Integration.Orion.ChannelSettings.Pieces.
                /// </summary>
                public static class ChannelSettings
                {
                    /// <summary>
                    /// Every key in this class sits under Orion.ChannelSettings. Members with
                    /// similar names in the Zalleren and Biostar2 ChannelSettings classes use
                    /// different keys and can hold different text.
                    /// </summary>
                    public static string DeviceListRequireSuccessConnection { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.ChannelSettings.DeviceListRequireSuccessConnection"); } }
                    /// <summary>
                    /// DeviceConnectToCamera is returned as one whole text. Nothing here adds
                    /// device or camera names to it.
                    /// </summary>
                    public static string DeviceConnectToCamera { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.ChannelSettings.DeviceConnectToCamera"); } }
                    /// <summary>
                    /// Pieces is a single-word key. Any number shown beside it has to come from the
                    /// caller, because Translate gets no count.
                    /// </summary>
                    public static string Pieces { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.ChannelSettings.Pieces"); } }
                    /// <summary>
                    /// FindInDeviceTree and AllDevices share a prefix but have separate keys, so
                    /// editing one literal leaves the other's lookup unchanged.
                    /// </summary>
                    public static string FindInDeviceTree { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.ChannelSettings.FindInDeviceTree"); } }
                    public static string AllDevices { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.ChannelSettings.AllDevices"); } }
                }

                /// <summary>
                /// TwoFactorVerification has six texts. Four are phrases, and two, For and On, are
                /// single words with their own keys. This class never joins them, so any sentence
                /// made from them is put together, in whatever order, by the code that reads them.
                /// </summary>
                public static class TwoFactorVerification
                {
                    /// <summary>
                    /// OpenedUnknownDoor and AccessAllowed are separate keys, each returned whole.
                    /// </summary>
                    public static string OpenedUnknownDoor { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.TwoFactorVerification.OpenedUnknownDoor"); } }
                    /// <summary>
                    /// The Is prefix suggests a flag, but this property returns a translated
                    /// string, not a bool. The key keeps the same spelling.
                    /// </summary>
                    public static string IsTwoFactorVerificationEnabled { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.TwoFactorVerification.IsTwoFactorVerificationEnabled"); } }
                    public static string AccessAllowed { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.TwoFactorVerification.AccessAllowed"); } }
                    /// <summary>
                    /// C# treats For as a different identifier from the keyword for, because case
                    /// differs, so no @ prefix is needed. Callers still reach it through the full
                    /// class path.
                    /// </summary>
                    public static string For { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.TwoFactorVerification.For"); } }
                    public static string On { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.TwoFactorVerification.On"); } }
                    /// <summary>
                    /// TwoFactor appears again in this name and key even though the class path
                    /// already contains it. The key has to keep the repetition to match.
                    /// </summary>
                    public static string TwoFactorHelpButtonText { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.TwoFactorVerification.TwoFactorHelpButtonText"); } }
                }
            }

            /// <summary>
            /// Parsec sits beside Orion under Integration and is not partial. It has one direct
            /// property, PluginName, and three nested classes: Settings, Events and Onvif.
            /// </summary>
            public static class Parsec
            {
                /// <summary>
                /// FileSystem also has a PluginName, but under its own key, so the two plugin names
                /// never share text.
                /// </summary>
                public static string PluginName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.PluginName"); } }

                /// <summary>
                /// Parsec.Settings has 12 direct properties and one nested class,
                /// TerritoriesDownloadingStatus, whose keys add one more segment.
                /// </summary>
                public static class Settings
                {
                    /// <summary>
                    /// GeneralTabHeader and ChannelTabHeader are the two tab captions read under
                    /// this prefix.
                    /// </summary>
                    public static string GeneralTabHeader { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.GeneralTabHeader"); } }
                    public static string ChannelTabHeader { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.ChannelTabHeader"); } }
                    /// <summary>
                    /// SaveButton and CancelButton are separated in the source by Address and Port.
                    /// Source order has no effect on the lookup.
                    /// </summary>
                    public static string SaveButton { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.SaveButton"); } }
                    public static string Address { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.Address"); } }
                    public static string Port { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.Port"); } }
                    public static string CancelButton { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.CancelButton"); } }
                    /// <summary>
                    /// DomainName, UserName and Password are three separate keys, and none of them
                    /// reads Orion's Login or Password text.
                    /// </summary>
                    public static string DomainName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.DomainName"); } }
                    public static string UserName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.UserName"); } }
                    public static string Password { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.Password"); } }
                    /// <summary>
                    /// TreeSearchText is a fixed text. Any search term typed by a user never
                    /// reaches Translate through this getter.
                    /// </summary>
                    public static string TreeSearchText { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.TreeSearchText"); } }
                    /// <summary>
                    /// AllTerritories has its own key, separate from
                    /// Onvif.Settings.AllAccessPoints, although both are read under Parsec.
                    /// </summary>
                    public static string AllTerritories { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.AllTerritories"); } }
                    /// <summary>
                    /// This NotDownloaded and TerritoriesDownloadingStatus.NotDownloaded share a
                    /// name but have different keys, ending Settings.NotDownloaded and
                    /// Settings.TerritoriesDownloadingStatus.NotDownloaded. They can hold different
                    /// text, and changing one translation leaves the other alone.
                    /// </summary>
                    public static string NotDownloaded { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.NotDownloaded"); } }

                    /// <summary>
                    /// Inside this class, the simple name NotDownloaded means the nested property,
                    /// because C# looks in the innermost class first. Code here that needs the
                    /// outer one must write Settings.NotDownloaded.
                    /// </summary>
                    public static class TerritoriesDownloadingStatus
                    {
                        public static string NotDownloaded { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.TerritoriesDownloadingStatus.NotDownloaded"); } }
                        /// <summary>
                        /// DownloadingSuccess and DownloadingError, together with NotDownloaded,
                        /// are the three whole status texts. This class passes no error detail to
                        /// Translate.
                        /// </summary>
                        public static string DownloadingSuccess { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.TerritoriesDownloadingStatus.DownloadingSuccess"); } }
                        public static string DownloadingError { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Settings.TerritoriesDownloadingStatus.DownloadingError"); } }
                    }
                }
                /// <summary>
                /// These labels are field captions for the Parsec event details. The texts come
                /// from the Parsec.Events keys and do not depend on the Zalleren or Biostar2 event
                /// classes.
                /// </summary>
                public static class Events
                {
                    /// <summary>
                    /// EventCode is only a caption. The code value itself is never passed to
                    /// Translate, so it has to be shown next to this text by other code.
                    /// </summary>
                    public static string Subject { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Events.Subject"); } }
                    public static string EventSource { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Events.EventSource"); } }
                    public static string EventType { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Events.EventType"); } }
                    public static string EventName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Events.EventName"); } }
                    public static string EventCode { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Events.EventCode"); } }

                }
                /// <summary>
                /// Onvif.Settings is a different type from Parsec.Settings. Inside Onvif, the
                /// simple name Settings means Onvif.Settings, so code there must write
                /// Parsec.Settings to reach the other class.
                /// </summary>
                public static class Onvif
                {
                    public static class Settings
                    {
                        /// <summary>
                        /// The key has Onvif between Parsec and Settings, so this text is not read
                        /// under Parsec.Settings, and changing that class's keys leaves it alone.
                        /// </summary>
                        public static string AllAccessPoints { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Parsec.Onvif.Settings.AllAccessPoints"); } }
                    }
                }
            }

            /// <summary>
            /// The Zalleren classes split event wording into four parts: field captions, type codes,
            /// event types and sub-types. Each part has its own key prefix, so a screen may combine
            /// texts from several of them.
            /// </summary>
            public static class Zalleren
            {
                /// <summary>
                /// Zalleren.Settings has no properties of its own. Its only member is the nested
                /// ChannelSettings class.
                /// </summary>
                public static class Settings
                {
                    /// <summary>
                    /// The class holds five tree section names, each a separate key and returned
                    /// whole.
                    /// </summary>
                    public static class ChannelSettings
                    {
                        /// <summary>
                        /// The tree section names below are all read under
                        /// Zalleren.Settings.ChannelSettings, which is one level deeper than the
                        /// Orion ChannelSettings key path.
                        /// </summary>
                        public static string DoorsTreeSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Settings.ChannelSettings.DoorsTreeSectionName"); } }
                        public static string UsersTreeSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Settings.ChannelSettings.UsersTreeSectionName"); } }
                        public static string AllObjectsRootSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Settings.ChannelSettings.AllObjectsRootSectionName"); } }
                        /// <summary>
                        /// The key writes IoBoards with a lower-case o, matching the property. This
                        /// code does not normalise case, so keep both spellings identical.
                        /// </summary>
                        public static string IoBoardsTreeSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Settings.ChannelSettings.IoBoardsTreeSectionName"); } }
                        public static string OperatorsTreeSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Settings.ChannelSettings.OperatorsTreeSectionName"); } }
                    }
                }

                /// <summary>
                /// The captions here, such as EventType and EventSubType, are read separately from
                /// the values in EventTypes and EventSubTypes, so a caption and its value come from
                /// two Translate calls.
                /// </summary>
                public static class Events
                {
                    public static string EventType { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Events.EventType"); } }
                    public static string EventName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Events.EventName"); } }
                    public static string EventSubType { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Events.EventSubType"); } }
                    /// <summary>
                    /// UserName and AreaName are captions only. No user or area name passes through
                    /// these getters.
                    /// </summary>
                    public static string UserName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Events.UserName"); } }
                    public static string AreaName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Events.AreaName"); } }
                    /// <summary>
                    /// The missing space before get does not change the key. The member reads
                    /// Plugins.Integration.Zalleren.Events.Details like any other.
                    /// </summary>
                    public static string Details{ get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.Events.Details"); } }
                }

                /// <summary>
                /// Despite Codes in its name, this class returns four translated strings, not
                /// numbers. Nothing here gives Information, Warning, Error or Alarm a value or an
                /// order.
                /// </summary>
                public static class EventTypeCodes
                {
                    public static string Information { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypeCodes.Information"); } }
                    public static string Warning { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypeCodes.Warning"); } }
                    public static string Error { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypeCodes.Error"); } }
                    public static string Alarm { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypeCodes.Alarm"); } }
                }

                /// <summary>
                /// EventTypes has five door texts. DoorOpened here and EventSubTypes.Opened read
                /// different keys, so they can differ.
                /// </summary>
                public static class EventTypes
                {
                    public static string DoorOpened { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypes.DoorOpened"); } }
                    public static string DoorClosed { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypes.DoorClosed"); } }
                    /// <summary>
                    /// DoorOpenedViaAction has its own key rather than being DoorOpened with a
                    /// suffix, so the two are translated independently.
                    /// </summary>
                    public static string DoorOpenedViaAction { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypes.DoorOpenedViaAction"); } }
                    public static string DoorNotOpened { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypes.DoorNotOpened"); } }
                    public static string DoorUnlocked { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventTypes.DoorUnlocked"); } }
                }

                /// <summary>
                /// EventSubTypes has four texts. Two describe a state and two begin with With.
                /// </summary>
                public static class EventSubTypes
                {
                    public static string Opened { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventSubTypes.Opened"); } }
                    public static string Closed { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventSubTypes.Closed"); } }
                    /// <summary>
                    /// WithNetworkInstruction and WithDoorEntrySystem are returned on their own.
                    /// This code never appends them to an event type text.
                    /// </summary>
                    public static string WithNetworkInstruction { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventSubTypes.WithNetworkInstruction"); } }
                    public static string WithDoorEntrySystem { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Zalleren.EventSubTypes.WithDoorEntrySystem"); } }
                }
            }

            /// <summary>
            /// Gate has no direct properties. Its texts sit in GatePlugin and GateVideoBridge, and
            /// those names are repeated in every key.
            /// </summary>
            public static class Gate
            {
                public static class GatePlugin
                {
                    /// <summary>
                    /// ActionName is GatePlugin's only text.
                    /// </summary>
                    public static string ActionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GatePlugin.ActionName"); } }
                }

                /// <summary>
                /// GateVideoBridge has one direct property, ProgramName, and two nested classes,
                /// Settings and TrayContextMenu.
                /// </summary>
                public static class GateVideoBridge
                {
                    /// <summary>
                    /// ProgramName, TrayTitle and BalloonTipTitle are three separate keys, so
                    /// changing one of them leaves the others alone.
                    /// </summary>
                    public static string ProgramName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.ProgramName"); } }

                    /// <summary>
                    /// Settings has one direct property, WindowTitle, and two nested classes,
                    /// ConnectionSettings and IntegrationSettings.
                    /// </summary>
                    public static class Settings
                    {
                        public static string WindowTitle { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.WindowTitle"); } }

                        /// <summary>
                        /// ConnectionSettings has no properties of its own. Its nested
                        /// ConnectionChecking gives keys of eight dot-separated segments, the
                        /// longest in this file.
                        /// </summary>
                        public static class ConnectionSettings
                        {
                            public static class ConnectionChecking
                            {
                                /// <summary>
                                /// CheckConnectionDialogTitle and ServerAccessible come before the
                                /// state texts, and each is read from its own key.
                                /// </summary>
                                public static string CheckConnectionDialogTitle { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.CheckConnectionDialogTitle"); } }
                                public static string ServerAccessible { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerAccessible"); } }
                                /// <summary>
                                /// Seven ServerState texts follow, from Active to PortAlreadyUsed.
                                /// Nothing here maps a state value to one of them, so a caller
                                /// chooses the property. Licence is spelled the same way in
                                /// ServerStateLicenceError and in its key.
                                /// </summary>
                                public static string ServerStateActive { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateActive"); } }
                                public static string ServerStateIncorrectConfig { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateIncorrectConfig"); } }
                                public static string ServerStateLicenceError { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateLicenceError"); } }
                                public static string ServerStateArchiveFilesCorrupted { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateArchiveFilesCorrupted"); } }
                                /// <summary>
                                /// Error is the only member after the title and ServerAccessible
                                /// without the ServerState prefix. It sits between two state texts,
                                /// which has no effect on the lookup.
                                /// </summary>
                                public static string Error { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.Error"); } }
                                public static string ServerStateUndefined { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateUndefined"); } }
                                public static string ServerStateNotConfigured { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateNotConfigured"); } }
                                /// <summary>
                                /// ServerStatePortAlreadyUsed is one whole text. No port number is
                                /// passed along with it.
                                /// </summary>
                                public static string ServerStatePortAlreadyUsed { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStatePortAlreadyUsed"); } }
                            }
                        }

                        /// <summary>
                        /// IntegrationSettings sits beside ConnectionSettings under Settings and
                        /// has only one text, CameraListErrorMessage.
                        /// </summary>
                        public static class IntegrationSettings
                        {
                            /// <summary>
                            /// CameraListErrorMessage is returned whole. No error detail reaches
                            /// Translate.
                            /// </summary>
                            public static string CameraListErrorMessage { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.Settings.IntegrationSettings.CameraListErrorMessage"); } }
                        }
                    }

                    /// <summary>
                    /// TrayContextMenu sits directly under GateVideoBridge, not under Settings. Its
                    /// SettingsMenuItem key therefore ends TrayContextMenu.SettingsMenuItem and has
                    /// no Settings class segment.
                    /// </summary>
                    public static class TrayContextMenu
                    {
                        public static string RestartMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu.RestartMenuItem"); } }
                        public static string ExitMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu.ExitMenuItem"); } }
                        public static string TrayTitle { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu.TrayTitle"); } }
                        /// <summary>
                        /// BalloonTipTitle and ConfigurationChangedBalloonTip are separate keys, so
                        /// the title and the message are translated apart.
                        /// </summary>
                        public static string BalloonTipTitle { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu.BalloonTipTitle"); } }
                        public static string ConfigurationChangedBalloonTip { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu.ConfigurationChangedBalloonTip"); } }
                        public static string SettingsMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu.SettingsMenuItem"); } }
                    }
                }
            }

            /// <summary>
            /// FileSystem's only text is PluginName, read under the FileSystem prefix.
            /// </summary>
            public static class FileSystem
            {
                public static string PluginName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.FileSystem.PluginName"); } }
            }

            /// <summary>
            /// Biostar2 has no direct properties. Its texts are grouped into Events, Settings and
            /// EventTypes.
            /// </summary>
            public static class Biostar2
            {
                public static class Events
                {
                    /// <summary>
                    /// EventName sits directly on Events, while the other four captions are inside
                    /// UnifiedLog. Its key therefore has no UnifiedLog segment.
                    /// </summary>
                    public static string EventName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Events.EventName"); } }
                    /// <summary>
                    /// UnifiedLog adds one segment to its four keys, for example
                    /// Biostar2.Events.UnifiedLog.Door.
                    /// </summary>
                    public static class UnifiedLog
                    {
                        public static string EventType { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Events.UnifiedLog.EventType"); } }
                        public static string UserName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Events.UnifiedLog.UserName"); } }
                        public static string Door { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Events.UnifiedLog.Door"); } }
                        public static string Device { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Events.UnifiedLog.Device"); } }
                    }
                }
                /// <summary>
                /// Biostar2's ChannelSettings has three names, including DevicesTreeSectionName. It
                /// lacks the Users, IoBoards and Operators sections found in the Zalleren class.
                /// </summary>
                public static class Settings
                {
                    public static class ChannelSettings
                    {
                        /// <summary>
                        /// The member names match Zalleren's ChannelSettings, but the Biostar2 prefix
                        /// makes every key distinct.
                        /// </summary>
                        public static string AllObjectsRootSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Settings.ChannelSettings.AllObjectsRootSectionName"); } }
                        public static string DoorsTreeSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Settings.ChannelSettings.DoorsTreeSectionName"); } }
                        public static string DevicesTreeSectionName { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.Settings.ChannelSettings.DevicesTreeSectionName"); } }
                    }
                }

                /// <summary>
                /// EventTypes has a single member, so only the unknown-event text is read under
                /// this prefix.
                /// </summary>
                public static class EventTypes
                {
                    /// <summary>
                    /// UNKNOWN_EVENT uses upper case and an underscore, unlike the other names. Its
                    /// key ends with exactly that spelling.
                    /// </summary>
                    public static string UNKNOWN_EVENT { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Biostar2.EventTypes.UNKNOWN_EVENT"); } }
                }
            }

            /// <summary>
            /// PosTerminal groups its texts into three classes: Settings, Visualization and
            /// ReceiptJournal.
            /// </summary>
            public static class PosTerminal
            {
                public static class Settings
                {
                    /// <summary>
                    /// SubstringExample, ReceiptStart and ReceiptEnd are fixed captions. No receipt
                    /// content passes through them.
                    /// </summary>
                    public static string SubstringExample { get { return LocalizationManager.Instance.Translate("Plugins.Integration.PosTerminal.Settings.SubstringExample"); } }
                    public static string ReceiptStart { get { return LocalizationManager.Instance.Translate("Plugins.Integration.PosTerminal.Settings.ReceiptStart"); } }
                    public static string ReceiptEnd { get { return LocalizationManager.Instance.Translate("Plugins.Integration.PosTerminal.Settings.ReceiptEnd"); } }
                }
                /// <summary>
                /// Visualization's only member is a string property named Settings, which sits
                /// alongside the PosTerminal.Settings class. Inside Visualization, Settings means
                /// this property. From outside, PosTerminal.Settings names the class and
                /// PosTerminal.Visualization.Settings names the string.
                /// </summary>
                public static class Visualization
                {
                    public static string Settings { get { return LocalizationManager.Instance.Translate("Plugins.Integration.PosTerminal.Visualization.Settings"); } }
                }
                public static class ReceiptJournal
                {
                    /// <summary>
                    /// Title is ReceiptJournal's only text.
                    /// </summary>
                    public static string Title { get { return LocalizationManager.Instance.Translate("Plugins.Integration.PosTerminal.ReceiptJournal.Title"); } }
                }
            }
        }

        public static partial class PeopleCounting
        {
            /// <summary>
            /// PeopleCounting sits beside Integration under Plugins, so its keys start with
            /// Plugins.PeopleCounting and have no Integration segment. Neither alert text receives
            /// a zone name or count from these getters.
            /// </summary>
            public static string ZoneAlertMessage { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.ZoneAlertMessage"); } }
            public static string ZoneAlertPassedMessage { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.ZoneAlertPassedMessage"); } }        

            public static partial class GUI
            {
                /// <summary>
                /// The four GUI messages are separate keys. IntervalMoreThanReportPeriodError and
                /// IntervalLessThanReportPeriodError cover opposite cases, and the choice between
                /// them is made by the code that reads them.
                /// </summary>
                public static string EmptyIntervalError { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.EmptyIntervalError"); } }
                public static string ValueError { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.ValueError"); } }
                public static string IntervalMoreThanReportPeriodError { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.IntervalMoreThanReportPeriodError"); } }
                public static string IntervalLessThanReportPeriodError { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.IntervalLessThanReportPeriodError"); } }

                public static partial class Report
                {
                    /// <summary>
                    /// Report is partial like its outer classes. These seven texts are returned as
                    /// fixed strings.
                    /// </summary>
                    public static string ShortName { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.ShortName"); } }
                    public static string ChartType { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.ChartType"); } }
                    public static string AllCharts { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.AllCharts"); } }
                    public static string CountChart { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.CountChart"); } }
                    /// <summary>
                    /// EnterSeries, ExitSeries and InsideChartLabel are separate keys, so renaming
                    /// one chart label does not affect the others.
                    /// </summary>
                    public static string EnterSeries { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.EnterSeries"); } }
                    public static string ExitSeries { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.ExitSeries"); } }
                    public static string InsideChartLabel { get { return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.InsideChartLabel"); } }
                }
            }
        }
    }
}
