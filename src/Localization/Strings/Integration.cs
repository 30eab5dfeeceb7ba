/*
 * Exposes user-facing text for several device integration plugins as read-only static string
 * properties, grouped in nested static classes whose path mirrors a dotted resource key. Every
 * getter passes one literal key to LocalizationManager.Instance.Translate and returns that result
 * unchanged, so each read performs a fresh lookup and nothing is cached here. No state is held and
 * no call order is required, but the Instance singleton must be usable before any property is
 * read. Keys are plain literals, so renaming a class or property leaves its key as it was, and the
 * key must be edited by hand to match.
 */
namespace Localization.Strings
{
    public static partial class Plugins
    {
        
        public static partial class Integration
        {
            
            public static partial class RusGuard
            {
                
                public static partial class EventSubTypeCodes
                {
                    
                    /// <summary>
                    /// Every key in this group is built from the four enclosing class names
                    /// (Plugins, Integration, the vendor class and EventSubTypeCodes) joined by
                    /// dots, then the property name; the namespace Localization.Strings is never
                    /// part of a key, so a new entry must follow the same pattern.
                    /// </summary>
                    public static string DepartmentDisarmed
                    {
                        // The lookup runs on every read, so a caller that stores this string keeps
                        // the text for whatever language Translate served at that moment, not
                        // later changes.
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.DepartmentDisarmed");
                        }
                    }
                    
                    /// <summary>
                    /// Differs from the next entry only in its last key segment, On versus Off;
                    /// swapping the two literals would swap the shown texts without any compile
                    /// error.
                    /// </summary>
                    public static string OrionRelayOn
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.OrionRelayOn");
                        }
                    }
                    
