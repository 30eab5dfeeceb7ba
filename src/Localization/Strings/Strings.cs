/*
 * Maps UI text to translated strings, using static getter properties grouped into nested static
 * classes under GUI, one class per screen or control. No getter stores anything. Each read calls
 * LocalizationManager.Instance.Translate with a dotted key made from "GUI", the enclosing class
 * path and the property name. So the text comes back in whatever language the manager holds at the
 * moment of the read, and a value read earlier does not change when that language changes. Callers
 * reach a string by its full path: GUI.MainWindow.WindowTitle sends the key
 * "GUI.MainWindow.WindowTitle".
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
    public static partial class ExpertActivityGraph
    {
        /// <summary>
        /// Translate is called afresh on every get, not once at startup. A menu built from this
        /// value shows the language that was active when the menu was built, until it reads the
        /// property again.
        /// </summary>
        public static string GoToItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertActivityGraph.GoToItem"); } }
        public static string UpdateItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertActivityGraph.UpdateItem"); } }
        public static string ZoomInItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertActivityGraph.ZoomInItem"); } }
        public static string ZoomOutItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertActivityGraph.ZoomOutItem"); } }
    }
    /// <summary>
    /// Strings for the expert grid. They cover its menu items, a pair of warnings, the labels for
    /// choosing an archive provider, and status text. All keys share the "GUI.ExpertGrid." prefix.
    /// Names such as HideItem also appear in MonitoringGrid, but the class segment keeps the keys
    /// distinct: "GUI.ExpertGrid.HideItem" versus "GUI.MonitoringGrid.HideItem". The two can
    /// therefore be translated differently.
    /// </summary>
    public static class ExpertGrid
    {
        /// <summary>
        /// The property name and the last key segment match exactly, ExportAviItem and
        /// "GUI.ExpertGrid.ExportAviItem". The same holds for every getter in this class, so a new
        /// entry follows the same pattern.
        /// </summary>
        public static string ExportAviItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.ExportAviItem"); } }
        public static string FindEventsItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.FindEventsItem"); } }
        public static string FindInCurrentChannelItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.FindInCurrentChannelItem"); } }
        public static string FindInSeveralChannelsItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.FindInSeveralChannelsItem"); } }
        public static string HideItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.HideItem"); } }
        public static string PrintFrameItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.PrintFrameItem"); } }
        public static string SaveFrameItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.SaveFrameItem"); } }
        public static string ViewMarksItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.ViewMarksItem"); } }
        public static string SendToSearchItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.SendToSearchItem"); } }

        /// <summary>
        /// Warning texts sit in the same class as the menu items. Only the key prefix groups them;
        /// nothing in this file tells a warning apart from a label.
        /// </summary>
        public static string NoOneChannelWarning { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.NoOneChannelWarning"); } }
        public static string SearchIsUnavailable { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.SearchIsUnavailable"); } }

        /// <summary>
        /// The Mc and Dvr provider labels and the selection prompt are three separate keys. Adding
        /// another provider means a new getter plus a matching entry in the translation data under
        /// the same prefix.
        /// </summary>
        public static string Search { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.Search"); } }
        public static string ArchiveProviderSelect { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.ArchiveProviderSelect"); } }
        public static string McArchiveProvider { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.McArchiveProvider"); } }
        public static string DvrArchiveProvider { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.DvrArchiveProvider"); } }

        /// <summary>
        /// Archive also exists in RegionSelector, but there its key is
        /// "GUI.RegionSelector.Archive". Changing one translation leaves the other untouched.
        /// </summary>
        public static string Archive { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.Archive"); } }
        public static string SearchResultIsEmpty { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.SearchResultIsEmpty"); } }
        public static string SavingFrame { get { return LocalizationManager.Instance.Translate("GUI.ExpertGrid.SavingFrame"); } }
    }
    /// <summary>
    /// A single string under the "GUI.FoldersSelector." prefix, read from the manager on each
    /// access like the rest.
    /// </summary>
    public static class FoldersSelector
    {
        public static string FolderDialogDescription { get { return LocalizationManager.Instance.Translate("GUI.FoldersSelector.FolderDialogDescription"); } }
    }
    /// <summary>
    /// Time-unit labels and a hint for the fragment container. DaysLabel, HoursLabel, MinutesLabel
    /// and SecondsLabel map to four separate keys, so each unit can be worded on its own per
    /// language.
    /// </summary>
    public static class FragmentContainer
    {
        public static string DaysLabel { get { return LocalizationManager.Instance.Translate("GUI.FragmentContainer.DaysLabel"); } }
        public static string FragmentHint { get { return LocalizationManager.Instance.Translate("GUI.FragmentContainer.FragmentHint"); } }
        public static string HoursLabel { get { return LocalizationManager.Instance.Translate("GUI.FragmentContainer.HoursLabel"); } }
        public static string MinutesLabel { get { return LocalizationManager.Instance.Translate("GUI.FragmentContainer.MinutesLabel"); } }
        public static string SecondsLabel { get { return LocalizationManager.Instance.Translate("GUI.FragmentContainer.SecondsLabel"); } }
    }
    /// <summary>
    /// Paired show/hide texts and min/max date and time labels, all under "GUI.FragmentsPanel.".
    /// Each of the six getters is independent; reading MinDate does not fetch MinTime.
    /// </summary>
    public static class FragmentsPanel
    {
        public static string HidePanel { get { return LocalizationManager.Instance.Translate("GUI.FragmentsPanel.HidePanel"); } }
        public static string ShowPanel { get { return LocalizationManager.Instance.Translate("GUI.FragmentsPanel.ShowPanel"); } }
        public static string MaxDate { get { return LocalizationManager.Instance.Translate("GUI.FragmentsPanel.MaxDate"); } }
        public static string MaxTime { get { return LocalizationManager.Instance.Translate("GUI.FragmentsPanel.MaxTime"); } }
        public static string MinDate { get { return LocalizationManager.Instance.Translate("GUI.FragmentsPanel.MinDate"); } }
        public static string MinTime { get { return LocalizationManager.Instance.Translate("GUI.FragmentsPanel.MinTime"); } }
    }
    /// <summary>
    /// Shared titles and messages grouped under the "GUI.GUIcommon." prefix. Note the lower-case
    /// "common" in both the class name and the key. A lookup with "GUI.GuiCommon." would be a
    /// different key string.
    /// </summary>
    public static class GUIcommon
    {
        public static string InformationTitle { get { return LocalizationManager.Instance.Translate("GUI.GUIcommon.InformationTitle"); } }
        public static string ErrorTitle { get { return LocalizationManager.Instance.Translate("GUI.GUIcommon.ErrorTitle"); } }
        public static string FullScreenInfo { get { return LocalizationManager.Instance.Translate("GUI.GUIcommon.FullScreenInfo"); } }
        public static string InvalidValue { get { return LocalizationManager.Instance.Translate("GUI.GUIcommon.InvalidValue"); } }
    }
    /// <summary>
    /// Two item labels under "GUI.GridTypeSelector.": ProfilesItem and TemplatesItem.
    /// </summary>
    public static class GridTypeSelector
    {
        public static string ProfilesItem { get { return LocalizationManager.Instance.Translate("GUI.GridTypeSelector.ProfilesItem"); } }
        public static string TemplatesItem { get { return LocalizationManager.Instance.Translate("GUI.GridTypeSelector.TemplatesItem"); } }
    }
    /// <summary>
    /// One error text, keyed "GUI.GridTypesAvailableSelector.ErrorMaxGridTypes". Whether the
    /// translated string holds placeholders is decided by the translation data, not by this getter,
    /// which passes no arguments.
    /// </summary>
    public static class GridTypesAvailableSelector
    {
        public static string ErrorMaxGridTypes { get { return LocalizationManager.Instance.Translate("GUI.GridTypesAvailableSelector.ErrorMaxGridTypes"); } }
    }
    /// <summary>
    /// One label under "GUI.GuardConfigurator.", fetched on every read.
    /// </summary>
    public static class GuardConfigurator
    {
        public static string SecuritySettingsMode { get { return LocalizationManager.Instance.Translate("GUI.GuardConfigurator.SecuritySettingsMode"); } }
    }
    /// <summary>
    /// The largest group: titles, dialog texts, warnings and pattern-category labels for the
    /// intercept pattern window, all under "GUI.InterceptPatternAddWindow.". The getters are
    /// independent lookups, and their order here has no effect on the keys or the results.
    /// </summary>
    public static class InterceptPatternAddWindow
    {
        /// <summary>
        /// The key is the class path plus the property name, e.g.
        /// "GUI.InterceptPatternAddWindow.ArchiveLabel". The entries below follow the same pattern,
        /// including the three NoIndexWarning variants, which differ only in their last segment.
        /// </summary>
        public static string ArchiveLabel { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.ArchiveLabel"); } }
        public static string BackgroundRemoverTitle { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.BackgroundRemoverTitle"); } }
        public static string ErrorFileLoading { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.ErrorFileLoading"); } }
        public static string GraphFile { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.GraphFile"); } }
        public static string NoChannelsWithIndexation { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.NoChannelsWithIndexation"); } }
        public static string ObjectSelectorTitle { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.ObjectSelectorTitle"); } }
        public static string OpenFileDialogFilter { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.OpenFileDialogFilter"); } }
        public static string OpenFileDialogTitle { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.OpenFileDialogTitle"); } }
        public static string PatternLoadingFromArchiveError { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.PatternLoadingFromArchiveError"); } }
        public static string PatternPainterTitle { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.PatternPainterTitle"); } }
        public static string PatternSearching { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.PatternSearching"); } }
        public static string PatternsLoadingOnlyWhenIndexation { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.PatternsLoadingOnlyWhenIndexation"); } }
        public static string SavePatternDialogTitle { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.SavePatternDialogTitle"); } }
        public static string SavePatternDialogFilter { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.SavePatternDialogFilter"); } }
        public static string DrawHuman { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.DrawHuman"); } }
        public static string DrawBlobs { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.DrawBlobs"); } }
        public static string NoIndexWarningSmallObject { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.NoIndexWarningSmallObject"); } }
        public static string HumanPatterns { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.HumanPatterns"); } }
        public static string CarPatterns { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.CarPatterns"); } }
        public static string AnyPatterns { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.AnyPatterns"); } }
        public static string DrawCar { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.DrawCar"); } }
        public static string NoIndexWarningBadFormat { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.NoIndexWarningBadFormat"); } }
        public static string NoIndexWarningNoClusters { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.NoIndexWarningNoClusters"); } }
        public static string NoDetectedFromFileWarning { get { return LocalizationManager.Instance.Translate("GUI.InterceptPatternAddWindow.NoDetectedFromFileWarning"); } }
    }
    /// <summary>
    /// A show/hide button pair under "GUI.InterceptViewer.".
    /// </summary>
    public static class InterceptViewer
    {
        public static string HideButton { get { return LocalizationManager.Instance.Translate("GUI.InterceptViewer.HideButton"); } }
        public static string ShowButton { get { return LocalizationManager.Instance.Translate("GUI.InterceptViewer.ShowButton"); } }
    }
    /// <summary>
    /// Dialog texts for per-axis sensitivity: a title, six axis names, a sensitivity label and two
    /// buttons. The axis properties share names with JoystickHotkeysBox, but their keys start with
    /// "GUI.JoystickAxisesSensitivities.", so each dialog gets its own entries.
    /// </summary>
    public static class JoystickAxisesSensitivities
    {
        public static string Title { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.Title"); } }
        public static string AxisX { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.AxisX"); } }
        public static string AxisY { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.AxisY"); } }
        public static string AxisZ { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.AxisZ"); } }
        public static string AxisRX { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.AxisRX"); } }
        public static string AxisRY { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.AxisRY"); } }
        public static string AxisRZ { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.AxisRZ"); } }
        public static string Sensitivity { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.Sensitivity"); } }
        public static string OKButton { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.OKButton"); } }
        public static string DefaultButton { get { return LocalizationManager.Instance.Translate("GUI.JoystickAxisesSensitivities.DefaultButton"); } }
    }
    /// <summary>
    /// Hotkey box texts under "GUI.JoystickHotkeysBox.". The axis getters are listed out of order
    /// here (AxisRZ comes last), which has no effect: each key depends only on its own literal.
    /// </summary>
    public static class JoystickHotkeysBox
    {
        public static string AssignHotkeys { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.AssignHotkeys"); } }
        /// <summary>
        /// Same property name as JoystickAxisesSensitivities.AxisX, but the key is
        /// "GUI.JoystickHotkeysBox.AxisX". The two are translated separately.
        /// </summary>
        public static string AxisX { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.AxisX"); } }
        public static string AxisY { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.AxisY"); } }
        public static string AxisZ { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.AxisZ"); } }
        public static string AxisRX { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.AxisRX"); } }
        public static string AxisRY { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.AxisRY"); } }
        public static string JoystickButton { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.JoystickButton"); } }
        public static string AxisRZ { get { return LocalizationManager.Instance.Translate("GUI.JoystickHotkeysBox.AxisRZ"); } }
    }
    /// <summary>
    /// Two strings under "GUI.LostAlarmLog.": a column header and a close label.
    /// </summary>
    public static class LostAlarmLog
    {
        public static string AlarmTypeColumn { get { return LocalizationManager.Instance.Translate("GUI.LostAlarmLog.AlarmTypeColumn"); } }
        public static string Close { get { return LocalizationManager.Instance.Translate("GUI.LostAlarmLog.Close"); } }
    }
    /// <summary>
    /// Main window texts: a window title, button labels and hints, and error and status messages.
    /// Each getter sends one key under "GUI.MainWindow.", and no value is kept between reads.
    /// </summary>
    public static class MainWindow
    {
        /// <summary>
        /// Paired labels and hints use separate keys, for example PlansButton sends
        /// "GUI.MainWindow.PlansButton" and PlansButtonHint sends "GUI.MainWindow.PlansButtonHint".
        /// Each pair needs two entries in the translation data.
        /// </summary>
        public static string LocalSettingsIsSaved { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.LocalSettingsIsSaved"); } }
        public static string ChangeUserButtonHint { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.ChangeUserButtonHint"); } }
        public static string ChannelSelectionDialogTitle { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.ChannelSelectionDialogTitle"); } }
        public static string ExpertButtonToArchive { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.ExpertButtonToArchive"); } }
        public static string InitializationError { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.InitializationError"); } }
        public static string LoadingLocalConfigError { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.LoadingLocalConfigError"); } }
        public static string LoadingSessionError { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.LoadingSessionError"); } }
        public static string OnlyChannelsWithIndexation { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.OnlyChannelsWithIndexation"); } }
        public static string SessionFormatMaybeChanged { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.SessionFormatMaybeChanged"); } }
        public static string SessionSaveError { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.SessionSaveError"); } }
        public static string UserHaveNoRightsToCloseClient { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.UserHaveNoRightsToCloseClient"); } }
        public static string WindowTitle { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.WindowTitle"); } }
        public static string UserAlarmStarting { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.UserAlarmStarting"); } }
        public static string CurrentUser { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.CurrentUser"); } }
        public static string SettingsResetSuccess { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.SettingsResetSuccess"); } }
        public static string UserAlarmStoppping { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.UserAlarmStoppping"); } }
        public static string PlansButtonHint { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.PlansButtonHint"); } }
        public static string PlansButton { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.PlansButton"); } }
        public static string ArchiveSaveProblem { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.ArchiveSaveProblem"); } }
        public static string SearchButton { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.SearchButton"); } }
        public static string SearchButtonHint { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.SearchButtonHint"); } }
        public static string ExpertButtonToRealtime { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.ExpertButtonToRealtime"); } }
        public static string EventsLogButton { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.EventsLogButton"); } }
        public static string EventsLogButtonHint { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.EventsLogButtonHint"); } }
        public static string ChangePasswordItem { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.ChangePasswordItem"); } }
        public static string WrongUsernameOrPassword { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.WrongUsernameOrPassword"); } }
        public static string Reload { get { return LocalizationManager.Instance.Translate("GUI.MainWindow.Reload"); } }
    }
    /// <summary>
    /// Button captions under "GUI.McMessageBox.": OK, Cancel, Yes, No and Save. OKButton also
    /// appears in JoystickAxisesSensitivities with the key
    /// "GUI.JoystickAxisesSensitivities.OKButton", so the two captions are looked up independently.
    /// </summary>
    public static class McMessageBox
    {
        public static string OKButton { get { return LocalizationManager.Instance.Translate("GUI.McMessageBox.OKButton"); } }
        public static string CancelButton { get { return LocalizationManager.Instance.Translate("GUI.McMessageBox.CancelButton"); } }
        public static string YesButton { get { return LocalizationManager.Instance.Translate("GUI.McMessageBox.YesButton"); } }
        public static string NoButton { get { return LocalizationManager.Instance.Translate("GUI.McMessageBox.NoButton"); } }
        public static string SaveButton { get { return LocalizationManager.Instance.Translate("GUI.McMessageBox.SaveButton"); } }
    }
    /// <summary>
    /// Grid cell menu items and messages under "GUI.MonitoringGrid.". Several lines in this class
    /// are indented with tabs rather than spaces. Indentation does not affect the key strings.
    /// </summary>
    public static class MonitoringGrid
    {
        public static string HideItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.HideItem"); } }
        public static string OpenInBrowserItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.OpenInBrowserItem"); } }
        public static string SelectChannelItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.SelectChannelItem"); } }
        public static string ToArchiveItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.ToArchiveItem"); } }
        public static string ToRealTimeItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.ToRealTimeItem"); } }
        public static string ToDeviceArchiveItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.ToDeviceArchiveItem"); } }
		/// <summary>
		/// The key segment is taken from the literal, not from layout, so
		/// "GUI.MonitoringGrid.ChannelProportion" is sent regardless of where the line sits.
		/// </summary>
		public static string ChannelProportion { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.ChannelProportion"); } }

	    public static string SelectPlansItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.SelectPlansItem"); } }
	    public static string ShowCameraOnThePlan { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.ShowCameraOnThePlan"); } }
        public static string ToSDCardArhiveItem { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.ToSDCardArhiveItem"); } }
        public static string CamerasCountNull { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.CamerasCountNull"); } }
        public static string CantWorkWithCell { get { return LocalizationManager.Instance.Translate("GUI.MonitoringGrid.CantWorkWithCell"); } }
	}
    /// <summary>
    /// Two priority-level warnings under "GUI.PTZcontrol.", with "PTZ" upper-case and "control"
    /// lower-case in the key.
    /// </summary>
    public static class PTZcontrol
    {
        public static string DifferentPriorityLevelWarning { get { return LocalizationManager.Instance.Translate("GUI.PTZcontrol.DifferentPriorityLevelWarning"); } }
        public static string SamePriorityLevelWarning { get { return LocalizationManager.Instance.Translate("GUI.PTZcontrol.SamePriorityLevelWarning"); } }
    }
    /// <summary>
    /// WindowTitle here sends "GUI.PlansShow.WindowTitle", not the main window's
    /// "GUI.MainWindow.WindowTitle", alongside a separate Title key.
    /// </summary>
    public static class PlansShow
    {
        public static string WindowTitle { get { return LocalizationManager.Instance.Translate("GUI.PlansShow.WindowTitle"); } }
        public static string Title { get { return LocalizationManager.Instance.Translate("GUI.PlansShow.Title"); } }
    }
    /// <summary>
    /// Holds no getters of its own, only the nested ClientMenuItemQC class. As a result, its keys
    /// have four segments instead of three.
    /// </summary>
    public static class QueueCounter
    {
        public static class ClientMenuItemQC
        {
	        /// <summary>
	        /// The nested class adds a segment, so Title sends
	        /// "GUI.QueueCounter.ClientMenuItemQC.Title". Moving this class out of QueueCounter
	        /// without editing the literal would leave the key unchanged.
	        /// </summary>
	        public static string Title { get { return LocalizationManager.Instance.Translate("GUI.QueueCounter.ClientMenuItemQC.Title"); } }
	        public static string ItemName { get { return LocalizationManager.Instance.Translate("GUI.QueueCounter.ClientMenuItemQC.ItemName"); } }
        }
    }
    /// <summary>
    /// The largest viewer group: menu items, hints for lost streams, recording durations, sound and
    /// microphone texts, error headers and scenario labels. All of them send keys under
    /// "GUI.RTVideoViewer.".
    /// </summary>
    public static class RTVideoViewer
    {
        public static string ClientLimitExceed { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ClientLimitExceed"); } }
        public static string ArchiveEnableRecordingItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveEnableRecordingItem"); } }
        public static string DrawMotionRectsItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.DrawMotionRectsItem"); } }
        public static string InterceptHint { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.InterceptHint"); } }
        public static string MotionDetectedHint { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.MotionDetectedHint"); } }
        public static string MotionDetectionStreamLostHint { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.MotionDetectionStreamLostHint"); } }
        public static string PlaySoundItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.PlaySoundItem"); } }
        public static string PresetItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.PresetItem"); } }
        public static string PtzItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.PtzItem"); } }
        public static string SetInAlarmModeItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.SetInAlarmModeItem"); } }
        public static string SetPresetNumberHint { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.SetPresetNumberHint"); } }
        public static string SetPresetNumberItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.SetPresetNumberItem"); } }
        public static string SoundStreamLostHint { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.SoundStreamLostHint"); } }
        public static string TakeOffAlarmMode { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.TakeOffAlarmMode"); } }
        public static string ToursItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ToursItem"); } }
        public static string VideoStreamLostHint { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.VideoStreamLostHint"); } }
        public static string ZoomItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ZoomItem"); } }
        /// <summary>
        /// Each recording duration has its own key, from
        /// "GUI.RTVideoViewer.ArchiveRecording1minItem" up to "...24hoursItem". The duration lives
        /// only in the key and the translated text; no getter here holds or returns a number.
        /// </summary>
        public static string ArchiveRecording1minItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording1minItem"); } }
        public static string ArchiveRecording5minItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording5minItem"); } }
        public static string ArchiveRecording15minItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording15minItem"); } }
        public static string ArchiveRecording60minItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording60minItem"); } }
        public static string ArchiveRecording2hoursItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording2hoursItem"); } }
        public static string ArchiveRecording6hoursItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording6hoursItem"); } }
        public static string ArchiveRecording12hoursItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording12hoursItem"); } }
        public static string ArchiveRecording24hoursItem { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRecording24hoursItem"); } }

        /// <summary>
        /// The remaining entries follow the same lookup pattern. The sound on/off pair and the
        /// save/print error pair are separate keys that callers pick between, since no getter takes
        /// a state or argument.
        /// </summary>
        public static string ArchiveRemainingRecordingTime { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ArchiveRemainingRecordingTime"); } }
        public static string ManualRecordMenuAction { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ManualRecordMenuAction"); } }
        public static string SoundMenuAction { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.SoundMenuAction"); } }
        public static string SoundMenuActionOn { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.SoundMenuActionOn"); } }
        public static string MicrophoneIsToggable { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.MicrophoneIsToggable"); } }
        public static string MicrophoneIsHoldable { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.MicrophoneIsHoldable"); } }
        public static string SoundMenuActionOff { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.SoundMenuActionOff"); } }
        public static string FindTime { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.FindTime"); } }
        public static string IsGuardChannel { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.IsGuardChannel"); } }
        public static string QuickRecord { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.QuickRecord"); } }
        public static string ToArchiveMc { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ToArchiveMc"); } }
        public static string ErrorSaveRt { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ErrorSaveRt"); } }
        public static string ErrorSaveArchive { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ErrorSaveArchive"); } }
        public static string ErrorPrintArchive { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ErrorPrintArchive"); } }
        public static string ErrorSaveHeader { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ErrorSaveHeader"); } }
        public static string ErrorPrintHeader { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.ErrorPrintHeader"); } }
		public static string UserScenarioHeader { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.UserScenarioHeader"); } }
		public static string RunningScenario { get { return LocalizationManager.Instance.Translate("GUI.RTVideoViewer.RunningScenario"); } }
    }
    /// <summary>
    /// Four labels under "GUI.RegionSelector.", one of them a header.
    /// </summary>
    public static class RegionSelector
    {
        public static string RealTime { get { return LocalizationManager.Instance.Translate("GUI.RegionSelector.RealTime"); } }
        public static string Archive { get { return LocalizationManager.Instance.Translate("GUI.RegionSelector.Archive"); } }
        public static string Object { get { return LocalizationManager.Instance.Translate("GUI.RegionSelector.Object"); } }
        public static string Header { get { return LocalizationManager.Instance.Translate("GUI.RegionSelector.Header"); } }
    }

    /// <summary>
    /// Two opposite labels under "GUI.ScenarioSchedule.", one stating that an action should run and
    /// one that it should not, each with its own key.
    /// </summary>
    public static class ScenarioSchedule
    {
        public static string ActionShouldBeRunned { get { return LocalizationManager.Instance.Translate("GUI.ScenarioSchedule.ActionShouldBeRunned"); } }
        public static string ActionShouldNotBeRunned { get { return LocalizationManager.Instance.Translate("GUI.ScenarioSchedule.ActionShouldNotBeRunned"); } }
    }

    /// <summary>
    /// Texts for the grid channel selection modes under "GUI.SelectGridChannels.": a selector
    /// header, three mode labels and an info message.
    /// </summary>
    public static class SelectGridChannels
    {
        /// <summary>
        /// Like every getter in this file, it returns whatever Translate gives for
        /// "GUI.SelectGridChannels.ChannelSelectorHeader" at the time of the call. No fallback is
        /// applied here.
        /// </summary>
        public static string ChannelSelectorHeader { get { return LocalizationManager.Instance.Translate("GUI.SelectGridChannels.ChannelSelectorHeader"); } }
        public static string Auto { get { return LocalizationManager.Instance.Translate("GUI.SelectGridChannels.Auto"); } }
        public static string FromContextMenu { get { return LocalizationManager.Instance.Translate("GUI.SelectGridChannels.FromContextMenu"); } }
        public static string FromWindow { get { return LocalizationManager.Instance.Translate("GUI.SelectGridChannels.FromWindow"); } }
        public static string SelectChannelModeInfo { get { return LocalizationManager.Instance.Translate("GUI.SelectGridChannels.SelectChannelModeInfo"); } }
    }
    }
}
