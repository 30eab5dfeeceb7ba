/*
 * Returns the localized texts of the channel selection window; each getter passes
 * "GUI.ChannelsSelectionWindow." plus its own name to LocalizationManager.Instance.Translate and
 * returns the result, evaluated again on every read.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class ChannelsSelectionWindow {
            public static string PreviewChannels { get { return LocalizationManager.Instance.Translate("GUI.ChannelsSelectionWindow.PreviewChannels"); } }
            public static string ChannelsNotPicked { get { return LocalizationManager.Instance.Translate("GUI.ChannelsSelectionWindow.ChannelsNotPicked"); } }
            public static string OpenChannels { get { return LocalizationManager.Instance.Translate("GUI.ChannelsSelectionWindow.OpenChannels"); } }
            public static string AndSelectGrid { get { return LocalizationManager.Instance.Translate("GUI.ChannelsSelectionWindow.AndSelectGrid"); } }
        }
    }
}
