/*
 * Supplies every translated label, hint, error and choice text for the local settings editor as
 * static read-only properties. Each getter calls LocalizationManager.Instance.Translate with a
 * literal key built from "Configurator.LocalConfigEditor." and the property name, so no text is
 * held in this class and every read asks the translator again. A nested VideoViewerCaption class
 * adds one more dotted segment to its keys, which keeps its entries apart from the outer class's
 * keys. The key literal, not the identifier, decides which entry is fetched.
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    /// <summary>
    /// Nested inside the partial Configurator class, so callers reach these texts as
    /// Configurator.LocalConfigEditor.Name.
    /// </summary>
    public static class LocalConfigEditor
    {
      /// <summary>
      /// Error texts such as this one and LocalConfigWasntSaved are plain strings; any placeholders
      /// in the translated text would be filled by the caller, not here.
      /// </summary>
      public static string LoadingLocalConfigError => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.LoadingLocalConfigError");
      public static string LocalSettingsSystemName => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.LocalSettingsSystemName");
      public static string OpenSoundFileDialogFilter => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.OpenSoundFileDialogFilter");
      public static string SoundFileIsntSelected => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.SoundFileIsntSelected");
      /// <summary>
      /// The video display choices are spread through the class: VideoAutoMode,
      /// VideoSaveProprotions and VideoStretch here, then VideoOptimaMode, VideoMaxMode and
      /// VideoMinMode further down, so a search for one mode should cover the whole class.
      /// </summary>
      public static string VideoAutoMode => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoAutoMode");
      /// <summary>
      /// The key repeats the identifier letter for letter, so changing the spelling of either side
      /// alone makes the property fetch a different entry.
      /// </summary>
      public static string VideoSaveProprotions => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoSaveProprotions");
      public static string VideoStretch => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoStretch");
      public static string WindowMode => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.WindowMode");
      public static string LocalConfigWasntSaved => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.LocalConfigWasntSaved");
      /// <summary>
      /// Keys are case-sensitive literals; this one must keep matching the entry exactly as
      /// written.
      /// </summary>
      public static string JoystickAxisesSensitivites => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.JoystickAxisesSensitivites");
      /// <summary>
      /// Confirmation, label and hint texts are separate keys, so a confirmation message can be
      /// reworded without touching any label.
      /// </summary>
      public static string ResetSettingsConfirm => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.ResetSettingsConfirm");
      /// <summary>
      /// UseSmoothRender and UseSmoothRenderHint form a label and hint pair; the same pairing by a
      /// Hint suffix appears for UseRenderAlarm, ShowChannelDescription, NetworkSettingsSection and
      /// IsEnabledLocalChannelAlarm.
      /// </summary>
      public static string UseSmoothRender => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.UseSmoothRender");
      public static string UseSmoothRenderHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.UseSmoothRenderHint");
      public static string UseRenderAlarm => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.UseRenderAlarm");
      public static string UseRenderAlarmHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.UseRenderAlarmHint");
      /// <summary>
      /// The capitalization inside this name is part of the key as well, since the literal copies
      /// the identifier exactly.
      /// </summary>
      public static string CanChangeInCLientVideoProportions => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.CanChangeInCLientVideoProportions");
      /// <summary>
      /// The network section has a heading and a hint, followed by proxy-server texts that split
      /// their hint into a caption key and a numbered body key.
      /// </summary>
      public static string NetworkSettingsSection => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.NetworkSettingsSection");
      public static string NetworkSettingsSectionHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.NetworkSettingsSectionHint");
      public static string NetworkProxyServers => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.NetworkProxyServers");
      public static string NetworkProxyServersHintCaption => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.NetworkProxyServersHintCaption");
      /// <summary>
      /// The trailing 1 is part of the key itself, so any further hint lines would each need their
      /// own numbered property and entry.
      /// </summary>
      public static string NetworkProxyServersHint1 => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.NetworkProxyServersHint1");
      /// <summary>
      /// The sound-playback texts include a label, an option and a matching Tooltip key; the
      /// Tooltip suffix is a separate key from the option itself.
      /// </summary>
      public static string PlaySoundInClientLabel => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.PlaySoundInClientLabel");
      public static string PlaySoundOnlyForActiveRt => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.PlaySoundOnlyForActiveRt");
      public static string PlaySoundOnlyForActiveRtTooltip => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.PlaySoundOnlyForActiveRtTooltip");
      /// <summary>
      /// The buffering texts come as a label, a HintCaption and a Hint, followed by a WhenDraw
      /// variant that has its own key.
      /// </summary>
      public static string IsBufferingVisualization => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsBufferingVisualization");
      public static string IsBufferingVisualizationHintCaption => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsBufferingVisualizationHintCaption");
      public static string IsBufferingVisualizationHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsBufferingVisualizationHint");
      /// <summary>
      /// IsShowVideoInfo and IsShowDebugVideoInfo are independent keys, so the debug text can
      /// differ from the regular one.
      /// </summary>
      public static string IsShowVideoInfo => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsShowVideoInfo");
      public static string IsShowDebugVideoInfo => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsShowDebugVideoInfo");
      public static string IsBufferingVisualizationWhenDraw => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsBufferingVisualizationWhenDraw");
      public static string UseLongTimeMaxReceiveBuffering => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.UseLongTimeMaxReceiveBuffering");
      /// <summary>
      /// The three transport choices MulticastPreffered, UnicastOnly and MulticastOnly are three
      /// separate lookups, and none of them depends on another.
      /// </summary>
      public static string MulticastPreffered => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MulticastPreffered");
      public static string UnicastOnly => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.UnicastOnly");
      public static string MulticastOnly => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MulticastOnly");
      public static string VideoOptimaMode => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoOptimaMode");
      public static string ShowChannelDescription => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.ShowChannelDescription");
      public static string ShowChannelDescriptionHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.ShowChannelDescriptionHint");
      public static string SoundSettingsHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.SoundSettingsHint");
      /// <summary>
      /// The language and messenger headings start a run of messenger texts; each setting, its path
      /// label and its folder-selection texts are fetched under their own keys.
      /// </summary>
      public static string LanguageSettings => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.LanguageSettings");
      public static string MessengerSettings => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerSettings");
      public static string MessengerIsEnabled => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerIsEnabled");
      public static string AutoAcceptAlarm => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.AutoAcceptAlarm");
      public static string AcceptAlarmsKey => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.AcceptAlarmsKey");
      public static string MessengerLogIsEnabled => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerLogIsEnabled");
      public static string MessengerTimeOutSettings => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerTimeOutSettings");
      public static string MessengerLogPath => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerLogPath");
      /// <summary>
      /// The alarm-monitor texts are split: this label sits here, while its
      /// AlarmMonitorAutoResizeHint is declared further down, and the names do not follow the usual
      /// Hint-suffix pairing.
      /// </summary>
      public static string IsAlarmMonitorAutoResize => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsAlarmMonitorAutoResize");
      public static string IsMonitoringAlarmCellEnabled => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsMonitoringAlarmCellEnabled");
      public static string MessengerHistoryStorageTime => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerHistoryStorageTime");
      public static string MessengerSelectFolder => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerSelectFolder");
      public static string MessengerSelection => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerSelection");
      public static string MessengerHistoryStorageTimeIsEnabled => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MessengerHistoryStorageTimeIsEnabled");
      /// <summary>
      /// The local channel alarm label and its Hint follow the usual pairing, and the full-screen
      /// alarm-monitor label after them is a separate key.
      /// </summary>
      public static string IsEnabledLocalChannelAlarm => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsEnabledLocalChannelAlarm");
      public static string IsEnabledLocalChannelAlarmHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsEnabledLocalChannelAlarmHint");
      public static string IsEnabledAlarmMonitorFullScreen => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsEnabledAlarmMonitorFullScreen");
      /// <summary>
      /// The network-id texts use the same label, HintCaption and Hint triple as the buffering
      /// texts above.
      /// </summary>
      public static string UseNetworkId => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.UseNetworkId");
      public static string NetworkIdHintCaption => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.NetworkIdHintCaption");
      public static string NetworkIdHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.NetworkIdHint");
      /// <summary>
      /// The windowed-mode multimonitoring message is split into a Text key and a Title key, so
      /// body and caption are translated on their own.
      /// </summary>
      public static string MultimonitoringInWindowedModeText => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MultimonitoringInWindowedModeText");
      public static string MultimonitoringInWindowedModeTitle => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.MultimonitoringInWindowedModeTitle");
      public static string AlarmMonitorAutoResizeHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.AlarmMonitorAutoResizeHint");
      public static string AlarmCellHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.AlarmCellHint");
      /// <summary>
      /// The remaining flags and the certificate-window text each map to one key, with no paired
      /// hint.
      /// </summary>
      public static string ShowSelfDiagnosticsNotifications => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.ShowSelfDiagnosticsNotifications");
      public static string ShowMonitorsNumber => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.ShowMonitorsNumber");
      public static string IsAlarmOnPlanEnabled => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.IsAlarmOnPlanEnabled");
      public static string CertificateSettingWindowText => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.CertificateSettingWindowText");
      /// <summary>
      /// VideoMaxMode and VideoMinMode complete the video mode choices begun with VideoAutoMode.
      /// </summary>
      public static string VideoMaxMode => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoMaxMode");
      public static string VideoMinMode => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoMinMode");

      /// <summary>
      /// Its keys gain a VideoViewerCaption segment, so HorizontalAlignmentLeft is read from
      /// "Configurator.LocalConfigEditor.VideoViewerCaption.HorizontalAlignmentLeft" and cannot
      /// clash with an outer-class key of the same name.
      /// </summary>
      public static class VideoViewerCaption
      {
        /// <summary>
        /// Three horizontal choices (left, right, center) and three vertical ones (top, bottom,
        /// center) each resolve to their own key, and the two Center texts stay distinct because
        /// their names differ.
        /// </summary>
        public static string HorizontalAlignmentLeft => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.HorizontalAlignmentLeft");
        public static string HorizontalAlignmentRight => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.HorizontalAlignmentRight");
        public static string HorizontalAlignmentCenter => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.HorizontalAlignmentCenter");
        public static string VerticalAlignmentTop => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.VerticalAlignmentTop");
        public static string VerticalAlignmentBottom => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.VerticalAlignmentBottom");
        public static string VerticalAlignmentCenter => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.VerticalAlignmentCenter");
        /// <summary>
        /// The font-size title and its hint, plus the two alignment titles, use the same nested-key
        /// pattern as the choices above.
        /// </summary>
        public static string FontSizeTitle => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.FontSizeTitle");
        public static string FontSizeTitleHint => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.FontSizeTitleHint");
        public static string HorizontalAlignmentTitle => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.HorizontalAlignmentTitle");
        public static string VerticalAlignmentTitle => LocalizationManager.Instance.Translate("Configurator.LocalConfigEditor.VideoViewerCaption.VerticalAlignmentTitle");
      }
    }
  }
}
