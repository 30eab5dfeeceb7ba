/*
 * Supplies the localized texts of the video export window: file dialog captions and filters, error
 * and success messages, progress texts, time units and the choice between the Avi and Raw export
 * types. Each property is a static getter that sends the literal key "GUI.AviConverter." plus its
 * own name to LocalizationManager.Instance.Translate and returns the result, holding no state of
 * its own. Because GUI and AviConverter are partial, these members join any others declared for
 * the same classes, and all of them share the same key prefix.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class AviConverter {
            /// <summary>
            /// Dialog captions and filters come in pairs, one for the default format and one ending
            /// in RawFormat: ChooseFileDialogFilter reads "GUI.AviConverter.ChooseFileDialogFilter"
            /// and ChooseFileDialogFilterRawFormat reads
            /// "GUI.AviConverter.ChooseFileDialogFilterRawFormat".
            /// </summary>
            public static string ChooseFileDialogCaption { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ChooseFileDialogCaption"); } }
            public static string ChooseFileDialogFilter { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ChooseFileDialogFilter"); } }
            /// <summary>
            /// ConvertationProcessError, FileCreateError, IncorrectDirError and IncorrectPathError
            /// each have their own key, so each failure case shows its own message.
            /// </summary>
            public static string ConvertationProcessError { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ConvertationProcessError"); } }
            public static string FileCreateError { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.FileCreateError"); } }
            public static string FileExistReplaceItQuestion { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.FileExistReplaceItQuestion"); } }
            public static string HideInteractiveViewItem { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.HideInteractiveViewItem"); } }
            public static string IncorrectDirError { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.IncorrectDirError"); } }
            public static string IncorrectPathError { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.IncorrectPathError"); } }
            public static string MinimizeButton { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.MinimizeButton"); } }
            public static string ProgressBarHint { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ProgressBarHint"); } }
            public static string ProgressText { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ProgressText"); } }
            public static string SetEndTimeItem { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.SetEndTimeItem"); } }
            public static string SetStartTimeItem { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.SetStartTimeItem"); } }
            public static string SetupButton { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.SetupButton"); } }
            public static string SoundBitrateMeasure { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.SoundBitrateMeasure"); } }
            public static string StartConvertItem { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.StartConvertItem"); } }
            /// <summary>
            /// The key keeps the property's spelling, "GUI.AviConverter.SuccessConvertation", and
            /// SuccessConvertationAndAskOpen is a separate entry, so the two success texts are
            /// translated independently.
            /// </summary>
            public static string SuccessConvertation { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.SuccessConvertation"); } }
            public static string WindowTitle { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.WindowTitle"); } }
            public static string EnableSound { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.EnableSound"); } }
            public static string SuccessConvertationAndAskOpen { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.SuccessConvertationAndAskOpen"); } }
            public static string ChooseFileDialogFilterRawFormat { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ChooseFileDialogFilterRawFormat"); } }
            public static string ChooseFileDialogCaptionRawFormat { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ChooseFileDialogCaptionRawFormat"); } }
            public static string VideoAndAudioSettings { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.VideoAndAudioSettings"); } }
            /// <summary>
            /// Each export type has a caption and a Hint key, ExportTypeAvi with ExportTypeAviHint
            /// and ExportTypeRaw with ExportTypeRawHint, while ExportTypeChose is a single key of
            /// its own.
            /// </summary>
            public static string ExportTypeAvi { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ExportTypeAvi"); } }
            public static string ExportTypeRaw { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ExportTypeRaw"); } }
            public static string ExportTypeAviHint { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ExportTypeAviHint"); } }
            public static string ExportTypeRawHint { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ExportTypeRawHint"); } }
            public static string ExportTypeChose { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ExportTypeChose"); } }
            /// <summary>
            /// The key text is "GUI.AviConverter.SettigsOkBtn", spelled as the property; since the
            /// key is a literal, renaming the property leaves the key as it is.
            /// </summary>
            public static string SettigsOkBtn { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.SettigsOkBtn"); } }
            public static string AviSettings { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.AviSettings"); } }
            public static string ExportToAvi { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ExportToAvi"); } }
            public static string CopyPlayerInstaller { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.CopyPlayerInstaller"); } }
            public static string ChannelsTree { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.ChannelsTree"); } }
            /// <summary>
            /// Seconds, Minutes and Hours are three separate keys under this class, distinct from
            /// the Seconds key of ArchiveViewer.
            /// </summary>
            public static string Seconds { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.Seconds"); } }
            public static string Minutes { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.Minutes"); } }
            public static string Hours { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.Hours"); } }
            public static string TimeStampsDisabledAtLeastOneVide { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.TimeStampsDisabledAtLeastOneVide"); } }
            /// <summary>
            /// NotEnoughSpaceStatus and NotEnoughSpaceText read two keys for the same condition, so
            /// the status text and the body text are translated separately.
            /// </summary>
            public static string NotEnoughSpaceStatus { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.NotEnoughSpaceStatus"); } }
            public static string NotEnoughSpaceText { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.NotEnoughSpaceText"); } }
            /// <summary>
            /// Like every property here, FileLockedError is computed on each read, so nothing is
            /// kept between calls to Translate.
            /// </summary>
            public static string FileLockedError { get { return LocalizationManager.Instance.Translate("GUI.AviConverter.FileLockedError"); } }
        }
    }
}
