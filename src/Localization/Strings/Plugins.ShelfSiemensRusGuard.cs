/*
 * Exposes a tree of static, read-only string properties, each of whose getters passes one fixed
 * dotted key to LocalizationManager.Instance.Translate and returns the result unchanged. The
 * nesting of the static classes mirrors the key text, so the property
 * Plugins.ShelfFullness.Report.Day looks up "Plugins.ShelfFullness.Report.Day". Nothing is cached
 * or stored here, so the only shared state is the manager instance, and each read performs a fresh
 * lookup. No call order is imposed by this code, but every getter needs Instance to be usable at
 * the moment it runs.
 */
namespace Localization.Strings
{
    public static partial class Plugins
    {
        public static partial class ShelfFullness
        {
            /// <summary>
            /// Every property in this class has the same shape: a getter with no backing field that
            /// hands Translate the key built from "Plugins.ShelfFullness." plus the property name,
            /// here "Plugins.ShelfFullness.ShelfImageIsSmall".
            /// </summary>
            public static string ShelfImageIsSmall
            {
                // There is no setter, so callers can only read the text; nothing assigned
                // elsewhere can replace what this getter returns.
                get
                {
                    // Instance is read on every access rather than captured once, so the lookup
                    // goes to whatever object Instance yields at call time; if that is null, the
                    // member access throws NullReferenceException.
                    return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfImageIsSmall");
                }
            }

            /// <summary>
            /// The key literal is independent of the identifier: renaming this property leaves the
            /// lookup of "Plugins.ShelfFullness.ShelfImageIsNotActual" unchanged, while editing the
            /// literal changes which entry is fetched even though every caller still compiles.
            /// </summary>
            public static string ShelfImageIsNotActual
            {
                get
                {
                    // Two reads in a row make two Translate calls; a caller that needs one
                    // consistent string for several uses should read once and keep the local copy.
                    return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfImageIsNotActual");
                }
            }

            /// <summary>
            /// Short keys sit at the same depth as the longer messages: this one is
            /// "Plugins.ShelfFullness.Camera", with no extra segment between the class path and the
            /// name.
            /// </summary>
            public static string Camera
            {
                get
                {
                    // The returned value is exactly what Translate returns; this getter adds no
                    // fallback, trimming or formatting of its own.
                    return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Camera");
                }
            }

            /// <summary>
            /// Resolves "Plugins.ShelfFullness.Time"; like its neighbours it is computed on demand,
            /// so reading it has no side effect beyond the Translate call.
            /// </summary>
            public static string Time
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Time");
                }
            }

            /// <summary>
            /// Its key differs from the ShelfImageIsNotActual key only by the Additional suffix, so
            /// the two literals must stay distinct for the properties to return different entries.
            /// </summary>
            public static string ShelfImageIsNotActualAdditional
            {
                get
                {
                    // The full literal is "Plugins.ShelfFullness.ShelfImageIsNotActualAdditional";
                    // it is looked up independently of the shorter key above, not appended to its
                    // text.
                    return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfImageIsNotActualAdditional");
                }
            }

