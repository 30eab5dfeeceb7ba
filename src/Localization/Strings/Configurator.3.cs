/*
 * Supplies labels for the license parameters viewer as static read-only string properties on the
 * nested LicParamsViewer class of the partial Configurator. Each getter hands
 * "Configurator.LicParamsViewer." plus its own name, written out as a literal, to
 * LocalizationManager.Instance.Translate and returns the result. Nothing is cached, so each read
 * repeats the lookup against the current Instance.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class LicParamsViewer
        {

            /// <summary>
            /// Getters named *Count or *Channels return only the label text. The numbers displayed
            /// next to them come from elsewhere and are not read or formatted here.
            /// </summary>
            public static string PTZUnitsCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.PTZUnitsCount"); } }

            /// <summary>
            /// X64Supports, X64SupportsDisabled and X64SupportsEnabled are three separate keys. A
            /// caller shows the state by choosing which property to read, not by passing a flag.
            /// </summary>
            public static string X64Supports { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.X64Supports"); } }

            public static string X64SupportsDisabled { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.X64SupportsDisabled"); } }

            public static string X64SupportsEnabled { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.X64SupportsEnabled"); } }

            public static string PlateRecognitionCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.PlateRecognitionCount"); } }

            public static string TrackingCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.TrackingCount"); } }

            public static string PeopleCntCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.PeopleCntCount"); } }

            /// <summary>
            /// TimeLimit and LicenceTimeNotLimited are independent keys. Which one appears for a
            /// given license is decided by the reader, not by this class.
            /// </summary>
            public static string TimeLimit { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.TimeLimit"); } }

            public static string MaxClients { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.MaxClients"); } }

            public static string LicenceTimeNotLimited { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.LicenceTimeNotLimited"); } }

            public static string RegistratorChannels { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.RegistratorChannels"); } }

            public static string CrowdCountingCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.CrowdCountingCount"); } }

            public static string HeatMapChannels { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.HeatMapChannels"); } }

            public static string QueueCounterChannels { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.QueueCounterChannels"); } }

            public static string AbandonmentObjectChannels { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.AbandonmentObjectChannels"); } }

            public static string ReservedChannels { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.ReservedChannels"); } }

            public static string FireAndSmoke { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.FireAndSmoke"); } }

            public static string PersonalControl { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.PersonalControl"); } }

            public static string LoudSound { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.LoudSound"); } }

            public static string FishEye { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.FishEye"); } }

            /// <summary>
            /// Language is a label key under the LicParamsViewer prefix. It does not report or
            /// change the current language.
            /// </summary>
            public static string Language { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.Language"); } }

            public static string Videowall { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.Videowall"); } }

            public static string LannoniaCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.LannoniaCount"); } }

            public static string FaceRecognLicenses { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.FaceRecognLicenses"); } }

            public static string PeopleCnt3DCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.PeopleCnt3DCount"); } }

            public static string HardHatDetectionCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.HardHatDetectionCount"); } }

            public static string ShelfFullnessCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.ShelfFullnessCount"); } }

            /// <summary>
            /// The three face recognition keys, LightFaceRecognitionCount,
            /// CompleteFaceRecognitionCount and VisitorStatisticsFaceRecognitionCount, are separate
            /// lookups. The earlier FaceRecognLicenses is separate again, so each can carry its own
            /// text.
            /// </summary>
            public static string LightFaceRecognitionCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.LightFaceRecognitionCount"); } }

            public static string CompleteFaceRecognitionCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.CompleteFaceRecognitionCount"); } }

            public static string VisitorStatisticsFaceRecognitionCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.VisitorStatisticsFaceRecognitionCount"); } }

            public static string ActiveDirectory { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.ActiveDirectory"); } }

            public static string DuplicateArchive { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.DuplicateArchive"); } }

            public static string ArchiveThinning { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.ArchiveThinning"); } }

            public static string Monitoring { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.Monitoring"); } }

            public static string RestConfiguration { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.RestConfiguration"); } }

            public static string JuniorAdmin { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.JuniorAdmin"); } }

            public static string PriorityPtz { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.PriorityPtz"); } }

            public static string AlarmOnPlans { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.AlarmOnPlans"); } }

            public static string Messenger { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.Messenger"); } }

            /// <summary>
            /// NetworkLicensing has a companion NetworkLicensingHint, linked only by name. Editing
            /// one key's translation leaves the other untouched.
            /// </summary>
            public static string NetworkLicensing { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.NetworkLicensing"); } }

            public static string NetworkLicensingHint { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.NetworkLicensingHint"); } }

            public static string DortevikIntegration { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.DortevikIntegration"); } }

            public static string CameraBuiltInAnalystsChannelsCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.CameraBuiltInAnalystsChannelsCount"); } }

            public static string VideoAnalystServerLicense { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.VideoAnalystServerLicense"); } }

            /// <summary>
            /// PosTerminalChannelsCount closes this class and follows the same literal-key pattern.
            /// Renaming it without editing the literal keeps the old lookup.
            /// </summary>
            public static string PosTerminalChannelsCount { get { return LocalizationManager.Instance.Translate("Configurator.LicParamsViewer.PosTerminalChannelsCount"); } }
        }
    }
}
