/*
 * Provides localized labels for the channel tree with check boxes: module names, channel kinds,
 * the search box default text and filter options. Each getter returns
 * LocalizationManager.Instance.Translate for "GUI.ChannelCheckTree." followed by its own name,
 * with the name's spelling and letter case kept in the key.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class ChannelCheckTree {
            /// <summary>
            /// The module captions FaceDetectionModule, InteractiveSearchModule, PTZModule and
            /// SoundModule and the shorter labels further down, Auto, Face and interactiveSearch,
            /// are separate keys, so each label can be worded on its own.
            /// </summary>
            public static string FaceDetectionModule { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.FaceDetectionModule"); } }
            public static string InteractiveSearchModule { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.InteractiveSearchModule"); } }
            public static string PTZModule { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.PTZModule"); } }
            public static string SoundModule { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.SoundModule"); } }
            public static string SearchBoxDefaultText { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.SearchBoxDefaultText"); } }
            public static string TransmitSound { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.TransmitSound"); } }
            public static string OnvifReady { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.OnvifReady"); } }
            public static string PtzChannel { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.PtzChannel"); } }
            public static string SoundChannel { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.SoundChannel"); } }
            public static string Auto { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.Auto"); } }
            public static string Face { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.Face"); } }
            /// <summary>
            /// The key keeps the lowercase first letter, "GUI.ChannelCheckTree.interactiveSearch",
            /// which is a different key from "GUI.ChannelCheckTree.InteractiveSearchModule".
            /// </summary>
            public static string interactiveSearch { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.interactiveSearch"); } }
            public static string ClearFilters { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.ClearFilters"); } }
            public static string AdditionalFilters { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.AdditionalFilters"); } }
            public static string FilterChannels { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.FilterChannels"); } }
            public static string NameOrIpAddress { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.NameOrIpAddress"); } }
            public static string AllChannelsAndObjects { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.AllChannelsAndObjects"); } }
            /// <summary>
            /// SearchOnNameAndIp and SearchOnName read two keys, one for each search scope, and
            /// NameOrIpAddress above is yet another key.
            /// </summary>
            public static string SearchOnNameAndIp { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.SearchOnNameAndIp"); } }
            public static string SearchOnName { get { return LocalizationManager.Instance.Translate("GUI.ChannelCheckTree.SearchOnName"); } }
        }
    }
}
