/*
 * Serves the GUI's display texts as read-only static string properties, grouped into nested static
 * classes by screen or feature. Each getter passes a dotted key to
 * LocalizationManager.Instance.Translate and returns the result. The key's segments repeat the
 * class nesting path and then the property name, so GUI.Tracker.BindingUtils.Up looks up
 * "GUI.Tracker.BindingUtils.Up". Nothing is stored, so every read performs a fresh lookup through
 * the shared Instance. The trailing comment on each property repeats its key with underscores in
 * place of dots.
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        /// <summary>
        /// Every key here starts with "GUI.SetupNetworkPorts.", which is a different segment from
        /// "GUI.SetupNetworkPortsWindow." below. One class name is a prefix of the other, but
        /// Translate receives whole strings. So a key under one class never matches a key under the
        /// other.
        /// </summary>
        public static class SetupNetworkPorts
        {
            /// <summary>
            /// The getter is the only accessor, so callers can read the text but never assign it.
            /// To add a text, copy a property, then change both its name and its key literal. Only
            /// the literal decides what Translate receives; the property name plays no part in the
            /// lookup.
            /// </summary>
            static public string AllFieldsRequired // GUI_SetupNetworkPorts_AllFieldsRequired
            {
                // LocalizationManager.Instance is read again inside every call rather than
                // captured once. The getter therefore uses whatever object Instance returns at the
                // moment of the read, not at the moment this class is first touched.
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPorts.AllFieldsRequired"); }
            }
            /// <summary>
            /// The trailing comment is plain text that the compiler ignores. Nothing ties it to the
            /// literal below, so if the key changes, the comment has to be edited by hand to keep
            /// matching it.
            /// </summary>
            static public string NetworkPortsStatus // GUI_SetupNetworkPorts_NetworkPortsStatus
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPorts.NetworkPortsStatus"); }
            }
            static public string AllPortsAvailable // GUI_SetupNetworkPorts_AllPortsAvailable
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPorts.AllPortsAvailable"); }
            }
            static public string SomePortsClosed // GUI_SetupNetworkPorts_SomePortsClosed
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPorts.SomePortsClosed"); }
            }
            /// <summary>
            /// The keys of this property and the next differ only by the "Title" suffix, so they
            /// are two independent lookups. The spelling "Availibility" is passed to Translate
            /// exactly as written, and any change to it changes the key being looked up.
            /// </summary>
            static public string CheckPortsAvailibilityTitle // GUI_SetupNetworkPorts_CheckPortsAvailibilityTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPorts.CheckPortsAvailibilityTitle"); }
            }
            static public string CheckPortsAvailibility // GUI_SetupNetworkPorts_CheckPortsAvailibility
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPorts.CheckPortsAvailibility"); }
            }
            /// <summary>
            /// This key begins with the full text of the SomePortsClosed key above, but the two are
            /// still separate entries. A lookup matches the whole string, not a leading part of it.
            /// </summary>
            static public string SomePortsClosedOrInaccessible // GUI_SetupNetworkPorts_SomePortsClosedOrInaccessible
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPorts.SomePortsClosedOrInaccessible"); }
            }
        }
        
        /// <summary>
        /// The five keys here all carry the "SetupNetworkPortsWindow" segment. For example, Title
        /// resolves through "GUI.SetupNetworkPortsWindow.Title", which does not collide with the
        /// Title property of ClientMenuItemPC further down.
        /// </summary>
        public static class SetupNetworkPortsWindow
        {
            static public string Title // GUI_SetupNetworkPortsWindow_Title
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPortsWindow.Title"); }
            }
            /// <summary>
            /// Default is a legal identifier because only lowercase "default" is a C# keyword. The
            /// key literal keeps the same capitalised spelling.
            /// </summary>
            static public string Default // GUI_SetupNetworkPortsWindow_Default
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPortsWindow.Default"); }
            }
            static public string PortUnavailable // GUI_SetupNetworkPortsWindow_PortUnavailable
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPortsWindow.PortUnavailable"); }
            }
            static public string PortNotVerified // GUI_SetupNetworkPortsWindow_PortNotVerified
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPortsWindow.PortNotVerified"); }
            }
            /// <summary>
            /// Compare CheckPortsAvailibility in SetupNetworkPorts. The two keys use a different
            /// word order, a different spelling and a different class segment, so nothing shared
            /// here makes them return the same text.
            /// </summary>
            static public string CheckAvailabilityPorts // GUI_SetupNetworkPortsWindow_CheckAvailabilityPorts
            {
                get { return LocalizationManager.Instance.Translate("GUI.SetupNetworkPortsWindow.CheckAvailabilityPorts"); }
            }
        }

        /// <summary>
        /// The segment is written "TimeLine" with a capital L, and the key keeps that casing. A
        /// translation entry spelled "Timeline" would be a different string from the one passed
        /// here.
        /// </summary>
        public static class TimeLine
        {
            static public string TooltipTimeSpanHint // GUI_TimeLine_TooltipTimeSpanHint
            {
                get { return LocalizationManager.Instance.Translate("GUI.TimeLine.TooltipTimeSpanHint"); }
            }
            /// <summary>
            /// CollapseAll and ExpandAll are looked up separately. Neither text is derived from the
            /// other in this code, so each needs its own entry.
            /// </summary>
            static public string CollapseAll // GUI_TimeLine_CollapseAll
            {
                get { return LocalizationManager.Instance.Translate("GUI.TimeLine.CollapseAll"); }
            }
            static public string ExpandAll // GUI_TimeLine_ExpandAll
            {
                get { return LocalizationManager.Instance.Translate("GUI.TimeLine.ExpandAll"); }
            }
        }

        /// <summary>
        /// Tracker declares no properties of its own, only nested classes. Every key below it
        /// therefore has four segments, "GUI.Tracker.&lt;class&gt;.&lt;property&gt;", one more than
        /// the keys of the sibling classes such as TimeLine.
        /// </summary>
        public static class Tracker
        {
            /// <summary>
            /// This class holds a single text, reached from calling code as
            /// GUI.Tracker.AlertCommonControl.VehicleCategories. That access path and the key
            /// string line up segment for segment.
            /// </summary>
            public static class AlertCommonControl
            {
                static public string VehicleCategories // GUI_Tracker_AlertCommonControl_VehicleCategories
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.AlertCommonControl.VehicleCategories"); }
                }
            }
            
            /// <summary>
            /// The six keys here end in short one-word segments. Up, for example, is read as
            /// "GUI.Tracker.BindingUtils.Up" and Down as "GUI.Tracker.BindingUtils.Down".
            /// </summary>
            public static class BindingUtils
            {
                static public string Up // GUI_Tracker_BindingUtils_Up
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.BindingUtils.Up"); }
                }
                static public string Down // GUI_Tracker_BindingUtils_Down
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.BindingUtils.Down"); }
                }
                /// <summary>
                /// Rename and Delete below are independent lookups, each producing its own text per
                /// read.
                /// </summary>
                static public string Rename // GUI_Tracker_BindingUtils_Rename
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.BindingUtils.Rename"); }
                }
                static public string Delete // GUI_Tracker_BindingUtils_Delete
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.BindingUtils.Delete"); }
                }
                /// <summary>
                /// AddLine and AddZone share the "Add" stem only in their names. Their keys end in
                /// different segments, so they are separate entries.
                /// </summary>
                static public string AddLine // GUI_Tracker_BindingUtils_AddLine
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.BindingUtils.AddLine"); }
                }
                static public string AddZone // GUI_Tracker_BindingUtils_AddZone
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.BindingUtils.AddZone"); }
                }
            }

            /// <summary>
            /// Title here and Title in SetupNetworkPortsWindow have the same name but different
            /// enclosing classes. Their keys therefore differ ("GUI.Tracker.ClientMenuItemPC.Title"
            /// against "GUI.SetupNetworkPortsWindow.Title"), and an unqualified Title inside either
            /// class resolves to its own property.
            /// </summary>
            public static class ClientMenuItemPC
            {
                static public string ItemName // GUI_Tracker_ClientMenuItemPC_ItemName
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ClientMenuItemPC.ItemName"); }
                }
                static public string Title // GUI_Tracker_ClientMenuItemPC_Title
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ClientMenuItemPC.Title"); }
                }
            }
            
            /// <summary>
            /// The two keys differ only in their final "Min" and "Max" letters after
            /// "WrongSizesError". Because the literals are whole strings, each is looked up on its
            /// own.
            /// </summary>
            public static class DetectorThresholdsSetterEditor
            {
                static public string WrongSizesErrorMin // GUI_Tracker_DetectorThresholdsSetterEditor_WrongSizesErrorMin
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.DetectorThresholdsSetterEditor.WrongSizesErrorMin"); }
                }
                static public string WrongSizesErrorMax // GUI_Tracker_DetectorThresholdsSetterEditor_WrongSizesErrorMax
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.DetectorThresholdsSetterEditor.WrongSizesErrorMax"); }
                }
            }
            
            /// <summary>
            /// This class's single key has the four segments GUI, Tracker, DialogWindow and
            /// Warning.
            /// </summary>
            public static class DialogWindow
            {
                static public string Warning // GUI_Tracker_DialogWindow_Warning
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.DialogWindow.Warning"); }
                }
            }
            
            /// <summary>
            /// At twenty properties this is the largest class under Tracker. All of its keys begin
            /// "GUI.Tracker.MainWindowPC.".
            /// </summary>
            public static class MainWindowPC
            {
                static public string HourLabel // GUI_Tracker_MainWindowPC_HourLabel
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.HourLabel"); }
                }
                static public string EnteringExiting // GUI_Tracker_MainWindowPC_EnteringExiting
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.EnteringExiting"); }
                }
                /// <summary>
                /// Entering and Exiting here look up different keys from PeopleDirectionEntering
                /// and PeopleDirectionExiting further down. Editing one pair's translation does not
                /// change the other pair.
                /// </summary>
                static public string Entering // GUI_Tracker_MainWindowPC_Entering
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.Entering"); }
                }
                static public string Exiting // GUI_Tracker_MainWindowPC_Exiting
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.Exiting"); }
                }
                /// <summary>
                /// Inside is an ordinary identifier, and its key ends with the same segment as the
                /// property name.
                /// </summary>
                static public string Inside // GUI_Tracker_MainWindowPC_Inside
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.Inside"); }
                }
                /// <summary>
                /// The "ShowMessage" prefix is part of both the property name and the key. Renaming
                /// the property to drop it would leave the key unchanged, and the key keeps the
                /// prefix unless the literal is edited too.
                /// </summary>
                static public string ShowMessageNegativePersons // GUI_Tracker_MainWindowPC_ShowMessageNegativePersons
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageNegativePersons"); }
                }
                static public string ShowMessageNoChannels // GUI_Tracker_MainWindowPC_ShowMessageNoChannels
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageNoChannels"); }
                }
                /// <summary>
                /// ShowMessageWrongTime and ShowMessageBigTime have counterparts in Report named
                /// MessageWrongTime and MessageBigTime. Those keys differ in the class segment and
                /// in the missing "Show", so each text is kept up separately.
                /// </summary>
                static public string ShowMessageWrongTime // GUI_Tracker_MainWindowPC_ShowMessageWrongTime
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageWrongTime"); }
                }
                static public string ShowMessageBigTime // GUI_Tracker_MainWindowPC_ShowMessageBigTime
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageBigTime"); }
                }
                /// <summary>
                /// ShowMessageNoThread and ShowMessageNoData are both negative-case texts, but they
                /// look up two distinct keys.
                /// </summary>
                static public string ShowMessageNoThread // GUI_Tracker_MainWindowPC_ShowMessageNoThread
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageNoThread"); }
                }
                static public string ShowMessageNoData // GUI_Tracker_MainWindowPC_ShowMessageNoData
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageNoData"); }
                }
                /// <summary>
                /// ButtonReportExport and ReportExportFormat reorder the same words. Their keys
                /// still differ, so they resolve to two separate entries.
                /// </summary>
                static public string ButtonReportExport // GUI_Tracker_MainWindowPC_ButtonReportExport
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ButtonReportExport"); }
                }
                static public string ReportExportFormat // GUI_Tracker_MainWindowPC_ReportExportFormat
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ReportExportFormat"); }
                }
                /// <summary>
                /// The key literal carries the spelling "Unsuccessfull" and is passed to Translate
                /// exactly as spelled.
                /// </summary>
                static public string ShowMessageUnsuccessfullExport // GUI_Tracker_MainWindowPC_ShowMessageUnsuccessfullExport
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageUnsuccessfullExport"); }
                }
                /// <summary>
                /// ExcelExportTime and ExcelExportAllChannels share the "ExcelExport" stem in both
                /// name and key. As whole strings they remain two unrelated lookups.
                /// </summary>
                static public string ExcelExportTime // GUI_Tracker_MainWindowPC_ExcelExportTime
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ExcelExportTime"); }
                }
                static public string ExcelExportAllChannels // GUI_Tracker_MainWindowPC_ExcelExportAllChannels
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ExcelExportAllChannels"); }
                }
                /// <summary>
                /// This key is separate from ShowMessageNegativePersons above. The two share
                /// "ShowMessage" and "Persons" but differ in the middle word.
                /// </summary>
                static public string ShowMessageNoPersons // GUI_Tracker_MainWindowPC_ShowMessageNoPersons
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ShowMessageNoPersons"); }
                }
                /// <summary>
                /// The two "PeopleDirection" keys run parallel to Entering and Exiting above, yet
                /// resolve independently, as the longer key segments show.
                /// </summary>
                static public string PeopleDirectionEntering // GUI_Tracker_MainWindowPC_PeopleDirectionEntering
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.PeopleDirectionEntering"); }
                }
                static public string PeopleDirectionExiting // GUI_Tracker_MainWindowPC_PeopleDirectionExiting
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.PeopleDirectionExiting"); }
                }
                /// <summary>
                /// ResetCounters is the last key in this class. Its full string is
                /// "GUI.Tracker.MainWindowPC.ResetCounters".
                /// </summary>
                static public string ResetCounters // GUI_Tracker_MainWindowPC_ResetCounters
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.MainWindowPC.ResetCounters"); }
                }
            }

            /// <summary>
            /// ShowMiscSettings and HideMiscSettings are two independent entries. Nothing here
            /// toggles between them; any choice between the two texts rests with the code that
            /// reads them.
            /// </summary>
            public static class PCSettingsControl
            {
                static public string ShowMiscSettings // GUI_Tracker_PCSettingsControl_ShowMiscSettings
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.PCSettingsControl.ShowMiscSettings"); }
                }
                static public string HideMiscSettings // GUI_Tracker_PCSettingsControl_HideMiscSettings
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.PCSettingsControl.HideMiscSettings"); }
                }
                /// <summary>
                /// HumanSize here and ObjSize in SizeEditor below sit under different class
                /// segments. They are unrelated keys.
                /// </summary>
                static public string HumanSize // GUI_Tracker_PCSettingsControl_HumanSize
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.PCSettingsControl.HumanSize"); }
                }
            }

            /// <summary>
            /// SettingsChannelControl and SettingsChannelControlPC differ only by the trailing "PC"
            /// in their class segment. Texts under one name are not found under the other.
            /// </summary>
            public static class SettingsChannelControl
            {
                static public string WindowName // GUI_Tracker_SettingsChannelControl_WindowName
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControl.WindowName"); }
                }
                static public string ShowMessageMinZoneWrong // GUI_Tracker_SettingsChannelControl_ShowMessageMinZoneWrong
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControl.ShowMessageMinZoneWrong"); }
                }
                static public string ShowMessageZoneWrong // GUI_Tracker_SettingsChannelControl_ShowMessageZoneWrong
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControl.ShowMessageZoneWrong"); }
                }
                /// <summary>
                /// The key keeps the mixed-case spelling "Gpu". Translate receives that exact
                /// casing.
                /// </summary>
                static public string GpuNotFound // GUI_Tracker_SettingsChannelControl_GpuNotFound
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControl.GpuNotFound"); }
                }
                /// <summary>
                /// ShowMessageTimeExceeded is this class's last key. It resolves to
                /// "GUI.Tracker.SettingsChannelControl.ShowMessageTimeExceeded".
                /// </summary>
                static public string ShowMessageTimeExceeded // GUI_Tracker_SettingsChannelControl_ShowMessageTimeExceeded
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControl.ShowMessageTimeExceeded"); }
                }
            }
            
            /// <summary>
            /// This class holds twelve texts, all prefixed "GUI.Tracker.SettingsChannelControlPC.".
            /// The "PC" segment is what keeps them apart from the SettingsChannelControl keys
            /// above.
            /// </summary>
            public static class SettingsChannelControlPC
            {
                static public string DialogWindowName // GUI_Tracker_SettingsChannelControlPC_DialogWindowName
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.DialogWindowName"); }
                }
                static public string UsingDeprecatedSettings // GUI_Tracker_SettingsChannelControlPC_UsingDeprecatedSettings
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.UsingDeprecatedSettings"); }
                }
                /// <summary>
                /// This key and the next are passed with the spelling "Innternal". They differ only
                /// by the trailing "2", which is part of both the property name and the key, so
                /// they are two separate lookups.
                /// </summary>
                static public string ShowMessageInnternalError // GUI_Tracker_SettingsChannelControlPC_ShowMessageInnternalError
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.ShowMessageInnternalError"); }
                }
                static public string ShowMessageInnternalError2 // GUI_Tracker_SettingsChannelControlPC_ShowMessageInnternalError2
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.ShowMessageInnternalError2"); }
                }
                static public string ShowMessageWrongPoints // GUI_Tracker_SettingsChannelControlPC_ShowMessageWrongPoints
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.ShowMessageWrongPoints"); }
                }
                /// <summary>
                /// The capitalisation in "AutoSavePCDataToCsvFile" is carried into the key
                /// unchanged.
                /// </summary>
                static public string AutoSavePCDataToCsvFile // GUI_Tracker_SettingsChannelControlPC_AutoSavePCDataToCsvFile
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.AutoSavePCDataToCsvFile"); }
                }
                /// <summary>
                /// The four "PCUnload" keys here share a stem but end in Period, Frequency, Path
                /// and ChooseDir. Each is looked up on its own.
                /// </summary>
                static public string PCUnloadPeriod // GUI_Tracker_SettingsChannelControlPC_PCUnloadPeriod
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.PCUnloadPeriod"); }
                }
                static public string PCUnloadFrequency // GUI_Tracker_SettingsChannelControlPC_PCUnloadFrequency
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.PCUnloadFrequency"); }
                }
                static public string PCUnloadPath // GUI_Tracker_SettingsChannelControlPC_PCUnloadPath
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.PCUnloadPath"); }
                }
                static public string PCUnloadChooseDir // GUI_Tracker_SettingsChannelControlPC_PCUnloadChooseDir
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.PCUnloadChooseDir"); }
                }
                /// <summary>
                /// SizeNotChanged lives under SettingsChannelControlPC. It is not connected to the
                /// SizeEditor class that follows.
                /// </summary>
                static public string SizeNotChanged // GUI_Tracker_SettingsChannelControlPC_SizeNotChanged
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.SizeNotChanged"); }
                }
                /// <summary>
                /// SwitchingToOpticalFlow is the final entry of SettingsChannelControlPC.
                /// </summary>
                static public string SwitchingToOpticalFlow // GUI_Tracker_SettingsChannelControlPC_SwitchingToOpticalFlow
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SettingsChannelControlPC.SwitchingToOpticalFlow"); }
                }
            }
            
            /// <summary>
            /// SizeEditor holds one key, "GUI.Tracker.SizeEditor.ObjSize".
            /// </summary>
            public static class SizeEditor
            {
                static public string ObjSize // GUI_Tracker_SizeEditor_ObjSize
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.SizeEditor.ObjSize"); }
                }
            }

            /// <summary>
            /// The ResetPeriod names put their digits after a letter prefix, because a C#
            /// identifier cannot start with a digit. The same digits appear verbatim in the keys,
            /// for example "GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriod12Hour".
            /// </summary>
            public static class ZeroTimeSetterPCControl
            {
                static public string LabelZeroTime // GUI_Tracker_ZeroTimeSetterPCControl_LabelZeroTime
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ZeroTimeSetterPCControl.LabelZeroTime"); }
                }
                /// <summary>
                /// LabelZeroTime and LabelResetPeriod share only the "Label" prefix. Each resolves
                /// to its own entry.
                /// </summary>
                static public string LabelResetPeriod // GUI_Tracker_ZeroTimeSetterPCControl_LabelResetPeriod
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ZeroTimeSetterPCControl.LabelResetPeriod"); }
                }
                /// <summary>
                /// ResetPeriodNoReset ends in a word where the three keys after it end in digits
                /// and a unit. It is still an ordinary key in the same class.
                /// </summary>
                static public string ResetPeriodNoReset // GUI_Tracker_ZeroTimeSetterPCControl_ResetPeriodNoReset
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriodNoReset"); }
                }
                static public string ResetPeriod12Hour // GUI_Tracker_ZeroTimeSetterPCControl_ResetPeriod12Hour
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriod12Hour"); }
                }
                static public string ResetPeriod1Day // GUI_Tracker_ZeroTimeSetterPCControl_ResetPeriod1Day
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriod1Day"); }
                }
                static public string ResetPeriod7Day // GUI_Tracker_ZeroTimeSetterPCControl_ResetPeriod7Day
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriod7Day"); }
                }
            }
            
            /// <summary>
            /// ZoneEditor's single key, "GUI.Tracker.ZoneEditor.Zones", is the last one nested
            /// under Tracker.
            /// </summary>
            public static class ZoneEditor
            {
                static public string Zones // GUI_Tracker_ZoneEditor_Zones
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Tracker.ZoneEditor.Zones"); }
                }
            }
        }

        /// <summary>
        /// PlansViewer's six keys all have three segments, beginning "GUI.PlansViewer.", because
        /// the class sits directly under GUI.
        /// </summary>
        public static class PlansViewer
        {
            /// <summary>
            /// ApplyButtonText is unrelated to ToolPanel.Apply at the end of the file. The two
            /// differ in both class segment and final segment.
            /// </summary>
            static public string ApplyButtonText // GUI_PlansViewer_ApplyButtonText
            {
                get { return LocalizationManager.Instance.Translate("GUI.PlansViewer.ApplyButtonText"); }
            }
            static public string PluginsSettingsExpanderTitle // GUI_PlansViewer_PluginsSettingsExpanderTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.PlansViewer.PluginsSettingsExpanderTitle"); }
            }
            static public string AdditionalDisplaySettings // GUI_PlansViewer_AdditionalDisplaySettings
            {
                get { return LocalizationManager.Instance.Translate("GUI.PlansViewer.AdditionalDisplaySettings"); }
            }
            static public string SelectPlan // GUI_PlansViewer_SelectPlan
            {
                get { return LocalizationManager.Instance.Translate("GUI.PlansViewer.SelectPlan"); }
            }
            /// <summary>
            /// The final segment keeps the name exactly as written, including its leading "Rt".
            /// </summary>
            static public string RtFieldOfViewPictureProviderName // GUI_PlansViewer_RtFieldOfViewPictureProviderName
            {
                get { return LocalizationManager.Instance.Translate("GUI.PlansViewer.RtFieldOfViewPictureProviderName"); }
            }
            static public string PlansFullScreen // GUI_PlansViewer_PlansFullScreen
            {
                get { return LocalizationManager.Instance.Translate("GUI.PlansViewer.PlansFullScreen"); }
            }
        }
        
        /// <summary>
        /// EventsWindow declares forty-three properties directly and one nested class, Export. The
        /// direct keys have three segments and the Export keys four.
        /// </summary>
        public static class EventsWindow
        {
            /// <summary>
            /// NewCount and NoNewCount differ by the "No" inserted in the middle. They are
            /// whole-string keys, so neither is derived from the other.
            /// </summary>
            static public string NewCount // GUI_EventsWindow_NewCount
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.NewCount"); }
            }
            /// <summary>
            /// No is a valid identifier, and its key "GUI.EventsWindow.No" ends in the same two
            /// letters.
            /// </summary>
            static public string No // GUI_EventsWindow_No
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.No"); }
            }
            static public string NoNewCount // GUI_EventsWindow_NoNewCount
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.NoNewCount"); }
            }
            /// <summary>
            /// The keys InfoType, AlarmType and ErrorType share the "Type" ending. Each is still a
            /// distinct lookup.
            /// </summary>
            static public string InfoType // GUI_EventsWindow_InfoType
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.InfoType"); }
            }
            static public string AlarmType // GUI_EventsWindow_AlarmType
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.AlarmType"); }
            }
            static public string ErrorType // GUI_EventsWindow_ErrorType
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ErrorType"); }
            }
            /// <summary>
            /// Channel and Event here are separate from Export.Channel and Export.Event further
            /// down, because the nested class adds an "Export" segment to its keys.
            /// </summary>
            static public string Channel // GUI_EventsWindow_Channel
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Channel"); }
            }
            static public string Event // GUI_EventsWindow_Event
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Event"); }
            }
            static public string EventType // GUI_EventsWindow_EventType
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.EventType"); }
            }
            static public string EventDescription // GUI_EventsWindow_EventDescription
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.EventDescription"); }
            }
            static public string MoreEvents // GUI_EventsWindow_MoreEvents
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.MoreEvents"); }
            }
            static public string Loading // GUI_EventsWindow_Loading
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Loading"); }
            }
            /// <summary>
            /// Desc is used as it stands. Its key is "GUI.EventsWindow.Desc".
            /// </summary>
            static public string Desc // GUI_EventsWindow_Desc
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Desc"); }
            }
            static public string NoCameraEvents // GUI_EventsWindow_NoCameraEvents
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.NoCameraEvents"); }
            }
            /// <summary>
            /// The four "TreeHeader" keys below share that ending but differ in the word before it.
            /// </summary>
            static public string ChannelsTreeHeader // GUI_EventsWindow_ChannelsTreeHeader
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ChannelsTreeHeader"); }
            }
            static public string EventsTreeHeader // GUI_EventsWindow_EventsTreeHeader
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.EventsTreeHeader"); }
            }
            static public string InitiatorTreeHeader // GUI_EventsWindow_InitiatorTreeHeader
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.InitiatorTreeHeader"); }
            }
            static public string EventTypeTreeHeader // GUI_EventsWindow_EventTypeTreeHeader
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.EventTypeTreeHeader"); }
            }
            static public string LastEvents // GUI_EventsWindow_LastEvents
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.LastEvents"); }
            }
            /// <summary>
            /// Interval is distinct from Report.TimeInterval further down. Both the class segment
            /// and the final segment differ.
            /// </summary>
            static public string Interval // GUI_EventsWindow_Interval
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Interval"); }
            }
            /// <summary>
            /// EventInit here and Init in the nested Export class resolve to different keys,
            /// "GUI.EventsWindow.EventInit" and "GUI.EventsWindow.Export.Init".
            /// </summary>
            static public string EventInit // GUI_EventsWindow_EventInit
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.EventInit"); }
            }
            /// <summary>
            /// SelectAll and UnselectAll, further down, are independent entries, each looked up on
            /// its own.
            /// </summary>
            static public string SelectAll // GUI_EventsWindow_SelectAll
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.SelectAll"); }
            }
            static public string NoCameraImage // GUI_EventsWindow_NoCameraImage
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.NoCameraImage"); }
            }
            /// <summary>
            /// The five "Error" keys below differ only in their suffix: Channels, Events,
            /// Initiators, InfoTypes and Search.
            /// </summary>
            static public string ErrorChannels // GUI_EventsWindow_ErrorChannels
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ErrorChannels"); }
            }
            static public string ErrorEvents // GUI_EventsWindow_ErrorEvents
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ErrorEvents"); }
            }
            static public string ErrorInitiators // GUI_EventsWindow_ErrorInitiators
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ErrorInitiators"); }
            }
            static public string ErrorInfoTypes // GUI_EventsWindow_ErrorInfoTypes
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ErrorInfoTypes"); }
            }
            static public string ErrorSearch // GUI_EventsWindow_ErrorSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ErrorSearch"); }
            }
            static public string BeginSearch // GUI_EventsWindow_BeginSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.BeginSearch"); }
            }
            /// <summary>
            /// Inside the nested Export class, an unqualified Time resolves to Export.Time, not to
            /// this property. Code placed in Export that needs this text must write
            /// EventsWindow.Time.
            /// </summary>
            static public string Time // GUI_EventsWindow_Time
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Time"); }
            }
            static public string Header // GUI_EventsWindow_Header
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Header"); }
            }
            static public string UnselectAll // GUI_EventsWindow_UnselectAll
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.UnselectAll"); }
            }
            /// <summary>
            /// SortAncs is passed to Translate as spelled. Its key is "GUI.EventsWindow.SortAncs".
            /// </summary>
            static public string SortAncs // GUI_EventsWindow_SortAncs
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.SortAncs"); }
            }
            static public string ChannelsSearch // GUI_EventsWindow_ChannelsSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ChannelsSearch"); }
            }
            static public string EventsSearch // GUI_EventsWindow_EventsSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.EventsSearch"); }
            }
            /// <summary>
            /// FilterEvent and ExcludeFilter do not mirror each other in wording the way
            /// FilterChannel and ExcludeChannel do. All four are separate keys.
            /// </summary>
            static public string FilterEvent // GUI_EventsWindow_FilterEvent
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.FilterEvent"); }
            }
            static public string ExcludeFilter // GUI_EventsWindow_ExcludeFilter
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ExcludeFilter"); }
            }
            static public string FilterChannel // GUI_EventsWindow_FilterChannel
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.FilterChannel"); }
            }
            static public string ExcludeChannel // GUI_EventsWindow_ExcludeChannel
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.ExcludeChannel"); }
            }
            /// <summary>
            /// TimeHours and TimeMins end in different units. Each text comes from its own lookup.
            /// </summary>
            static public string TimeHours // GUI_EventsWindow_TimeHours
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.TimeHours"); }
            }
            static public string TimeMins // GUI_EventsWindow_TimeMins
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.TimeMins"); }
            }
            static public string NoArchiveImage // GUI_EventsWindow_NoArchiveImage
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.NoArchiveImage"); }
            }
            /// <summary>
            /// NoSelect is the last direct property of EventsWindow; the Export class follows it.
            /// </summary>
            static public string NoSelect // GUI_EventsWindow_NoSelect
            {
                get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.NoSelect"); }
            }

            /// <summary>
            /// Keys here all begin "GUI.EventsWindow.Export.". A property named Export cannot be
            /// added directly to EventsWindow, because a class may not hold a member and a nested
            /// type with the same name.
            /// </summary>
            public static class Export
            {
                static public string HeaderWindow // GUI_EventsWindow_Export_HeaderWindow
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.HeaderWindow"); }
                }
                static public string OpenFile // GUI_EventsWindow_Export_OpenFile
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.OpenFile"); }
                }
                /// <summary>
                /// StartExport and StopExport are two separate lookups. Nothing here pairs or
                /// switches them.
                /// </summary>
                static public string StartExport // GUI_EventsWindow_Export_StartExport
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.StartExport"); }
                }
                static public string StopExport // GUI_EventsWindow_Export_StopExport
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.StopExport"); }
                }
                /// <summary>
                /// ExportFinished and ExportFailed begin with the same word, but each resolves on
                /// its own.
                /// </summary>
                static public string ExportFinished // GUI_EventsWindow_Export_ExportFinished
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.ExportFinished"); }
                }
                static public string ExportFailed // GUI_EventsWindow_Export_ExportFailed
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.ExportFailed"); }
                }
                /// <summary>
                /// SaveDialogTitle and FileSaveName both contain "Save" and are still unrelated
                /// keys.
                /// </summary>
                static public string SaveDialogTitle // GUI_EventsWindow_Export_SaveDialogTitle
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.SaveDialogTitle"); }
                }
                static public string FileSaveName // GUI_EventsWindow_Export_FileSaveName
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.FileSaveName"); }
                }
                static public string ExportButton // GUI_EventsWindow_Export_ExportButton
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.ExportButton"); }
                }
                /// <summary>
                /// Time, Channel and Event in this class repeat names from EventsWindow. Their keys
                /// carry the extra "Export" segment, for example "GUI.EventsWindow.Export.Time".
                /// </summary>
                static public string Time // GUI_EventsWindow_Export_Time
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.Time"); }
                }
                static public string Channel // GUI_EventsWindow_Export_Channel
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.Channel"); }
                }
                /// <summary>
                /// Category appears only here and has no direct counterpart in EventsWindow.
                /// </summary>
                static public string Category // GUI_EventsWindow_Export_Category
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.Category"); }
                }
                static public string Event // GUI_EventsWindow_Export_Event
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.Event"); }
                }
                static public string Init // GUI_EventsWindow_Export_Init
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.Init"); }
                }
                static public string Tooltip // GUI_EventsWindow_Export_Tooltip
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.Tooltip"); }
                }
                /// <summary>
                /// ExportToOneFile is the last key in Export.
                /// </summary>
                static public string ExportToOneFile // GUI_EventsWindow_Export_ExportToOneFile
                {
                    get { return LocalizationManager.Instance.Translate("GUI.EventsWindow.Export.ExportToOneFile"); }
                }
            }
        }
        
        /// <summary>
        /// SoundDetector's six keys all have three segments under "GUI.SoundDetector.".
        /// </summary>
        public static class SoundDetector
        {
            static public string DetectorName // GUI_SoundDetector_DetectorName
            {
                get { return LocalizationManager.Instance.Translate("GUI.SoundDetector.DetectorName"); }
            }
            static public string DetectorThresh // GUI_SoundDetector_DetectorThresh
            {
                get { return LocalizationManager.Instance.Translate("GUI.SoundDetector.DetectorThresh"); }
            }
            /// <summary>
            /// LoudSoundEventComment adds "Comment" to the LoudSoundEvent key. The two are looked
            /// up separately.
            /// </summary>
            static public string LoudSoundEvent // GUI_SoundDetector_LoudSoundEvent
            {
                get { return LocalizationManager.Instance.Translate("GUI.SoundDetector.LoudSoundEvent"); }
            }
            static public string LoudSoundEventComment // GUI_SoundDetector_LoudSoundEventComment
            {
                get { return LocalizationManager.Instance.Translate("GUI.SoundDetector.LoudSoundEventComment"); }
            }
            /// <summary>
            /// ShowIndicatorContextMenuHeader and ShowDetector share only the "Show" prefix. Each
            /// has its own entry.
            /// </summary>
            static public string ShowIndicatorContextMenuHeader // GUI_SoundDetector_ShowIndicatorContextMenuHeader
            {
                get { return LocalizationManager.Instance.Translate("GUI.SoundDetector.ShowIndicatorContextMenuHeader"); }
            }
            static public string ShowDetector // GUI_SoundDetector_ShowDetector
            {
                get { return LocalizationManager.Instance.Translate("GUI.SoundDetector.ShowDetector"); }
            }
        }
        
        /// <summary>
        /// PasswordEditor holds ten texts under "GUI.PasswordEditor.". The property names and keys
        /// pair up one to one.
        /// </summary>
        public static class PasswordEditor
        {
            static public string ChangePassword // GUI_PasswordEditor_ChangePassword
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.ChangePassword"); }
            }
            /// <summary>
            /// OldPassword, NewPassword and ConfirmPassword differ only in their first word.
            /// </summary>
            static public string OldPassword // GUI_PasswordEditor_OldPassword
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.OldPassword"); }
            }
            static public string NewPassword // GUI_PasswordEditor_NewPassword
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.NewPassword"); }
            }
            static public string ConfirmPassword // GUI_PasswordEditor_ConfirmPassword
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.ConfirmPassword"); }
            }
            /// <summary>
            /// The status keys from WrongPassword through NotSupported are independent lookups.
            /// None is derived from another.
            /// </summary>
            static public string WrongPassword // GUI_PasswordEditor_WrongPassword
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.WrongPassword"); }
            }
            static public string ChangedSuccessfully // GUI_PasswordEditor_ChangedSuccessfully
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.ChangedSuccessfully"); }
            }
            static public string ChangeFailed // GUI_PasswordEditor_ChangeFailed
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.ChangeFailed"); }
            }
            static public string EmptyPassword // GUI_PasswordEditor_EmptyPassword
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.EmptyPassword"); }
            }
            static public string PasswordMismatch // GUI_PasswordEditor_PasswordMismatch
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.PasswordMismatch"); }
            }
            static public string NotSupported // GUI_PasswordEditor_NotSupported
            {
                get { return LocalizationManager.Instance.Translate("GUI.PasswordEditor.NotSupported"); }
            }
        }
        
        /// <summary>
        /// Report declares twenty-one properties directly and one nested class, TimePreset. A
        /// property named TimePreset cannot be added to Report alongside that class, because member
        /// and nested type names may not repeat.
        /// </summary>
        public static class Report
        {
            static public string WindowTitle // GUI_Report_WindowTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.WindowTitle"); }
            }
            static public string PanelButtonLabel // GUI_Report_PanelButtonLabel
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.PanelButtonLabel"); }
            }
            static public string SelectReport // GUI_Report_SelectReport
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.SelectReport"); }
            }
            static public string BuildReport // GUI_Report_BuildReport
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.BuildReport"); }
            }
            static public string TimeInterval // GUI_Report_TimeInterval
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.TimeInterval"); }
            }
            /// <summary>
            /// The key literal carries the spelling "Chanels" and is passed to Translate unchanged.
            /// </summary>
            static public string ChanelsWithZones // GUI_Report_ChanelsWithZones
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.ChanelsWithZones"); }
            }
            static public string ExportReport // GUI_Report_ExportReport
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.ExportReport"); }
            }
            /// <summary>
            /// The key segment keeps the uppercase "JPEG" exactly as the property name has it.
            /// </summary>
            static public string ExportAsJPEG // GUI_Report_ExportAsJPEG
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.ExportAsJPEG"); }
            }
            static public string SaveOnPlan // GUI_Report_SaveOnPlan
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.SaveOnPlan"); }
            }
            static public string PrintReport // GUI_Report_PrintReport
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.PrintReport"); }
            }
            /// <summary>
            /// The "Message" keys below share that prefix. Each still looks up its own entry, and
            /// none of them matches the "ShowMessage" keys in MainWindowPC.
            /// </summary>
            static public string MessageNoChannels // GUI_Report_MessageNoChannels
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageNoChannels"); }
            }
            static public string MessageNoZones // GUI_Report_MessageNoZones
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"); }
            }
            static public string MessageWrongTime // GUI_Report_MessageWrongTime
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"); }
            }
            static public string MessageNoData // GUI_Report_MessageNoData
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageNoData"); }
            }
            /// <summary>
            /// MessageNoSaveFileDialog and MessageInvalidFileExtension are separate entries despite
            /// their common prefix.
            /// </summary>
            static public string MessageNoSaveFileDialog // GUI_Report_MessageNoSaveFileDialog
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageNoSaveFileDialog"); }
            }
            static public string MessageInvalidFileExtension // GUI_Report_MessageInvalidFileExtension
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageInvalidFileExtension"); }
            }
            static public string MessageBigTime // GUI_Report_MessageBigTime
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageBigTime"); }
            }
            static public string MessageNoThread // GUI_Report_MessageNoThread
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageNoThread"); }
            }
            /// <summary>
            /// CancelReportBuilding and MessageReportBuildFail use different forms of the verb in
            /// their keys ("Building", "Build"). They remain unrelated strings.
            /// </summary>
            static public string CancelReportBuilding // GUI_Report_CancelReportBuilding
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.CancelReportBuilding"); }
            }
            static public string MessageReportBuildFail // GUI_Report_MessageReportBuildFail
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.MessageReportBuildFail"); }
            }
            /// <summary>
            /// WrongStep belongs directly to Report, while Step below sits in TimePreset. Their
            /// keys are "GUI.Report.WrongStep" and "GUI.Report.TimePreset.Step".
            /// </summary>
            static public string WrongStep // GUI_Report_WrongStep
            {
                get { return LocalizationManager.Instance.Translate("GUI.Report.WrongStep"); }
            }

            /// <summary>
            /// TimePreset's keys have four segments, for example "GUI.Report.TimePreset.Hour".
            /// </summary>
            public static class TimePreset
            {
                static public string Minute // GUI_Report_TimePreset_Minute
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Report.TimePreset.Minute"); }
                }
                static public string Hour // GUI_Report_TimePreset_Hour
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Report.TimePreset.Hour"); }
                }
                static public string Day // GUI_Report_TimePreset_Day
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Report.TimePreset.Day"); }
                }
                static public string Week // GUI_Report_TimePreset_Week
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Report.TimePreset.Week"); }
                }
                /// <summary>
                /// The key is spelled "Mounth" and is passed to Translate as written.
                /// </summary>
                static public string Mounth // GUI_Report_TimePreset_Mounth
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Report.TimePreset.Mounth"); }
                }
                /// <summary>
                /// Step is the only TimePreset key that is not a span name like the five before it.
                /// </summary>
                static public string Step // GUI_Report_TimePreset_Step
                {
                    get { return LocalizationManager.Instance.Translate("GUI.Report.TimePreset.Step"); }
                }
            }
        }
        
        public static partial class ToolPanel
        {
            /// <summary>
            /// ToolPanel's thirteen keys all have three segments, beginning "GUI.ToolPanel.".
            /// </summary>
            static public string Channels // GUI_ToolPanel_Channels
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Channels"); }
            }
            static public string Exit // GUI_ToolPanel_Exit
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Exit"); }
            }
            static public string Guard // GUI_ToolPanel_Guard
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Guard"); }
            }
            static public string Settings // GUI_ToolPanel_Settings
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Settings"); }
            }
            /// <summary>
            /// LocalConfig and Configurator share no key segment beyond the class, so they resolve
            /// to separate entries.
            /// </summary>
            static public string LocalConfig // GUI_ToolPanel_LocalConfig
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.LocalConfig"); }
            }
            static public string Modules // GUI_ToolPanel_Modules
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Modules"); }
            }
            static public string Configurator // GUI_ToolPanel_Configurator
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Configurator"); }
            }
            static public string About // GUI_ToolPanel_About
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.About"); }
            }
            static public string Grids // GUI_ToolPanel_Grids
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Grids"); }
            }
            static public string Profiles // GUI_ToolPanel_Profiles
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Profiles"); }
            }
            /// <summary>
            /// Apply here is distinct from PlansViewer.ApplyButtonText earlier. Both the class
            /// segment and the final segment differ.
            /// </summary>
            static public string Apply // GUI_ToolPanel_Apply
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Apply"); }
            }
            static public string AlarmLog // GUI_ToolPanel_AlarmLog
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.AlarmLog"); }
            }
            /// <summary>
            /// Intercept is the last key in the file. Its full string is "GUI.ToolPanel.Intercept".
            /// </summary>
            static public string Intercept // GUI_ToolPanel_Intercept
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Intercept"); }
            }
        }
    }
}
