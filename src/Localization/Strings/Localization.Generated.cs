/*
 * Exposes localized plugin texts as read-only static properties, each of which passes one fixed
 * dotted key to LocalizationManager.Instance.Translate and returns what it gives back. The nested
 * static classes only group the properties. Each key is the class path plus the property name: for
 * example, HeatMaps.GUI.Report.Hours requests "Plugins.HeatMaps.GUI.Report.Hours", and every
 * property here follows that rule. Nothing is cached or stored, so every read calls Instance and
 * Translate again and the caller gets whatever the manager returns at that moment. The code has no
 * shared state and no required call order, apart from the manager being reachable when a property
 * is first read.
 */
namespace Localization.Strings
{

    public static partial class Plugins
    {
        public static partial class FishEye
        {
            /// <summary>
            /// FishEye and its outer Plugins class are declared partial, so other declarations of
            /// them in the same assembly may add members, and any name added that way must differ
            /// from the ones here or the build fails. Translate receives the literal key, not the
            /// property name. Renaming this property therefore keeps requesting the same entry,
            /// while editing the string changes which entry is asked for.
            /// </summary>
            public static string FishEyeSettingsWindowName { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeSettingsWindowName"); } }
            /// <summary>
            /// No getter in this file checks the manager. If Instance yields null, reading this or
            /// any sibling property throws NullReferenceException at the caller. A null or empty
            /// result from Translate is returned to the caller unchanged.
            /// </summary>
            public static string FishEyeSettingsHelpText { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeSettingsHelpText"); } }
            public static string FishEyeSettingsCanvasToolTip { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeSettingsCanvasToolTip"); } }
            /// <summary>
            /// Each read repeats the lookup, so a menu built from these properties shows the text
            /// the manager returned when it was built. Text already copied into a control is not
            /// refreshed by anything in this class.
            /// </summary>
            public static string FishEyeMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeMenuItem"); } }
            public static string FishEyeVirtPtzMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeVirtPtzMenuItem"); } }
            public static string FishEyePanoramaMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyePanoramaMenuItem"); } }
            public static string FishEyeJoystickVisMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeJoystickVisMenuItem"); } }
            public static string FishEyeQuadviewMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeQuadviewMenuItem"); } }
            public static string GroupboxHeader { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.GroupboxHeader"); } }
            /// <summary>
            /// MenuItem and FishEyeOriginalMenuItem request different keys under the same prefix,
            /// so each can be translated separately even though both belong to FishEye.
            /// </summary>
            public static string MenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.MenuItem"); } }
            public static string FishEyeOriginalMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeOriginalMenuItem"); } }
            /// <summary>
            /// CameraPositionWall and FishEyeWallMenuItem use separate keys, so a label and a menu
            /// entry that mention the same position can carry different wording.
            /// </summary>
            public static string CameraPositionWall { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.CameraPositionWall"); } }
            public static string FishEyeWallMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeWallMenuItem"); } }
            public static string FishEye360AndPtzMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEye360AndPtzMenuItem"); } }
            /// <summary>
            /// The export entries differ only in the last key segment. A further format follows the
            /// same pattern: a property whose key is "Plugins.FishEye." plus its own name.
            /// </summary>
            public static string FishEyeCameraExport { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeCameraExport"); } }
            public static string FishEyeExportMp4 { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeExportMp4"); } }
            public static string FishEyeExportAvi { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeExportAvi"); } }
            public static string FishEyeExportMcm { get { return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyeExportMcm"); } }
        }

        /// <summary>
        /// HeatMaps is not partial, so all of its members, including the nested GUI and Report
        /// classes, must be declared here. A second declaration elsewhere would not compile unless
        /// this one also became partial.
        /// </summary>
        public static class HeatMaps
        {
            /// <summary>
            /// HeatMapPluginName is requested under the HeatMaps prefix.
            /// SmokeFireDetector.PluginName and ShelfFullness.PluginName request other keys, so
            /// plugin names never share an entry.
            /// </summary>
            public static string HeatMapPluginName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapPluginName"); } }
            public static string ShowHeatMapMenuItem { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ShowHeatMapMenuItem"); } }
            public static string HeatMapOnScreenMessage { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapOnScreenMessage"); } }
            public static string HeatMapRegularReportName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapRegularReportName"); } }
            /// <summary>
            /// LogarithmicScaleName, ColorLegendName, HeatMapScaleType, HeaderName, DaysOfWeek and
            /// HoursTo share names with members of HeatMaps.GUI.Report but request different keys.
            /// For example, Plugins.HeatMaps.HoursTo differs from
            /// Plugins.HeatMaps.GUI.Report.HoursTo, so the two can hold different text and a caller
            /// must choose the class on purpose.
            /// </summary>
            public static string LogarithmicScaleName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.LogarithmicScaleName"); } }
            public static string ColorLegendName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ColorLegendName"); } }
            public static string HeatMapScaleType { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapScaleType"); } }
            public static string HeaderName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeaderName"); } }
            public static string DaysOfWeek { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.DaysOfWeek"); } }
            /// <summary>
            /// HoursFrom has no counterpart of the same name in GUI.Report, which instead declares
            /// From. Code that moves between the two classes cannot swap one name for the other.
            /// </summary>
            public static string HoursFrom { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HoursFrom"); } }
            public static string HoursTo { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HoursTo"); } }
            public static string HeatMapReportWindowTitle { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapReportWindowTitle"); } }
            public static string HeatMapBriefDescriptionText { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapBriefDescriptionText"); } }
            public static string HeatMapAdditionalSettingsName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapAdditionalSettingsName"); } }
            /// <summary>
            /// Messages such as this one are plain strings with no placeholders handled here. Any
            /// formatting of the returned text is left to whoever reads the property.
            /// </summary>
            public static string HeatMapOneChannelNeedMessage { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapOneChannelNeedMessage"); } }
            public static string HeatMapWrongRequestSettings { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapWrongRequestSettings"); } }
            public static string FailedToSaveFile { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.FailedToSaveFile"); } }
            public static string FailedToOpenFile { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.FailedToOpenFile"); } }
            public static string ActivityPercentage { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ActivityPercentage"); } }
            /// <summary>
            /// From and Hours also exist in GUI.Report, under Plugins.HeatMaps.GUI.Report.From and
            /// Plugins.HeatMaps.GUI.Report.Hours. QueueCounter.GUI.Report has its own From, under
            /// Plugins.QueueCounter.GUI.Report.From. The three From properties never share an
            /// entry.
            /// </summary>
            public static string From { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.From"); } }
            public static string Hours { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.Hours"); } }
            /// <summary>
            /// The color names here return text only. No color values, gradients or enum members
            /// are defined in this class, so changing a translation cannot change how anything is
            /// drawn.
            /// </summary>
            public static string BlueRedColorType { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.BlueRedColorType"); } }
            public static string BlueGreenYellowRedColorType { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.BlueGreenYellowRedColorType"); } }
            public static string GreyScaleColorType { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GreyScaleColorType"); } }
            public static string Period { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.Period"); } }
            public static string PluginSettings { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.PluginSettings"); } }
            /// <summary>
            /// AutoSaveHeatMapsOnPlan and SaveHeatMapsOnPlanBtn request separate keys, so the
            /// option label and the button caption can be worded independently.
            /// </summary>
            public static string AutoSaveHeatMapsOnPlan { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.AutoSaveHeatMapsOnPlan"); } }
            public static string SaveHeatMapsOnPlanBtn { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.SaveHeatMapsOnPlanBtn"); } }
            public static string ChannelsPreview { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ChannelsPreview"); } }
            public static string AddChannelOnPlanNotice { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.AddChannelOnPlanNotice"); } }
            public static string UnsuccessCreateHeatMapToSaveOnPlan { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.UnsuccessCreateHeatMapToSaveOnPlan"); } }
            public static string AllChannelsOnOnePlan { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.AllChannelsOnOnePlan"); } }
            public static string NoData { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.NoData"); } }
            /// <summary>
            /// BeginTimeMoreThanFinishTime and WarnWrongTime use different keys. Whichever one a
            /// caller reads decides the wording shown, because nothing here relates the two.
            /// </summary>
            public static string BeginTimeMoreThanFinishTime { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.BeginTimeMoreThanFinishTime"); } }
            public static string ColorScheme { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ColorScheme"); } }
            public static string UseLogarithmicScale { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.UseLogarithmicScale"); } }
            public static string ShowMapTimeStep { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ShowMapTimeStep"); } }
            /// <summary>
            /// VioletYellowColorType is declared apart from the other color entries. Position in
            /// the class has no effect on lookup, since each property resolves only its own key.
            /// </summary>
            public static string VioletYellowColorType { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.VioletYellowColorType"); } }
            /// <summary>
            /// OpacityType is the group label. OpacityLow, OpacityMedium and OpacityHigh are its
            /// choices, and each choice has its own key.
            /// </summary>
            public static string OpacityType { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.OpacityType"); } }
            public static string OpacityLow { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.OpacityLow"); } }
            public static string OpacityMedium { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.OpacityMedium"); } }
            public static string OpacityHigh { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.OpacityHigh"); } }
            /// <summary>
            /// ScaleLinear, ScaleLogarithmic and ScaleExponential are separate from
            /// LogarithmicScaleName and UseLogarithmicScale. Each asks for a distinct key, so
            /// translating one leaves the others untouched.
            /// </summary>
            public static string ScaleLinear { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ScaleLinear"); } }
            public static string ScaleLogarithmic { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ScaleLogarithmic"); } }
            public static string ScaleExponential { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ScaleExponential"); } }
            /// <summary>
            /// NormModeSpace and NormModeTime are the two mode labels, and WrongNormMode is a
            /// separate message key. No mode value is checked in this class.
            /// </summary>
            public static string NormModeSpace { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.NormModeSpace"); } }
            public static string NormModeTime { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.NormModeTime"); } }
            public static string WrongNormMode { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.WrongNormMode"); } }
            /// <summary>
            /// WarnNoData and NoData request different keys, Plugins.HeatMaps.WarnNoData and
            /// Plugins.HeatMaps.NoData, so the warning and the short notice can read differently.
            /// </summary>
            public static string WarnNoData { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.WarnNoData"); } }
            public static string WarnNoArchive { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.WarnNoArchive"); } }
            public static string WarnWrongTime { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.WarnWrongTime"); } }
            /// <summary>
            /// CSBlueGreenYellowRed, CSBlueRed and CSVioletYellow request keys of their own,
            /// separate from BlueGreenYellowRedColorType, BlueRedColorType and
            /// VioletYellowColorType. Each group is translated independently.
            /// </summary>
            public static string CSBlueGreenYellowRed { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.CSBlueGreenYellowRed"); } }
            public static string CSBlueRed { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.CSBlueRed"); } }
            public static string CSVioletYellow { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.CSVioletYellow"); } }
            /// <summary>
            /// OpLow, OpMedium and OpHigh have keys distinct from OpacityLow, OpacityMedium and
            /// OpacityHigh, so the two sets can differ per language.
            /// </summary>
            public static string OpLow { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.OpLow"); } }
            public static string OpMedium { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.OpMedium"); } }
            public static string OpHigh { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.OpHigh"); } }
            /// <summary>
            /// ScLin, ScLog and ScExp likewise request their own keys under Plugins.HeatMaps and
            /// share no entry with ScaleLinear, ScaleLogarithmic or ScaleExponential.
            /// </summary>
            public static string ScLin { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ScLin"); } }
            public static string ScLog { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ScLog"); } }
            public static string ScExp { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.ScExp"); } }

            /// <summary>
            /// Keys here insert ".GUI" after "Plugins.HeatMaps", so Decay5Sec requests
            /// "Plugins.HeatMaps.GUI.Decay5Sec". Plugins.HeatMaps.GUI and Plugins.QueueCounter.GUI
            /// are distinct classes, and code that brings both outer classes into scope with using
            /// static must qualify GUI.
            /// </summary>
            public static class GUI
            {
                /// <summary>
                /// The duration in each Decay name is part of the property name and key only. No
                /// time value is defined or returned here, and each property yields just text.
                /// </summary>
                public static string Decay5Sec { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay5Sec"); } }
                public static string Decay10Sec { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay10Sec"); } }
                public static string Decay30Sec { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay30Sec"); } }
                public static string Decay1Min { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay1Min"); } }
                public static string Decay5Min { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay5Min"); } }
                public static string Decay30Min { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay30Min"); } }
                public static string Decay1Hour { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay1Hour"); } }
                /// <summary>
                /// Decay10Min comes after Decay1Hour. Declaration order has no effect on lookup,
                /// because each property resolves only its own key.
                /// </summary>
                public static string Decay10Min { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Decay10Min"); } }

                /// <summary>
                /// Report is three levels deep, so every key here starts with
                /// "Plugins.HeatMaps.GUI.Report." For example, ToolTip3 requests
                /// "Plugins.HeatMaps.GUI.Report.ToolTip3".
                /// </summary>
                public static class Report
                {
                    public static string ShortName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.ShortName"); } }
                    public static string Hours { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.Hours"); } }
                    public static string From { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.From"); } }
                    public static string HoursTo { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HoursTo"); } }
                    public static string DaysOfWeek { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.DaysOfWeek"); } }
                    public static string HeatMapScaleType { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeatMapScaleType"); } }
                    public static string HeaderName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeaderName"); } }
                    public static string ColorLegendName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.ColorLegendName"); } }
                    public static string LogarithmicScaleName { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.LogarithmicScaleName"); } }
                    /// <summary>
                    /// GroupTime exists only in this Report class. The outer HeatMaps class has no
                    /// property of that name to fall back on.
                    /// </summary>
                    public static string GroupTime { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.GroupTime"); } }
                    /// <summary>
                    /// HeatMapText1 to HeatMapText5 and ToolTip1 to ToolTip4 are separate keys.
                    /// Nothing in this class joins or orders them, so any sequence they appear in
                    /// is set by the code that reads them.
                    /// </summary>
                    public static string HeatMapText1 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeatMapText1"); } }
                    public static string HeatMapShortText { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeatMapShortText"); } }
                    public static string ToolTip1 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.ToolTip1"); } }
                    public static string ToolTip2 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.ToolTip2"); } }
                    public static string ToolTip3 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.ToolTip3"); } }
                    public static string ToolTip4 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.ToolTip4"); } }
                    public static string HeatMapText2 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeatMapText2"); } }
                    public static string HeatMapText3 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeatMapText3"); } }
                    public static string HeatMapText4 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeatMapText4"); } }
                    public static string HeatMapText5 { get { return LocalizationManager.Instance.Translate("Plugins.HeatMaps.GUI.Report.HeatMapText5"); } }
                }
            }
        }

        /// <summary>
        /// QueueCounter is not partial, so its members and its nested GUI and Report classes must
        /// all be declared in this one declaration.
        /// </summary>
        public static class QueueCounter
        {
            public static string QueueCounterPluginName { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.QueueCounterPluginName"); } }
            public static string SettingsEditorTitle { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.SettingsEditorTitle"); } }
            /// <summary>
            /// QueueCountAlertEventName and QueueCountAlertEventNameComment use separate keys, so
            /// an event name and its comment can be translated apart. QueueCountEventName is a
            /// third, unrelated entry.
            /// </summary>
            public static string QueueCountAlertEventName { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.QueueCountAlertEventName"); } }
            public static string ConfToolTip2 { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.ConfToolTip2"); } }
            public static string AlertMessage { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.AlertMessage"); } }
            public static string QueueCountAlertEventNameComment { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.QueueCountAlertEventNameComment"); } }
            public static string ShowQueues { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.ShowQueues"); } }
            public static string QueueCountEventName { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.QueueCountEventName"); } }
            /// <summary>
            /// Simple and Expert request Plugins.QueueCounter.Simple and
            /// Plugins.QueueCounter.Expert. These are text only, and no mode switch is held here.
            /// </summary>
            public static string Simple { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.Simple"); } }
            public static string Expert { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.Expert"); } }
            public static string HumanSize { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.HumanSize"); } }
            public static string Params { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.Params"); } }
            public static string Training { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.Training"); } }
            public static string ShowObjContours { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.ShowObjContours"); } }

            /// <summary>
            /// Keys in this class insert ".GUI" after "Plugins.QueueCounter". For example,
            /// SensitivityMed requests "Plugins.QueueCounter.GUI.SensitivityMed".
            /// </summary>
            public static class GUI
            {
                /// <summary>
                /// The five Sensitivity entries return labels only. No numeric sensitivity is
                /// attached to them in this class, so reordering or renaming them changes no
                /// setting.
                /// </summary>
                public static string SensitivityMin { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.SensitivityMin"); } }
                public static string SensitivityLow { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.SensitivityLow"); } }
                public static string SensitivityMed { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.SensitivityMed"); } }
                public static string SensitivityHigh { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.SensitivityHigh"); } }
                public static string SensitivityMax { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.SensitivityMax"); } }
                /// <summary>
                /// The seconds in each Interval name belong to the key alone. No interval length is
                /// parsed or returned, and the property gives back only translated text.
                /// </summary>
                public static string Interval10Sec { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Interval10Sec"); } }
                public static string Interval15Sec { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Interval15Sec"); } }
                public static string Interval30Sec { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Interval30Sec"); } }
                public static string Interval60Sec { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Interval60Sec"); } }
                public static string EmptyZoneWarningMessage { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.EmptyZoneWarningMessage"); } }
                /// <summary>
                /// PeopleCount and AverageCount are labels and do not carry counts. A number shown
                /// next to them must come from elsewhere.
                /// </summary>
                public static string PeopleCount { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.PeopleCount"); } }
                public static string AverageCount { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.AverageCount"); } }

                /// <summary>
                /// Keys here start with "Plugins.QueueCounter.GUI.Report." This class is separate
                /// from HeatMaps.GUI.Report even though both are named Report.
                /// </summary>
                public static class Report
                {
                    public static string ShortName { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.ShortName"); } }
                    public static string MaximumCount { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.MaximumCount"); } }
                    public static string From { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.From"); } }
                    public static string To { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.To"); } }
                    /// <summary>
                    /// NewStringID follows the same pattern as its siblings and requests
                    /// Plugins.QueueCounter.GUI.Report.NewStringID.
                    /// </summary>
                    public static string NewStringID { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.NewStringID"); } }
                    public static string AggregatedData { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.AggregatedData"); } }
                    public static string Number { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.Number"); } }
                    public static string QueueCount { get { return LocalizationManager.Instance.Translate("Plugins.QueueCounter.GUI.Report.QueueCount"); } }
                }
            }
        }

        /// <summary>
        /// Tampering is not partial. Every member it has is declared in this block.
        /// </summary>
        public static class Tampering
        {
            public static string TamperingPluginName { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.TamperingPluginName"); } }
            /// <summary>
            /// TamperingNotDetectedMessage and TamperingDetectedMessage use separate keys, so the
            /// two outcomes can be worded independently in each language.
            /// </summary>
            public static string TamperingNotDetectedMessage { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.TamperingNotDetectedMessage"); } }
            public static string SettingsForm { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.SettingsForm"); } }
            public static string TamperingDetectedMessage { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.TamperingDetectedMessage"); } }
            /// <summary>
            /// Each condition has a Name and a Message property with separate keys, as with
            /// DefocusingName and DefocusingMessage. A short label and a longer text can therefore
            /// differ, and keeping the pairing when adding a condition preserves that pattern.
            /// </summary>
            public static string DefocusingName { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.DefocusingName"); } }
            public static string MovedCameraName { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.MovedCameraName"); } }
            public static string LighteringName { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.LighteringName"); } }
            public static string CoveredCameraName { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.CoveredCameraName"); } }
            public static string SwitchLightName { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.SwitchLightName"); } }
            /// <summary>
            /// EventName and TamperingDetectedEventComment are separate entries. Probable is a
            /// standalone word key, and nothing here combines it with a condition name.
            /// </summary>
            public static string EventName { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.EventName"); } }
            public static string Probable { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.Probable"); } }
            public static string DefocusingMessage { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.DefocusingMessage"); } }
            public static string MovedCameraMessage { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.MovedCameraMessage"); } }
            public static string LighteringMessage { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.LighteringMessage"); } }
            public static string CoveredCameraMessage { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.CoveredCameraMessage"); } }
            public static string SwitchLightMessage { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.SwitchLightMessage"); } }
            public static string TamperingDetectedEventComment { get { return LocalizationManager.Instance.Translate("Plugins.Tampering.TamperingDetectedEventComment"); } }
        }

        /// <summary>
        /// SmokeFireDetector is not partial, so its full member set is this block.
        /// </summary>
        public static class SmokeFireDetector
        {
            public static string PluginName { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.PluginName"); } }
            /// <summary>
            /// Smoke and fire each have an event name, a "Possible" event name and an event comment
            /// under separate keys. This gives six independent entries for the two detections.
            /// </summary>
            public static string SmokeEventName { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.SmokeEventName"); } }
            public static string PossibleSmokeEventName { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.PossibleSmokeEventName"); } }
            public static string SmokeEventComment { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.SmokeEventComment"); } }
            public static string FireEventName { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.FireEventName"); } }
            public static string PossibleFireEventName { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.PossibleFireEventName"); } }
            public static string FireEventComment { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.FireEventComment"); } }
            public static string ShowFireEvents { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.ShowFireEvents"); } }
            public static string ShowSmokeEvents { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.ShowSmokeEvents"); } }
            /// <summary>
            /// The three radio-button labels and RadioButtonTitle return text only. Which detection
            /// mode is selected is not tracked in this class.
            /// </summary>
            public static string SmokeDetectorRadioButton { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.SmokeDetectorRadioButton"); } }
            public static string FireDetectorRadioButton { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.FireDetectorRadioButton"); } }
            public static string SmokeAndFireDetectorRadioButton { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.SmokeAndFireDetectorRadioButton"); } }
            public static string RadioButtonTitle { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.RadioButtonTitle"); } }
            public static string SettingsWindowTitle { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.SettingsWindowTitle"); } }
            /// <summary>
            /// Save and Cancel are requested under this plugin's own prefix, so they can be
            /// translated separately from any other button text.
            /// </summary>
            public static string Save { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.Save"); } }
            public static string Cancel { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.Cancel"); } }
            /// <summary>
            /// MotionDetectorWarningShort and MotionDetectorWarningFull request separate keys. A
            /// caller can show either one, and changing one does not affect the other.
            /// </summary>
            public static string MotionDetectorWarningShort { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.MotionDetectorWarningShort"); } }
            public static string MotionDetectorWarningFull { get { return LocalizationManager.Instance.Translate("Plugins.SmokeFireDetector.MotionDetectorWarningFull"); } }
        }

        public static partial class ShelfFullness
        {
            /// <summary>
            /// ShelfFullness is declared partial, so other declarations in the same assembly may
            /// add members, and names must stay unique across all parts. Its PluginName requests
            /// Plugins.ShelfFullness.PluginName, which is distinct from the SmokeFireDetector key.
            /// </summary>
            public static string PluginName { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.PluginName"); } }
            public static string UpdateEmptyShelfHeader { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.UpdateEmptyShelfHeader"); } }
            public static string ShelfIsEmpty { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfIsEmpty"); } }
            public static string ShelfStateEventName { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfStateEventName"); } }
            /// <summary>
            /// SettingsNotSetError, EmptyShelfNotSetError and EmptyShelfImageError are three
            /// separate message keys. Nothing in this class decides which error applies.
            /// </summary>
            public static string SettingsNotSetError { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.SettingsNotSetError"); } }
            public static string EmptyShelfNotSetError { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.EmptyShelfNotSetError"); } }
            public static string EmptyShelfImageError { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.EmptyShelfImageError"); } }
            public static string DetectionZone { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.DetectionZone"); } }
            public static string ShelfName { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfName"); } }
            /// <summary>
            /// The percentages in the Threshold names are part of each key only. No threshold
            /// number is defined or returned, and each property yields just a label.
            /// </summary>
            public static string Threshold20 { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Threshold20"); } }
            public static string Threshold40 { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Threshold40"); } }
            public static string Threshold60 { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Threshold60"); } }
            public static string Threshold80 { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Threshold80"); } }
            /// <summary>
            /// The CheckInterval entries are labels for five choices. The seconds in each name are
            /// not used as a value by this code.
            /// </summary>
            public static string CheckInterval5Sec { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.CheckInterval5Sec"); } }
            public static string CheckInterval10Sec { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.CheckInterval10Sec"); } }
            public static string CheckInterval15Sec { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.CheckInterval15Sec"); } }
            public static string CheckInterval30Sec { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.CheckInterval30Sec"); } }
            public static string CheckInterval60Sec { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.CheckInterval60Sec"); } }
            public static string Fullness { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.Fullness"); } }
            /// <summary>
            /// ZoneIsEmpty and ShelfIsEmpty request different keys,
            /// Plugins.ShelfFullness.ZoneIsEmpty and Plugins.ShelfFullness.ShelfIsEmpty, so the two
            /// empty states can be worded apart.
            /// </summary>
            public static string ZoneIsEmpty { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ZoneIsEmpty"); } }
            /// <summary>
            /// ShelfAlertEventName is separate from ShelfStateEventName. The two event texts are
            /// looked up independently, like every other property here.
            /// </summary>
            public static string ShelfAlertEventName { get { return LocalizationManager.Instance.Translate("Plugins.ShelfFullness.ShelfAlertEventName"); } }
        }
    }
}