            /// <summary>
            /// Follows the same class-path-plus-name rule: the key is
            /// "Plugins.ShelfFullness.AlwaysFullShelf".
            /// </summary>
            public static string AlwaysFullShelf
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.AlwaysFullShelf");
                }
            }

            /// <summary>
            /// Resolves "Plugins.ShelfFullness.ShelfImageSidesRatioIsInvalid"; the property only
            /// supplies text and performs no ratio check itself.
            /// </summary>
            public static string ShelfImageSidesRatioIsInvalid
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfImageSidesRatioIsInvalid");
                }
            }

            /// <summary>
            /// Adds a Report segment to every key below it, so its members resolve to
            /// "Plugins.ShelfFullness.Report." plus the name; unlike its enclosing class it is not
            /// partial, so all of its members are declared in this one place.
            /// </summary>
            public static class Report
            {
                /// <summary>
                /// Example of the extra segment: this getter asks for
                /// "Plugins.ShelfFullness.Report.MessageStepError", not
                /// "Plugins.ShelfFullness.MessageStepError".
                /// </summary>
                public static string MessageStepError
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.MessageStepError");
                    }
                }

                /// <summary>
                /// Resolves "Plugins.ShelfFullness.Report.SearchForCamerasAndShelves"; as with all
                /// members here, declaration order has no effect on the lookup.
                /// </summary>
                public static string SearchForCamerasAndShelves
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.SearchForCamerasAndShelves");
                    }
                }

                /// <summary>
                /// Day, Hour and Minute each have their own key; this class offers no method that
                /// combines them, so joining them into one phrase is up to the caller.
                /// </summary>
                public static string Day
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.Day");
                    }
                }

                /// <summary>
                /// Resolves "Plugins.ShelfFullness.Report.Hour"; the singular and the plural form
                /// further down are separate entries.
                /// </summary>
                public static string Hour
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.Hour");
                    }
                }

                /// <summary>
                /// Resolves "Plugins.ShelfFullness.Report.Minute"; its plural counterpart is
                /// Minutes, looked up under a different key.
                /// </summary>
                public static string Minute
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.Minute");
                    }
                }

                /// <summary>
                /// Singular and plural have distinct keys (Hour and Hours); this class does not
                /// choose between them by count, so a caller showing 1 hour versus 3 hours must
                /// pick the property itself.
                /// </summary>
                public static string Hours
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.Hours");
                    }
                }

                /// <summary>
                /// Same pairing as Hours: "Plugins.ShelfFullness.Report.Minutes" is a separate
                /// entry from "Plugins.ShelfFullness.Report.Minute".
                /// </summary>
                public static string Minutes
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.Minutes");
                    }
                }

                /// <summary>
                /// Any formatting of the returned text is the caller's job; the getter returns
                /// Translate's result as is and substitutes no values into it.
                /// </summary>
                public static string FromTo
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.FromTo");
                    }
                }

                /// <summary>
                /// HourStepDescription and DayStepDescription are parallel keys differing only in
                /// their first word; each is fetched on its own.
                /// </summary>
                public static string HourStepDescription
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.HourStepDescription");
                    }
                }

                /// <summary>
                /// Resolves "Plugins.ShelfFullness.Report.DayStepDescription", the counterpart of
                /// the hour key above.
                /// </summary>
                public static string DayStepDescription
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.DayStepDescription");
                    }
                }

                /// <summary>
                /// Last member of Report; its key is
                /// "Plugins.ShelfFullness.Report.NoDataForPeriod", and like the rest it carries no
                /// period values of its own.
                /// </summary>
                public static string NoDataForPeriod
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Report.NoDataForPeriod");
                    }
                }
            }
        }

        /// <summary>
        /// Groups three non-partial nested classes, ConfigureTool, OpcCodes and Plugin; every key
        /// beneath starts with "Plugins." followed by this class's own name, then the nested class
        /// name.
        /// </summary>
        public static class Siemens
        {
            /// <summary>
            /// Being non-partial, this class holds its whole member set here; each member
            /// translates a key ending in ".ConfigureTool." plus its own name.
            /// </summary>
            public static class ConfigureTool
            {
                /// <summary>
                /// Same getter shape as elsewhere: no field, no setter, one Translate call per
                /// read.
                /// </summary>
                public static string ChannelsTree
                {
                    get
                    {
                        // The literal repeats the class path exactly; if this class were moved or
                        // renamed, the string would keep pointing at the old path until edited by
                        // hand.
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.ChannelsTree");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".ConfigureTool.SaveChanges"; reading it has no
                /// effect on any saved state.
                /// </summary>
                public static string SaveChanges
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.SaveChanges");
                    }
                }

                /// <summary>
                /// The literal matches the identifier ConnectToBrirarel letter for letter; keeping
                /// them aligned matters because the string, not the identifier, is what Translate
                /// receives.
                /// </summary>
                public static string ConnectToBrirarel
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.ConnectToBrirarel");
                    }
                }

                /// <summary>
                /// IpAddress, Port, UserName and UserPassword each return a label string via the
                /// same key lookup; this class reads and stores no user-entered values.
                /// </summary>
                public static string IpAddress
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.IpAddress");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".ConfigureTool.Port"; the result is text, not a
                /// number, so it holds no port value.
                /// </summary>
                public static string Port
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.Port");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".ConfigureTool.UserName"; like its neighbours it is
                /// evaluated lazily on each read.
                /// </summary>
                public static string UserName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.UserName");
                    }
                }

                /// <summary>
                /// Only a label key is involved here; the getter touches no credential data.
                /// </summary>
                public static string UserPassword
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.UserPassword");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".ConfigureTool.WindowTitle"; a window that reads it
                /// once keeps that text until it reads the property again.
                /// </summary>
                public static string WindowTitle
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.WindowTitle");
                    }
                }

                /// <summary>
                /// The key repeats this property's name after ".ConfigureTool."; the getter only
                /// returns text and performs no search of its own.
                /// </summary>
                public static string SiemensNotFound
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.SiemensNotFound");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".ConfigureTool.ConnectionMessage"; no connection is
                /// opened or checked by this property.
                /// </summary>
                public static string ConnectionMessage
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.ConnectionMessage");
                    }
                }

                /// <summary>
                /// Another message-only key; this getter does not observe connection state.
                /// </summary>
                public static string LostSiemensConnection
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.LostSiemensConnection");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".ConfigureTool.ExpiredDemoVersion"; no licence or
                /// date check happens here.
                /// </summary>
                public static string ExpiredDemoVersion
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.ExpiredDemoVersion");
                    }
                }

                /// <summary>
                /// Despite its name this property returns a string and throws nothing of its own;
                /// any exception from reading it would come from Instance or Translate.
                /// </summary>
                public static string ServerConnectionException
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.ServerConnectionException");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".ConfigureTool.ServerNotAuth"; the abbreviation is
                /// part of the key text and must stay spelled this way in the literal.
                /// </summary>
                public static string ServerNotAuth
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.ServerNotAuth");
                    }
                }

                /// <summary>
                /// Last member of ConfigureTool; the returned text holds no timestamp, so any time
                /// value has to be added by the caller.
                /// </summary>
                public static string LastUpdated
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.ConfigureTool.LastUpdated");
                    }
                }
            }

            /// <summary>
            /// Holds the largest set of keys in this file, grouped in families that share a stem
            /// and differ by suffix; stems such as Alarm, Tamper, PreAlarm, Fault and Blocked
            /// appear with the Ack, UnAck and UnReset suffixes, and not every stem also has a bare
            /// form, so any code choosing a property by stem and suffix must check that the
            /// combination exists.
            /// </summary>
            public static class OpcCodes
            {
                /// <summary>
                /// Quiet and Quiet1 are distinct properties with distinct keys ending
                /// ".OpcCodes.Quiet" and ".OpcCodes.Quiet1"; the digit is part of the key, so the
                /// two can carry different text.
                /// </summary>
                public static string Quiet
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Quiet");
                    }
                }

                /// <summary>
                /// The first run of members (AccessControl through Undefined) are single-word keys
                /// with no suffix family; each maps one name to one entry.
                /// </summary>
                public static string AccessControl
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AccessControl");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".OpcCodes.Fire"; the property holds text only and
                /// carries no code value.
                /// </summary>
                public static string Fire
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Fire");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".OpcCodes.Gas"; same one-lookup-per-read behaviour
                /// as its neighbours.
                /// </summary>
                public static string Gas
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Gas");
                    }
                }

                public static string Hardware
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Hardware");
                    }
                }

                public static string Intrusion
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Intrusion");
                    }
                }

                /// <summary>
                /// InputOutput is one key, not two; it is not built from separate Input and Output
                /// entries.
                /// </summary>
                public static string InputOutput
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.InputOutput");
                    }
                }

                public static string Management
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Management");
                    }
                }

                public static string SystemServices
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.SystemServices");
                    }
                }

                /// <summary>
                /// Undefined is an ordinary key like the others; nothing in this class routes
                /// unknown codes to it.
                /// </summary>
                public static string Undefined
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Undefined");
                    }
                }

                /// <summary>
                /// See Quiet: the key ends in ".OpcCodes.Quiet1", and renaming either property
                /// would not change which entry the other fetches.
                /// </summary>
                public static string Quiet1
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Quiet1");
                    }
                }

                /// <summary>
                /// First of the three-suffix families; within a family the declaration order varies
                /// (here UnAck, Ack, UnReset; for Test further down, UnReset, Ack, UnAck), which
                /// has no effect because each getter uses its own literal.
                /// </summary>
                public static string AlarmTamperUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmTamperUnAck");
                    }
                }

                public static string AlarmTamperAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmTamperAck");
                    }
                }

                public static string AlarmTamperUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmTamperUnReset");
                    }
                }

                /// <summary>
                /// The plain Alarm family has only suffixed forms; there is no bare Alarm property
                /// in this class.
                /// </summary>
                public static string AlarmUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmUnAck");
                    }
                }

                public static string AlarmAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmAck");
                    }
                }

                public static string AlarmUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmUnReset");
                    }
                }

                /// <summary>
                /// AlarmFault keys combine two stems before the suffix, e.g.
                /// ".OpcCodes.AlarmFaultUnAck", parallel to AlarmTamperUnAck above.
                /// </summary>
                public static string AlarmFaultUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmFaultUnAck");
                    }
                }

                public static string AlarmFaultAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmFaultAck");
                    }
                }

                public static string AlarmFaultUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlarmFaultUnReset");
                    }
                }

                /// <summary>
                /// The PreAlarm family repeats the Alarm pattern with a PreAlarm stem, so
                /// ".OpcCodes.PreAlarmUnAck" and ".OpcCodes.AlarmUnAck" are separate entries.
                /// </summary>
                public static string PreAlarmUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.PreAlarmUnAck");
                    }
                }

                public static string PreAlarmAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.PreAlarmAck");
                    }
                }

                public static string PreAlarmUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.PreAlarmUnReset");
                    }
                }

                /// <summary>
                /// PreAlarmFault mirrors AlarmFault with the PreAlarm stem; its three keys end in
                /// PreAlarmFaultUnAck, PreAlarmFaultAck and PreAlarmFaultUnReset.
                /// </summary>
                public static string PreAlarmFaultUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.PreAlarmFaultUnAck");
                    }
                }

                public static string PreAlarmFaultAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.PreAlarmFaultAck");
                    }
                }

                public static string PreAlarmFaultUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.PreAlarmFaultUnReset");
                    }
                }

                /// <summary>
                /// The Tamper stem on its own is distinct from AlarmTamper; ".OpcCodes.TamperUnAck"
                /// and ".OpcCodes.AlarmTamperUnAck" are looked up separately.
                /// </summary>
                public static string TamperUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TamperUnAck");
                    }
                }

                public static string TamperAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TamperAck");
                    }
                }

                public static string TamperUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TamperUnReset");
                    }
                }

                /// <summary>
                /// TamperFault completes the Tamper family the same way AlarmFault completes Alarm.
                /// </summary>
                public static string TamperFaultUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TamperFaultUnAck");
                    }
                }

                public static string TamperFaultAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TamperFaultAck");
                    }
                }

                public static string TamperFaultUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TamperFaultUnReset");
                    }
                }

                /// <summary>
                /// Active has its three suffixed forms plus a bare Active property below them,
                /// unlike Alarm and Tamper which have no bare form.
                /// </summary>
                public static string ActiveUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.ActiveUnAck");
                    }
                }

                public static string ActiveAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.ActiveAck");
                    }
                }

                public static string ActiveUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.ActiveUnReset");
                    }
                }

                /// <summary>
                /// The bare form resolves ".OpcCodes.Active"; it is a separate entry, not a default
                /// for the suffixed ones.
                /// </summary>
                public static string Active
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Active");
                    }
                }

                /// <summary>
                /// Test and its variants nest a second stem: Test, TestAlarm and TestActive each
                /// have their own suffix set, giving keys such as ".OpcCodes.TestAlarmAck" and
                /// ".OpcCodes.TestActiveAck".
                /// </summary>
                public static string Test
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Test");
                    }
                }

                public static string TestUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestUnReset");
                    }
                }

                public static string TestAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestAck");
                    }
                }

                public static string TestUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestUnAck");
                    }
                }

                /// <summary>
                /// TestAlarm has only suffixed forms, while TestActive further down also has a bare
                /// TestActive key.
                /// </summary>
                public static string TestAlarmUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestAlarmUnReset");
                    }
                }

                public static string TestAlarmAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestAlarmAck");
                    }
                }

                public static string TestAlarmUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestAlarmUnAck");
                    }
                }

                /// <summary>
                /// Resolves ".OpcCodes.TestActive"; its suffixed siblings follow immediately.
                /// </summary>
                public static string TestActive
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestActive");
                    }
                }

                public static string TestActiveUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestActiveUnReset");
                    }
                }

                public static string TestActiveAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestActiveAck");
                    }
                }

                public static string TestActiveUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.TestActiveUnAck");
                    }
                }

                /// <summary>
                /// Armed has no suffixed forms; only its counterpart Disarmed does.
                /// </summary>
                public static string Armed
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Armed");
                    }
                }

                /// <summary>
                /// The suffixed forms below use the stem Disarm, not Disarmed, so their keys end in
                /// DisarmUnReset, DisarmAck and DisarmUnAck; joining Disarmed with a suffix would
                /// name no property here.
                /// </summary>
                public static string Disarmed
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Disarmed");
                    }
                }

                public static string DisarmUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.DisarmUnReset");
                    }
                }

                public static string DisarmAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.DisarmAck");
                    }
                }

                public static string DisarmUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.DisarmUnAck");
                    }
                }

                /// <summary>
                /// Manual follows the Active pattern: a bare key plus UnReset, Ack and UnAck
                /// variants.
                /// </summary>
                public static string Manual
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Manual");
                    }
                }

                public static string ManualUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.ManualUnReset");
                    }
                }

                public static string ManualAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.ManualAck");
                    }
                }

                public static string ManualUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.ManualUnAck");
                    }
                }

                /// <summary>
                /// Blocked has the same bare-plus-three layout as Manual.
                /// </summary>
                public static string Blocked
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Blocked");
                    }
                }

                public static string BlockedUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.BlockedUnReset");
                    }
                }

                public static string BlockedAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.BlockedAck");
                    }
                }

                public static string BlockedUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.BlockedUnAck");
                    }
                }

                /// <summary>
                /// Anomaly has only suffixed forms; there is no bare ".OpcCodes.Anomaly" key in
                /// this class.
                /// </summary>
                public static string AnomalyUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AnomalyUnReset");
                    }
                }

                public static string AnomalyAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AnomalyAck");
                    }
                }

                public static string AnomalyUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AnomalyUnAck");
                    }
                }

                /// <summary>
                /// NotAligned and AlignmentinProgress stand alone with no suffix family.
                /// </summary>
                public static string NotAligned
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.NotAligned");
                    }
                }

                /// <summary>
                /// The lowercase "in" is part of both the identifier and the literal; the two match
                /// exactly, and it is the literal that Translate receives.
                /// </summary>
                public static string AlignmentinProgress
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.AlignmentinProgress");
                    }
                }

                /// <summary>
                /// Disconnected has a bare key plus three suffixed forms, like Manual and Blocked.
                /// </summary>
                public static string Disconnected
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.Disconnected");
                    }
                }

                public static string DisconnectedUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.DisconnectedUnReset");
                    }
                }

                public static string DisconnectedAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.DisconnectedAck");
                    }
                }

                public static string DisconnectedUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.DisconnectedUnAck");
                    }
                }

                /// <summary>
                /// The bare Fault stem has only suffixed forms here, distinct from the AlarmFault,
                /// PreAlarmFault and TamperFault keys above.
                /// </summary>
                public static string FaultUnReset
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.FaultUnReset");
                    }
                }

                public static string FaultAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.FaultAck");
                    }
                }

                public static string FaultUnAck
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.FaultUnAck");
                    }
                }

                /// <summary>
                /// Last member of OpcCodes; it stands alone, outside the Fault family despite
                /// sharing the word.
                /// </summary>
                public static string VitalityFault
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.OpcCodes.VitalityFault");
                    }
                }
            }

            /// <summary>
            /// Not partial, so every member is declared here; keys end in ".Plugin." plus the
            /// property name, under the same enclosing path as ConfigureTool and OpcCodes.
            /// </summary>
            public static class Plugin
            {
                /// <summary>
                /// Resolves the key ending in ".Plugin.Name"; it returns translated text, not the
                /// type name of any class.
                /// </summary>
                public static string Name
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.Name");
                    }
                }

                /// <summary>
                /// EventId and EventCode below are separate keys; neither is derived from the
                /// other.
                /// </summary>
                public static string EventId
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.EventId");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".Plugin.ItemFullPath"; the property holds a label
                /// only, no path value.
                /// </summary>
                public static string ItemFullPath
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.ItemFullPath");
                    }
                }

                /// <summary>
                /// Description and TechnicalText are independent entries, each fetched with its own
                /// Translate call.
                /// </summary>
                public static string Description
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.Description");
                    }
                }

                public static string TechnicalText
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.TechnicalText");
                    }
                }

                /// <summary>
                /// ItemName is distinct from ItemFullPath above; the two keys share no lookup.
                /// </summary>
                public static string ItemName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.ItemName");
                    }
                }

                /// <summary>
                /// Resolves the key ending in ".Plugin.EventCode", separate from EventId.
                /// </summary>
                public static string EventCode
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.EventCode");
                    }
                }

                /// <summary>
                /// Last member of Plugin; like the others it returns Translate's result unchanged.
                /// </summary>
                public static string SenderObjectType
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Siemens.Plugin.SenderObjectType");
                    }
                }
            }
        }

        public static partial class Integration
        {
            public static partial class RusGuard
            {
                /// <summary>
                /// Declared directly in the innermost partial class rather than in a nested one, so
                /// its key has one segment fewer than the Event keys beside it; because that class
                /// is partial, its member names share one namespace with every other declaration of
                /// the class, so no other declaration may reuse PluginName.
                /// </summary>
                public static string PluginName
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.PluginName");
                    }
                }

                /// <summary>
                /// Not partial; each member here translates a key ending in ".Event." plus its own
                /// name, under the same integration path as PluginName.
                /// </summary>
                public static class Event
                {
                    /// <summary>
                    /// EventName, EventType and EventSubType each have their own key; this class
                    /// does not relate them to EventTypeCodes or EventSubTypeCodes.
                    /// </summary>
                    public static string EventName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EventName");
                        }
                    }

                    public static string EventType
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EventType");
                        }
                    }

                    /// <summary>
                    /// Resolves the key ending in ".Event.DriverName"; it holds a label, not a
                    /// driver identifier.
                    /// </summary>
                    public static string DriverName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.DriverName");
                        }
                    }

                    /// <summary>
                    /// EmployeeGroupFullName and EmployeeGroupName are separate keys; the shorter
                    /// is not derived by cutting the longer.
                    /// </summary>
                    public static string EmployeeGroupFullName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EmployeeGroupFullName");
                        }
                    }

                    public static string EmployeeGroupName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EmployeeGroupName");
                        }
                    }

                    /// <summary>
                    /// Resolves the key ending in ".Event.Message"; it supplies a label, not
                    /// message content.
                    /// </summary>
                    public static string Message
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.Message");
                        }
                    }

                    public static string EventSubType
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EventSubType");
                        }
                    }

                    /// <summary>
                    /// EmployeeFirstName, EmployeeSecondName and EmployeeLastName are three
                    /// separate keys; none is built from the others.
                    /// </summary>
                    public static string EmployeeFirstName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EmployeeFirstName");
                        }
                    }

                    public static string EmployeeSecondName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EmployeeSecondName");
                        }
                    }

                    public static string EmployeeLastName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EmployeeLastName");
                        }
                    }

                    /// <summary>
                    /// The literal repeats the spelling EmployeeFulltName exactly, and it is a key
                    /// of its own, not a join of the three name keys above.
                    /// </summary>
                    public static string EmployeeFulltName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.EmployeeFulltName");
                        }
                    }

                    /// <summary>
                    /// Resolves the key ending in ".Event.Details"; same single lookup per read.
                    /// </summary>
                    public static string Details
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.Details");
                        }
                    }

                    /// <summary>
                    /// OperatorFullName and OperatorLogin are separate entries, parallel to the
                    /// employee name keys.
                    /// </summary>
                    public static string OperatorFullName
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.OperatorFullName");
                        }
                    }

                    public static string OperatorLogin
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.Event.OperatorLogin");
                        }
                    }
                }

                /// <summary>
                /// Holds four keys, Information, Warning, Error and Alarm; nothing here maps an
                /// incoming type value to one of them, the class only supplies the text for each.
                /// </summary>
                public static class EventTypeCodes
                {
                    public static string Information
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventTypeCodes.Information");
                        }
                    }

                    public static string Warning
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventTypeCodes.Warning");
                        }
                    }

                    /// <summary>
                    /// Resolves the key ending in ".EventTypeCodes.Error"; reading it throws
                    /// nothing of its own.
                    /// </summary>
                    public static string Error
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventTypeCodes.Error");
                        }
                    }

                    /// <summary>
                    /// This Alarm key lives under EventTypeCodes and is unrelated to the Alarm stem
                    /// in OpcCodes; the two paths differ, so they resolve to different entries.
                    /// </summary>
                    public static string Alarm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventTypeCodes.Alarm");
                        }
                    }
                }

                /// <summary>
                /// Holds two keys, Employee and Operator, each under ".EventLog."; like Event and
                /// EventTypeCodes this class is not partial.
                /// </summary>
                public static class EventLog
                {
                    public static string Employee
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventLog.Employee");
                        }
                    }

                    /// <summary>
                    /// Resolves the key ending in ".EventLog.Operator", separate from the Event
                    /// keys that also mention operators.
                    /// </summary>
                    public static string Operator
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventLog.Operator");
                        }
                    }
                }

                public static partial class EventSubTypeCodes
                {
                    /// <summary>
                    /// EventSubTypeCodes is partial, so its member names are shared with any other
                    /// declaration of it; members here form two families by prefix, Controller and
                    /// AccessPoint, each key ending in ".EventSubTypeCodes." plus the name.
                    /// </summary>
                    public static string DeviceStateChanged
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.DeviceStateChanged");
                        }
                    }

                    public static string DriverMethodCall
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.DriverMethodCall");
                        }
                    }

                    /// <summary>
                    /// ControllerTamperAlarm and ControllerTamperNorm form a pair with separate
                    /// keys; neither getter refers to the other.
                    /// </summary>
                    public static string ControllerTamperAlarm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerTamperAlarm");
                        }
                    }

                    public static string ControllerTamperNorm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerTamperNorm");
                        }
                    }

                    /// <summary>
                    /// ControllerPowerNorm and ControllerPowerBackup pair up the same way as the
                    /// tamper keys above.
                    /// </summary>
                    public static string ControllerPowerNorm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerPowerNorm");
                        }
                    }

                    public static string ControllerPowerBackup
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerPowerBackup");
                        }
                    }

                    /// <summary>
                    /// ControllerAccumulatorNorm and ControllerAccumulatorDischarged are another
                    /// independent pair.
                    /// </summary>
                    public static string ControllerAccumulatorNorm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerAccumulatorNorm");
                        }
                    }

                    public static string ControllerAccumulatorDischarged
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerAccumulatorDischarged");
                        }
                    }

                    /// <summary>
                    /// This key and ControllerPowerChannelEndShortCircuit differ only by the word
                    /// End; both literals must keep that difference for the two properties to
                    /// return different entries.
                    /// </summary>
                    public static string ControllerPowerChannelShortCircuit
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerPowerChannelShortCircuit");
                        }
                    }

                    public static string ControllerPowerChannelEndShortCircuit
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerPowerChannelEndShortCircuit");
                        }
                    }

                    /// <summary>
                    /// Last of the Controller family; AccessPoint keys follow.
                    /// </summary>
                    public static string ControllerHardwareFailure
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.ControllerHardwareFailure");
                        }
                    }

                    /// <summary>
                    /// AccessPoint keys make up the rest of the class; each is a plain lookup with
                    /// no shared helper.
                    /// </summary>
                    public static string AccessPointAlarm
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointAlarm");
                        }
                    }

                    public static string AccessPointBroken
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointBroken");
                        }
                    }

                    /// <summary>
                    /// AccessPointArmedGuard and AccessPointDisarmedGuard pair up like the Armed
                    /// and Disarmed keys in OpcCodes, but under a different path, so they resolve
                    /// to different entries.
                    /// </summary>
                    public static string AccessPointArmedGuard
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointArmedGuard");
                        }
                    }

                    public static string AccessPointDisarmedGuard
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDisarmedGuard");
                        }
                    }

                    /// <summary>
                    /// AccessPointBlocked and AccessPointUnblocked are separate keys; neither is
                    /// produced by negating the other.
                    /// </summary>
                    public static string AccessPointBlocked
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointBlocked");
                        }
                    }

                    public static string AccessPointUnblocked
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointUnblocked");
                        }
                    }

                    /// <summary>
                    /// The DeniedAccess, BlockDeniedAccess and DeniedSensor keys are parallel
                    /// variants, each with its own literal.
                    /// </summary>
                    public static string AccessPointArmGuardDeniedAccess
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointArmGuardDeniedAccess");
                        }
                    }

                    public static string AccessPointBlockDeniedAccess
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointBlockDeniedAccess");
                        }
                    }

                    public static string AccessPointArmGuardDeniedSensor
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointArmGuardDeniedSensor");
                        }
                    }

                    /// <summary>
                    /// AccessPointEmergencyOpened, AccessPointEmergencyEnd and
                    /// AccessPointEmergencyEndDeniedButton share a stem but are looked up
                    /// independently.
                    /// </summary>
                    public static string AccessPointEmergencyOpened
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEmergencyOpened");
                        }
                    }

                    public static string AccessPointEmergencyEnd
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEmergencyEnd");
                        }
                    }

                    public static string AccessPointEmergencyEndDeniedButton
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEmergencyEndDeniedButton");
                        }
                    }

                    /// <summary>
                    /// AccessPointPassDenied and AccessPointPassRefused further down are two
                    /// different keys.
                    /// </summary>
                    public static string AccessPointPassDenied
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointPassDenied");
                        }
                    }

                    public static string AccessPointKeyQuery
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointKeyQuery");
                        }
                    }

                    /// <summary>
                    /// Entry, Exit, ExitByCardReceiver and PassUnknown form a set that repeats
                    /// below with FirstPerson and SecondPerson inserted, e.g.
                    /// ".AccessPointFirstPersonEntry" and ".AccessPointSecondPersonEntry".
                    /// </summary>
                    public static string AccessPointEntry
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEntry");
                        }
                    }

                    public static string AccessPointExit
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointExit");
                        }
                    }

                    public static string AccessPointExitByCardReceiver
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointExitByCardReceiver");
                        }
                    }

                    public static string AccessPointPassUnknown
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointPassUnknown");
                        }
                    }

                    /// <summary>
                    /// The FirstPerson variants mirror the plain Entry, Exit, ExitByCardReceiver
                    /// and PassUnknown keys one for one, each with its own literal.
                    /// </summary>
                    public static string AccessPointFirstPersonEntry
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointFirstPersonEntry");
                        }
                    }

                    public static string AccessPointFirstPersonExit
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointFirstPersonExit");
                        }
                    }

                    public static string AccessPointFirstPersonExitByCardReceiver
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointFirstPersonExitByCardReceiver");
                        }
                    }

                    public static string AccessPointFirstPersonPassUnknown
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointFirstPersonPassUnknown");
                        }
                    }

                    /// <summary>
                    /// The SecondPerson variants repeat the same four suffixes as FirstPerson, so
                    /// changing one set without the other breaks that parallel naming.
                    /// </summary>
                    public static string AccessPointSecondPersonEntry
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointSecondPersonEntry");
                        }
                    }

                    public static string AccessPointSecondPersonExit
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointSecondPersonExit");
                        }
                    }

                    public static string AccessPointSecondPersonExitByCardReceiver
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointSecondPersonExitByCardReceiver");
                        }
                    }

                    public static string AccessPointSecondPersonPassUnknown
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointSecondPersonPassUnknown");
                        }
                    }

                    public static string AccessPointPassRefused
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointPassRefused");
                        }
                    }

                    /// <summary>
                    /// Resolves the key ending in
                    /// ".EventSubTypeCodes.AccessPointEnteredPinUnderCompulsion"; it supplies text
                    /// only and carries no PIN data.
                    /// </summary>
                    public static string AccessPointEnteredPinUnderCompulsion
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEnteredPinUnderCompulsion");
                        }
                    }

                    /// <summary>
                    /// Last key in the file; like every other property it returns Translate's
                    /// result for its own fixed key and keeps no state.
                    /// </summary>
                    public static string AccessPointDoorLeftOpened
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorLeftOpened");
                        }
                    }
                }
            }
        }
    }
}