                    /// <summary>
                    /// Because the key is a plain string, a typo in it is not caught at build time
                    /// and only shows at run time in whatever Translate returns for that key.
                    /// </summary>
                    public static string OrionRelayOff
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.OrionRelayOff");
                        }
                    }
                    
                    /// <summary>
                    /// The last key segment repeats the property name one to one, as in every entry
                    /// of this group; nothing derives it automatically, so both names must change
                    /// together.
                    /// </summary>
                    public static string ControllerReload
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerReload");
                        }
                    }
                    
                    /// <summary>
                    /// The key repeats the property name character for character; editing only the
                    /// property name keeps the lookup working, while editing only the key text
                    /// breaks the match.
                    /// </summary>
                    public static string AccessPointEmegancyExitButton
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEmegancyExitButton");
                        }
                    }
                    
                    /// <summary>
                    /// Counterpart of the previous entry with End appended; the two keys share a
                    /// prefix, so a text search for the shorter key also finds this one.
                    /// </summary>
                    public static string AccessPointEmegancyExitButtonEnd
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEmegancyExitButtonEnd");
                        }
                    }
                    
                    /// <summary>
                    /// Worked key: Plugins, Integration, the vendor class and EventSubTypeCodes,
                    /// plus DoorOpenDenied, give a five-segment dotted key; the same count holds
                    /// for every member of this class.
                    /// </summary>
                    public static string DoorOpenDenied
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.DoorOpenDenied");
                        }
                    }
                    
                    /// <summary>
                    /// Shares its prefix with DoorOpenDenied above, but the two are separate keys,
                    /// so each needs its own translation entry.
                    /// </summary>
                    public static string DoorOpen
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.DoorOpen");
                        }
                    }
                    
                    /// <summary>
                    /// Only label text comes back; the getter takes no arguments, so any door
                    /// number shown beside it must be supplied by the caller.
                    /// </summary>
                    public static string InvalidDoorNumber
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.InvalidDoorNumber");
                        }
                    }
                    
                    /// <summary>
                    /// Takes no arguments and has no setter, so the returned text can change only
                    /// through what Translate yields for this key.
                    /// </summary>
                    public static string CommunicationModuleRestored
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.CommunicationModuleRestored");
                        }
                    }
                    
                    /// <summary>
                    /// Looked up on its own like every entry here; no code in this class relates
                    /// one event text to another.
                    /// </summary>
                    public static string NewModule
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.NewModule");
                        }
                    }
                    
                    /// <summary>
                    /// Opposite in meaning to CommunicationModuleRestored by name only; each is
                    /// translated independently and no code links them.
                    /// </summary>
                    public static string NoCommunicationModule
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.NoCommunicationModule");
                        }
                    }
                    
                    /// <summary>
                    /// The key is fixed at compile time, so the same key is requested on every read
                    /// regardless of which event triggered it.
                    /// </summary>
                    public static string ImpossibleKeyOperation
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ImpossibleKeyOperation");
                        }
                    }
                    
                    /// <summary>
                    /// Separate key from DoorOpen and DoorOpenDenied despite the related name;
                    /// sharing a translation would require duplicating the text under each key.
                    /// </summary>
                    public static string ImpossibleOpenDoor
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ImpossibleOpenDoor");
                        }
                    }
                    
                    /// <summary>
                    /// Returns the translated phrase only; any measured value tied to the event has
                    /// to be formatted by the caller.
                    /// </summary>
                    public static string BreathalyzerCheckSuccessful
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.BreathalyzerCheckSuccessful");
                        }
                    }
                    
                    /// <summary>
                    /// The property is static, so every caller in the process reads through the
                    /// same Translate call with the same key.
                    /// </summary>
                    public static string VerificationTimeExpired
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.VerificationTimeExpired");
                        }
                    }
                    
                    /// <summary>
                    /// As with every entry, the getter has no fallback of its own; whatever
                    /// Translate returns for this key, the caller receives unchanged.
                    /// </summary>
                    public static string TimeIntervalProhibition
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.TimeIntervalProhibition");
                        }
                    }
                    
                    /// <summary>
                    /// Five dotted segments in its key, matching the depth of this nested class;
                    /// moving the property to another class would not move its key.
                    /// </summary>
                    public static string DataAuthenticationError
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.DataAuthenticationError");
                        }
                    }
                    
                    /// <summary>
                    /// Kept as a distinct key from the data authentication entry above, so the two
                    /// messages can be worded differently per language.
                    /// </summary>
                    public static string CardAuthorizationError
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.CardAuthorizationError");
                        }
                    }
                    
                    /// <summary>
                    /// Paired with the next entry by the Enabled and Disabled prefixes; the keys
                    /// differ in that prefix only.
                    /// </summary>
                    public static string EnabledOperatorControl
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.EnabledOperatorControl");
                        }
                    }
                    
                    /// <summary>
                    /// Counterpart of EnabledOperatorControl; renaming either property leaves its
                    /// literal key untouched.
                    /// </summary>
                    public static string DisabledOperatorControl
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.DisabledOperatorControl");
                        }
                    }
                    
                    /// <summary>
                    /// Alert and norm states of the reader use two separate keys, so a translator
                    /// sets each message apart.
                    /// </summary>
                    public static string ReaderTamperAlert
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ReaderTamperAlert");
                        }
                    }
                    
                    /// <summary>
                    /// Last entry of the event texts; a new entry appended here must repeat the
                    /// same four-name prefix in its key.
                    /// </summary>
                    public static string ReaderTamperNorm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ReaderTamperNorm");
                        }
                    }
                }
                
                /// <summary>
                /// Dialog texts for this vendor's settings window; the key inserts Settings after
                /// the vendor segment, so OkButton here resolves through a different key than the
                /// Ok and Cancel members of the other Settings classes and cannot collide with
                /// them.
                /// </summary>
                public static class Settings
                {
                    
                    /// <summary>
                    /// Four-segment prefix plus the name gives this key; the tab classes below add
                    /// one more segment, so their keys are one level deeper.
                    /// </summary>
                    public static string GeneralSettings
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettings");
                        }
                    }
                    
                    /// <summary>
                    /// Tab header text; the tab's own strings live in ChannelSettingsTab, whose
                    /// keys carry that extra segment instead of this name.
                    /// </summary>
                    public static string ChannelSettings
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettings");
                        }
                    }
                    
                    /// <summary>
                    /// Button caption kept per plugin rather than shared, so the same word can be
                    /// translated once for each settings dialog key.
                    /// </summary>
                    public static string OkButton
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.OkButton");
                        }
                    }
                    
                    /// <summary>
                    /// Pairs with OkButton; each is its own key, so translations are set
                    /// independently.
                    /// </summary>
                    public static string CancelButton
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.CancelButton");
                        }
                    }
                    
                    /// <summary>
                    /// Read each time the window asks for it; a title fetched before a language
                    /// change keeps the older text.
                    /// </summary>
                    public static string WindowTitle
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.WindowTitle");
                        }
                    }
                    
                    /// <summary>
                    /// Nested one level deeper than Settings, so every key here has six segments,
                    /// for example Plugins, Integration, the vendor class, Settings,
                    /// ChannelSettingsTab and AllowAllMessages.
                    /// </summary>
                    public static class ChannelSettingsTab
                    {
                        
                        /// <summary>
                        /// The six-segment key is fixed text; moving this property into another tab
                        /// class would leave it reading the ChannelSettingsTab key.
                        /// </summary>
                        public static string AllowAllMessages
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.AllowAllMessages");
                            }
                        }
                        
                        /// <summary>
                        /// Header caption only; the filter entries themselves are not produced by
                        /// this getter.
                        /// </summary>
                        public static string MessageTypeFilterHeader
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.MessageTypeFilterHeader");
                            }
                        }
                        
                        /// <summary>
                        /// Distinct from DriverFilterHeader below, so the two filter sections get
                        /// separate translations.
                        /// </summary>
                        public static string EmployeeFilterHeader
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.EmployeeFilterHeader");
                            }
                        }
                        
                        /// <summary>
                        /// Key differs from the employee header only in its last segment.
                        /// </summary>
                        public static string DriverFilterHeader
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.DriverFilterHeader");
                            }
                        }
                        
                        /// <summary>
                        /// Returns the option text; whether filtering is applied is decided
                        /// elsewhere, not by reading this string.
                        /// </summary>
                        public static string DontFilterEmployees
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.DontFilterEmployees");
                            }
                        }
                        
                        /// <summary>
                        /// Group name text for display; since it comes from Translate, code that
                        /// matches groups by this text would see different values per language.
                        /// </summary>
                        public static string AllEmployeesGroupName
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.AllEmployeesGroupName");
                            }
                        }
                        
                        /// <summary>
                        /// Same caution as the entry above: the returned name follows the active
                        /// translation, so it is unfit as a stable identifier.
                        /// </summary>
                        public static string RootEmployeeGroupName
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.RootEmployeeGroupName");
                            }
                        }
                        
                        /// <summary>
                        /// Display text for a group entry; its value varies with language like
                        /// every other entry here, so compare groups by something other than this
                        /// text.
                        /// </summary>
                        public static string EmployeesGroupsFakeGroupName
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.EmployeesGroupsFakeGroupName");
                            }
                        }
                        
                        /// <summary>
                        /// Option caption; like AllowAllMessages above it only supplies text and
                        /// holds no setting state.
                        /// </summary>
                        public static string AllowAllDevices
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.AllowAllDevices");
                            }
                        }
                        
                        /// <summary>
                        /// Status text returned unchanged from Translate; the getter does not check
                        /// any connection itself.
                        /// </summary>
                        public static string NoConnection
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.ChannelSettingsTab.NoConnection");
                            }
                        }
                    }
                    
                    /// <summary>
                    /// Also six-segment keys, with GeneralSettingsTab in place of
                    /// ChannelSettingsTab; members such as Password share names with other classes
                    /// but never share keys.
                    /// </summary>
                    public static class GeneralSettingsTab
                    {
                        
                        /// <summary>
                        /// Field label only; the server value entered by the user is not stored or
                        /// read here.
                        /// </summary>
                        public static string Server
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.Server");
                            }
                        }
                        
                        /// <summary>
                        /// Label text; the Settings class of the next vendor group has its own
                        /// UserName under a different key.
                        /// </summary>
                        public static string UserName
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.UserName");
                            }
                        }
                        
                        /// <summary>
                        /// Returns a label, not a credential; no user input passes through this
                        /// class.
                        /// </summary>
                        public static string Password
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.Password");
                            }
                        }
                        
                        /// <summary>
                        /// Button caption; the connection test itself is not started by reading
                        /// this property.
                        /// </summary>
                        public static string TestConnection
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.TestConnection");
                            }
                        }
                        
                        /// <summary>
                        /// One of the possible outcome texts after a test; the remaining outcomes
                        /// follow as separate keys, so picking the right one is the caller's
                        /// choice.
                        /// </summary>
                        public static string ConnectionOk
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.ConnectionOk");
                            }
                        }
                        
                        /// <summary>
                        /// Outcome text for a failed connection; distinct key from WrongCredentials
                        /// and WrongProtocol so each reason reads differently.
                        /// </summary>
                        public static string CantConnect
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.CantConnect");
                            }
                        }
                        
                        /// <summary>
                        /// Separate key per failure reason lets the dialog tell credentials apart
                        /// from other errors in any language.
                        /// </summary>
                        public static string WrongCredentials
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.WrongCredentials");
                            }
                        }
                        
                        /// <summary>
                        /// Another failure-reason key; all of them share the same six-segment
                        /// prefix and differ only in the last name.
                        /// </summary>
                        public static string WrongProtocol
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.WrongProtocol");
                            }
                        }
                        
                        /// <summary>
                        /// Catch-all outcome text; returned like the others, with no error details
                        /// inserted by this getter.
                        /// </summary>
                        public static string UnknownError
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.UnknownError");
                            }
                        }
                        
                        /// <summary>
                        /// Status label; the status value shown next to it is not produced here.
                        /// </summary>
                        public static string Status
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.Status");
                            }
                        }
                    }
                }
                
                /// <summary>
                /// Holds a single entry; its key has five segments, the vendor name, FaceSync and
                /// the property name after Plugins and Integration.
                /// </summary>
                public static class FaceSync
                {
                    
                    /// <summary>
                    /// Plain translated text with no placeholders filled in here; any extra details
                    /// must be appended by the caller.
                    /// </summary>
                    public static string SynchronizationAdditionalInfo
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.FaceSync.SynchronizationAdditionalInfo");
                        }
                    }
                }
            }
            
            /// <summary>
            /// This group and the next one declare the same member names in Event and Settings, but
            /// their keys differ in the third segment, so each vendor's texts are translated
            /// separately. Its Event class has 14 properties, one more than the next group's, the
            /// extra one being InfoName.
            /// </summary>
            public static class Gyrfalcon
            {
                
                /// <summary>
                /// Name text shown for the plugin; as a translated value it can differ per
                /// language, so it should not serve as a lookup key elsewhere.
                /// </summary>
                public static string PluginName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.PluginName");
                    }
                }
                
                /// <summary>
                /// Separate key from PluginName, so title and name can be worded differently.
                /// </summary>
                public static string Title
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Title");
                    }
                }
                
                /// <summary>
                /// Field labels for incoming events; each property returns only the label, never
                /// the event value, and keys run Plugins, Integration, vendor, Event, name.
                /// </summary>
                public static class Event
                {
                    
                    /// <summary>
                    /// Label for the time field; formatting of the time value itself happens
                    /// outside this getter.
                    /// </summary>
                    public static string DateTimeName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.DateTimeName");
                        }
                    }
                    
                    /// <summary>
                    /// Label only; units or numbers shown beside it come from the caller.
                    /// </summary>
                    public static string SpeedName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.SpeedName");
                        }
                    }
                    
                    /// <summary>
                    /// Five-segment key, with Event as the fourth segment and PlaceName as the
                    /// fifth.
                    /// </summary>
                    public static string PlaceName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.PlaceName");
                        }
                    }
                    
                    /// <summary>
                    /// Distinct from AdditionalInfoName below despite the similar name; both keys
                    /// exist and each needs its own translation.
                    /// </summary>
                    public static string AdInfoName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.AdInfoName");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the plate field; the plate text itself is not passed through
                    /// Translate here.
                    /// </summary>
                    public static string PlateName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.PlateName");
                        }
                    }
                    
                    /// <summary>
                    /// The Event class in the sibling groups also has an EventName; the vendor
                    /// segment keeps all of these keys apart.
                    /// </summary>
                    public static string EventName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.EventName");
                        }
                    }
                    
                    /// <summary>
                    /// Label text looked up fresh on each read, like every property here.
                    /// </summary>
                    public static string CarBrandName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.CarBrandName");
                        }
                    }
                    
                    /// <summary>
                    /// Separate key from CarBrandName, so the two labels are translated
                    /// independently.
                    /// </summary>
                    public static string CarColorName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.CarColorName");
                        }
                    }
                    
                    /// <summary>
                    /// First of three owner name labels; each is its own key, so their order on
                    /// screen is set by the caller, not here.
                    /// </summary>
                    public static string OwnerLastName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.OwnerLastName");
                        }
                    }
                    
                    /// <summary>
                    /// Second owner name label; same five-segment key pattern as its neighbours.
                    /// </summary>
                    public static string OwnerFirstName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.OwnerFirstName");
                        }
                    }
                    
                    /// <summary>
                    /// Third owner name label; the next group's Event class has a property of the
                    /// same name under its own key.
                    /// </summary>
                    public static string OwnerPatronymicName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.OwnerPatronymicName");
                        }
                    }
                    
                    /// <summary>
                    /// See AdInfoName above: two keys with related meaning, both kept, each
                    /// translated on its own.
                    /// </summary>
                    public static string AdditionalInfoName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.AdditionalInfoName");
                        }
                    }
                    
                    /// <summary>
                    /// Label for direction; the direction value is not mapped to text by this
                    /// getter.
                    /// </summary>
                    public static string DirectionName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.DirectionName");
                        }
                    }
                    
                    /// <summary>
                    /// Present only in this group's Event class; the next group has no InfoName, so
                    /// code shared between the two groups cannot rely on it.
                    /// </summary>
                    public static string InfoName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Event.InfoName");
                        }
                    }
                }
                
                /// <summary>
                /// 14 dialog texts whose names match the next group's Settings class one for one;
                /// the vendor segment in each key keeps the two sets separate.
                /// </summary>
                public static class Settings
                {
                    
                    /// <summary>
                    /// One of three connection outcome texts; the caller picks which one to show.
                    /// </summary>
                    public static string ConnectionSuccess
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.ConnectionSuccess");
                        }
                    }
                    
                    /// <summary>
                    /// Outcome text for failure; distinct key from success and from the unknown
                    /// state.
                    /// </summary>
                    public static string ConnectionFailed
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.ConnectionFailed");
                        }
                    }
                    
                    /// <summary>
                    /// The property name and the last key segment match character for character;
                    /// editing only one of them breaks the lookup.
                    /// </summary>
                    public static string ConnectionUnknow
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.ConnectionUnknow");
                        }
                    }
                    
                    /// <summary>
                    /// Field label, not the stored user name; no input value passes through here.
                    /// </summary>
                    public static string UserName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.UserName");
                        }
                    }
                    
                    /// <summary>
                    /// Label text only; the password itself never flows through this class.
                    /// </summary>
                    public static string UserPassword
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.UserPassword");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the address field; the address entered is handled elsewhere.
                    /// </summary>
                    public static string ServerAddress
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.ServerAddress");
                        }
                    }
                    
                    /// <summary>
                    /// Separate from ServerAddress, so the port label can be translated on its own.
                    /// </summary>
                    public static string ServerPort
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.ServerPort");
                        }
                    }
                    
                    /// <summary>
                    /// Button caption; reading it does not start any test.
                    /// </summary>
                    public static string ConnectionTest
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.ConnectionTest");
                        }
                    }
                    
                    /// <summary>
                    /// Caption for the confirm button, with its own key per group rather than one
                    /// shared key.
                    /// </summary>
                    public static string Ok
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.Ok");
                        }
                    }
                    
                    /// <summary>
                    /// Pairs with Ok; both keys follow the vendor and Settings prefix.
                    /// </summary>
                    public static string Cancel
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.Cancel");
                        }
                    }
                    
                    /// <summary>
                    /// Title text for a file dialog; the dialog and its filters are not configured
                    /// here.
                    /// </summary>
                    public static string OpenFileTitle
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.OpenFileTitle");
                        }
                    }
                    
                    /// <summary>
                    /// Caption for the catalog action; whether a catalog is loaded is not tracked
                    /// here.
                    /// </summary>
                    public static string LoadCatalog
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.LoadCatalog");
                        }
                    }
                    
                    /// <summary>
                    /// Error text only; no details of the failed file are inserted by this getter.
                    /// </summary>
                    public static string CatalogFormatError
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.CatalogFormatError");
                        }
                    }
                    
                    /// <summary>
                    /// Status label; the status value shown with it comes from the caller.
                    /// </summary>
                    public static string Status
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Gyrfalcon.Settings.Status");
                        }
                    }
                }
            }
            
            /// <summary>
            /// Mirrors the previous group with its own third key segment, so the texts can be
            /// translated differently; its Event class has 13 properties, lacking InfoName.
            /// </summary>
            public static class Ray
            {
                
                /// <summary>
                /// Plugin name text under this group's key; translated per language, so not a
                /// stable identifier.
                /// </summary>
                public static string PluginName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.PluginName");
                    }
                }
                
                /// <summary>
                /// Title text kept separate from PluginName, like in the previous group.
                /// </summary>
                public static string Title
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Title");
                    }
                }
                
                /// <summary>
                /// Same labels as the previous group's Event class minus InfoName, 13 in all; code
                /// that loops over both must allow for that difference.
                /// </summary>
                public static class Event
                {
                    
                    /// <summary>
                    /// Key has Event as its fourth segment; only the vendor segment differs from
                    /// its twin in the previous group.
                    /// </summary>
                    public static string DateTimeName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.DateTimeName");
                        }
                    }
                    
                    /// <summary>
                    /// Label only; any speed value and unit come from the caller.
                    /// </summary>
                    public static string SpeedName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.SpeedName");
                        }
                    }
                    
                    /// <summary>
                    /// Separate key from the previous group's PlaceName, so the two translations
                    /// can differ.
                    /// </summary>
                    public static string PlaceName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.PlaceName");
                        }
                    }
                    
                    /// <summary>
                    /// Related to AdditionalInfoName below but kept as a distinct key.
                    /// </summary>
                    public static string AdInfoName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.AdInfoName");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the plate field; the plate value is not translated here.
                    /// </summary>
                    public static string PlateName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.PlateName");
                        }
                    }
                    
                    /// <summary>
                    /// Label text; the vendor segment in its key keeps it apart from the other
                    /// EventName properties.
                    /// </summary>
                    public static string EventName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.EventName");
                        }
                    }
                    
                    /// <summary>
                    /// Fresh lookup on every read, as with each property here.
                    /// </summary>
                    public static string CarBrandName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.CarBrandName");
                        }
                    }
                    
                    /// <summary>
                    /// Distinct key from CarBrandName above.
                    /// </summary>
                    public static string CarColorName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.CarColorName");
                        }
                    }
                    
                    /// <summary>
                    /// First of three owner name labels, each under its own key.
                    /// </summary>
                    public static string OwnerLastName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.OwnerLastName");
                        }
                    }
                    
                    /// <summary>
                    /// Second owner name label; same key pattern.
                    /// </summary>
                    public static string OwnerFirstName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.OwnerFirstName");
                        }
                    }
                    
                    /// <summary>
                    /// Third owner name label and twin of the previous group's entry, with a
                    /// separate key.
                    /// </summary>
                    public static string OwnerPatronymicName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.OwnerPatronymicName");
                        }
                    }
                    
                    /// <summary>
                    /// See AdInfoName above: two related keys, both translated on their own.
                    /// </summary>
                    public static string AdditionalInfoName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.AdditionalInfoName");
                        }
                    }
                    
                    /// <summary>
                    /// Last label of this Event class; there is no InfoName after it, unlike in the
                    /// previous group.
                    /// </summary>
                    public static string DirectionName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Event.DirectionName");
                        }
                    }
                }
                
                /// <summary>
                /// Same 14 names as the previous group's Settings class; each key carries this
                /// group's segment, so edits to one set do not affect the other.
                /// </summary>
                public static class Settings
                {
                    
                    /// <summary>
                    /// Outcome text for a successful connection under this group's key.
                    /// </summary>
                    public static string ConnectionSuccess
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.ConnectionSuccess");
                        }
                    }
                    
                    /// <summary>
                    /// Outcome text for a failure; separate from the unknown state below.
                    /// </summary>
                    public static string ConnectionFailed
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.ConnectionFailed");
                        }
                    }
                    
                    /// <summary>
                    /// Last key segment matches the property name character for character; change
                    /// both or neither.
                    /// </summary>
                    public static string ConnectionUnknow
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.ConnectionUnknow");
                        }
                    }
                    
                    /// <summary>
                    /// Field label only, with no user value passing through.
                    /// </summary>
                    public static string UserName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.UserName");
                        }
                    }
                    
                    /// <summary>
                    /// Label text; the password itself is not handled here.
                    /// </summary>
                    public static string UserPassword
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.UserPassword");
                        }
                    }
                    
                    /// <summary>
                    /// Address field label; the entered address is handled elsewhere.
                    /// </summary>
                    public static string ServerAddress
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.ServerAddress");
                        }
                    }
                    
                    /// <summary>
                    /// Port label under its own key, separate from the address label.
                    /// </summary>
                    public static string ServerPort
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.ServerPort");
                        }
                    }
                    
                    /// <summary>
                    /// Button caption; reading it runs no test.
                    /// </summary>
                    public static string ConnectionTest
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.ConnectionTest");
                        }
                    }
                    
                    /// <summary>
                    /// Confirm caption with a per-group key.
                    /// </summary>
                    public static string Ok
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.Ok");
                        }
                    }
                    
                    /// <summary>
                    /// Cancel caption paired with Ok; both share the same key prefix.
                    /// </summary>
                    public static string Cancel
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.Cancel");
                        }
                    }
                    
                    /// <summary>
                    /// File dialog title text only.
                    /// </summary>
                    public static string OpenFileTitle
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.OpenFileTitle");
                        }
                    }
                    
                    /// <summary>
                    /// Caption for the catalog action; no catalog state lives here.
                    /// </summary>
                    public static string LoadCatalog
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.LoadCatalog");
                        }
                    }
                    
                    /// <summary>
                    /// Error text with nothing inserted; callers add file details if needed.
                    /// </summary>
                    public static string CatalogFormatError
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.CatalogFormatError");
                        }
                    }
                    
                    /// <summary>
                    /// Status label; the value beside it is supplied by the caller.
                    /// </summary>
                    public static string Status
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Ray.Settings.Status");
                        }
                    }
                }
            }
            
            /// <summary>
            /// Holds only the nested PercoBridge class, so every key under it has five segments:
            /// Plugins, Integration, this class, PercoBridge and the property name.
            /// </summary>
            public static class Perco
            {
                
                /// <summary>
                /// Mixes settings labels, status texts and error messages under one key prefix; all
                /// are plain lookups with no arguments.
                /// </summary>
                public static class PercoBridge
                {
                    
                    /// <summary>
                    /// Name text for one settings section; McSettingsName below is a separate key
                    /// for another section.
                    /// </summary>
                    public static string PercoSettingsName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.PercoSettingsName");
                        }
                    }
                    
                    /// <summary>
                    /// Message text only; no identifier is inserted into it by this getter.
                    /// </summary>
                    public static string TestIdSuccessfullyProcessed
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.TestIdSuccessfullyProcessed");
                        }
                    }
                    
                    /// <summary>
                    /// Returned unchanged from Translate; details about the object are not added
                    /// here.
                    /// </summary>
                    public static string ObjectNotRecognized
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.ObjectNotRecognized");
                        }
                    }
                    
                    /// <summary>
                    /// Action caption, distinct from the Disconnected status text below; the two
                    /// keys differ and need separate translations.
                    /// </summary>
                    public static string Disconnect
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Disconnect");
                        }
                    }
                    
                    /// <summary>
                    /// Button caption; closing is done by the caller, not by reading this.
                    /// </summary>
                    public static string Close
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Close");
                        }
                    }
                    
                    /// <summary>
                    /// Error text without inserted details; any reason must be appended by the
                    /// caller.
                    /// </summary>
                    public static string VerificationErrorMessage
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.VerificationErrorMessage");
                        }
                    }
                    
                    /// <summary>
                    /// Message for a failed data request; the getter itself makes no request.
                    /// </summary>
                    public static string ReceivingPercoPersonDataError
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.ReceivingPercoPersonDataError");
                        }
                    }
                    
                    /// <summary>
                    /// Field label; the host value itself is not passed through here.
                    /// </summary>
                    public static string Host
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Host");
                        }
                    }
                    
                    /// <summary>
                    /// Label text, separate from the Password entry below.
                    /// </summary>
                    public static string Login
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Login");
                        }
                    }
                    
                    /// <summary>
                    /// Label only; the secret itself never flows through this class.
                    /// </summary>
                    public static string Password
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Password");
                        }
                    }
                    
                    /// <summary>
                    /// Port label under its own key.
                    /// </summary>
                    public static string Port
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Port");
                        }
                    }
                    
                    /// <summary>
                    /// Action caption, counterpart of Disconnect above.
                    /// </summary>
                    public static string Connect
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Connect");
                        }
                    }
                    
                    /// <summary>
                    /// Status text, as opposed to the Disconnect action caption.
                    /// </summary>
                    public static string Disconnected
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.Disconnected");
                        }
                    }
                    
                    /// <summary>
                    /// Separate section name from PercoSettingsName above, so both can be worded
                    /// differently.
                    /// </summary>
                    public static string McSettingsName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.McSettingsName");
                        }
                    }
                    
                    /// <summary>
                    /// Window title text read fresh each time it is requested.
                    /// </summary>
                    public static string SettingsWindowTitle
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Perco.PercoBridge.SettingsWindowTitle");
                        }
                    }
                }
            }
            
            /// <summary>
            /// Holds Events for field labels and Settings for one channel option; its keys insert
            /// the vendor name as the third segment.
            /// </summary>
            public static class HoneywellProWatch
            {
                
                /// <summary>
                /// Field labels for incoming events; keys are five segments, and each getter
                /// returns only a label, never an event value.
                /// </summary>
                public static class Events
                {
                    
                    /// <summary>
                    /// Separate key from AlarmEventName below, so plain and alarm events can be
                    /// named differently.
                    /// </summary>
                    public static string EventName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.EventName");
                        }
                    }
                    
                    /// <summary>
                    /// Label for alarm events; which label applies is decided by the caller.
                    /// </summary>
                    public static string AlarmEventName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.AlarmEventName");
                        }
                    }
                    
                    /// <summary>
                    /// Related to EventTypeDescription below but a distinct key.
                    /// </summary>
                    public static string EventDescription
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.EventDescription");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the type description; differs from EventDescription only in the
                    /// last key segment.
                    /// </summary>
                    public static string EventTypeDescription
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.EventTypeDescription");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the code field; the code value is not mapped to text here.
                    /// </summary>
                    public static string EventCode
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.EventCode");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the device description field.
                    /// </summary>
                    public static string DeviceDescription
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.DeviceDescription");
                        }
                    }
                    
                    /// <summary>
                    /// Separate from DeviceDescription, so location and description labels
                    /// translate independently.
                    /// </summary>
                    public static string DeviceLocation
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.DeviceLocation");
                        }
                    }
                    
                    /// <summary>
                    /// Label text; the hardware type value is not translated by this getter.
                    /// </summary>
                    public static string HardwareType
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.HardwareType");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the hardware identifier; the identifier itself passes elsewhere.
                    /// </summary>
                    public static string HardwareId
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.HardwareId");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the message field; the message body is not altered here.
                    /// </summary>
                    public static string EventMessage
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.EventMessage");
                        }
                    }
                    
                    /// <summary>
                    /// Card owner label; the Event class of the last group has a CardOwner property
                    /// too, under a different key.
                    /// </summary>
                    public static string CardOwner
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.CardOwner");
                        }
                    }
                    
                    /// <summary>
                    /// Card number label; the number itself never passes through Translate here.
                    /// </summary>
                    public static string CardNumber
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.CardNumber");
                        }
                    }
                    
                    /// <summary>
                    /// Label for card status; status values are not mapped to text here.
                    /// </summary>
                    public static string CardStatus
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.CardStatus");
                        }
                    }
                    
                    /// <summary>
                    /// Label for a flag field; it returns text, not the flag, so its value must
                    /// come from the event.
                    /// </summary>
                    public static string IsAlarmEvent
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.IsAlarmEvent");
                        }
                    }
                    
                    /// <summary>
                    /// Flag label paired with IsAlarmEvent; both are plain text lookups.
                    /// </summary>
                    public static string IsReturnToNormalStateEvent
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Events.IsReturnToNormalStateEvent");
                        }
                    }
                }
                
                /// <summary>
                /// Contains only the nested ChannelSpecificSettings class; no strings sit directly
                /// at this level.
                /// </summary>
                public static class Settings
                {
                    
                    /// <summary>
                    /// Keys here have six segments because of the two nested class names after the
                    /// vendor segment.
                    /// </summary>
                    public static class ChannelSpecificSettings
                    {
                        
                        /// <summary>
                        /// Option text only; choosing all devices is handled by the caller, and its
                        /// six-segment key must stay in step with the nesting.
                        /// </summary>
                        public static string AllDevices
                        {
                            get
                            {
                                return LocalizationManager.Instance.Translate("Plugins.Integration.HoneywellProWatch.Settings.ChannelSpecificSettings.AllDevices");
                            }
                        }
                    }
                }
            }
            
            public static partial class Orion
            {
                
                /// <summary>
                /// Sits directly in this group, so its key has four segments; the nested classes
                /// below add one more.
                /// </summary>
                public static string OrionIntegration
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.OrionIntegration");
                    }
                }
                
                /// <summary>
                /// Labels and flag texts for this group's events; keys run Plugins, Integration,
                /// vendor, Event, name.
                /// </summary>
                public static class Event
                {
                    
                    /// <summary>
                    /// The vendor segment keeps this EventName apart from the other groups' Event
                    /// classes.
                    /// </summary>
                    public static string EventName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.EventName");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the code attribute; the code value is not translated here.
                    /// </summary>
                    public static string AttributeEventCode
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.AttributeEventCode");
                        }
                    }
                    
                    /// <summary>
                    /// Related to EventExplanation below, but kept as a separate key.
                    /// </summary>
                    public static string EventDescription
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.EventDescription");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the alarm flag; the flag value itself comes from the event.
                    /// </summary>
                    public static string EventIsAlarm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.EventIsAlarm");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the access point name field.
                    /// </summary>
                    public static string EventAccessPointName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.EventAccessPointName");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the card number; the number is not passed through here.
                    /// </summary>
                    public static string CardNo
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.CardNo");
                        }
                    }
                    
                    /// <summary>
                    /// First of three person name labels, each under its own key.
                    /// </summary>
                    public static string PersonLastName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.PersonLastName");
                        }
                    }
                    
                    /// <summary>
                    /// Second person name label with the same key pattern.
                    /// </summary>
                    public static string PersonFirstName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.PersonFirstName");
                        }
                    }
                    
                    /// <summary>
                    /// Third person name label; each of the three is looked up separately.
                    /// </summary>
                    public static string PersonMiddleName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.PersonMiddleName");
                        }
                    }
                    
                    /// <summary>
                    /// See EventDescription above; both keys exist and each needs a translation.
                    /// </summary>
                    public static string EventExplanation
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.EventExplanation");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the person identifier; the identifier value is handled elsewhere.
                    /// </summary>
                    public static string PersonId
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.PersonId");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the section name field.
                    /// </summary>
                    public static string SectionName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.SectionName");
                        }
                    }
                    
                    /// <summary>
                    /// Label text; its key ends in TabNum exactly as the property name does.
                    /// </summary>
                    public static string TabNum
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.TabNum");
                        }
                    }
                    
                    /// <summary>
                    /// Separate key from the CardOwner of the earlier Events class, so each
                    /// vendor's label can differ.
                    /// </summary>
                    public static string CardOwner
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.CardOwner");
                        }
                    }
                    
                    /// <summary>
                    /// The following flag labels all share the five-segment prefix and differ only
                    /// in their last segment.
                    /// </summary>
                    public static string IsBlockedField
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsBlockedField");
                        }
                    }
                    
                    /// <summary>
                    /// Label for a rights flag; the flag value is not read here.
                    /// </summary>
                    public static string IsNoRights
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsNoRights");
                        }
                    }
                    
                    /// <summary>
                    /// Flag label, looked up fresh on each read.
                    /// </summary>
                    public static string IsBrokenAntipassback
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsBrokenAntipassback");
                        }
                    }
                    
                    /// <summary>
                    /// Flag label with its own key, separate from IsBrokenAntipassback.
                    /// </summary>
                    public static string IsBrokenTimeWindow
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsBrokenTimeWindow");
                        }
                    }
                    
                    /// <summary>
                    /// Flag label; its key ends in IsExpired exactly as the property name does.
                    /// </summary>
                    public static string IsExpired
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsExpired");
                        }
                    }
                    
                    /// <summary>
                    /// Flag label kept apart from IsConfirmationCodeError below.
                    /// </summary>
                    public static string IsAdditionalCodeInputError
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsAdditionalCodeInputError");
                        }
                    }
                    
                    /// <summary>
                    /// Flag label; returns text only, never the flag itself.
                    /// </summary>
                    public static string IsDuressCode
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsDuressCode");
                        }
                    }
                    
                    /// <summary>
                    /// Separate from IsAdditionalCodeInputError above, so each error reads
                    /// differently.
                    /// </summary>
                    public static string IsConfirmationCodeError
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsConfirmationCodeError");
                        }
                    }
                    
                    /// <summary>
                    /// Flag label for a waiting state, under its own key.
                    /// </summary>
                    public static string IsConfirmationWaiting
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.IsConfirmationWaiting");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the birth date field; formatting the date is left to the caller.
                    /// </summary>
                    public static string BirthDate
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.BirthDate");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the pass mode field; mode values are not mapped to text here.
                    /// </summary>
                    public static string PassMode
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.PassMode");
                        }
                    }
                    
                    /// <summary>
                    /// Event title text; it carries no event data.
                    /// </summary>
                    public static string OrionDoorOpenedEvent
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.OrionDoorOpenedEvent");
                        }
                    }
                    
                    /// <summary>
                    /// Label for the event type field.
                    /// </summary>
                    public static string EventType
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.EventType");
                        }
                    }
                    
                    /// <summary>
                    /// Returns translated text, not a bool; code comparing against this string gets
                    /// a different value per language, so logic should test the bool itself.
                    /// </summary>
                    public static string True
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.True");
                        }
                    }
                    
                    /// <summary>
                    /// Counterpart of True above with the same caution: its text follows the active
                    /// translation and is meant for display only.
                    /// </summary>
                    public static string False
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.Event.False");
                        }
                    }
                }
                
                public static partial class EventStatuses
                {
                    
                    /// <summary>
                    /// Lives in EventStatuses, so its key has five segments with EventStatuses in
                    /// place of Event; the message text is returned without any error details
                    /// inserted.
                    /// </summary>
                    public static string ErrorWhileExtendToken
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileExtendToken");
                        }
                    }
                }
            }
        }
    }
}
