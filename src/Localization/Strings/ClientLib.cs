using Localization;

namespace Localization.Strings
{
    /// <summary>
    /// Every property calls LocalizationManager.Instance.Translate on each read and caches nothing,
    /// so the text follows whatever language the shared service holds at that moment; callers that
    /// store a returned string keep the old language. Each key is the class name, a dot, then the
    /// property name, and a key must match its entry in the translation data exactly, so renaming a
    /// property here does not rename its key and changing either side alone breaks the lookup. The
    /// summaries hold Portuguese texts and may differ from what the service returns.
    /// MergeInfoFaceRecognition and MergeInfoPlateRecognition carry the same notice with the two
    /// analytics in opposite order and use separate keys, so both entries must exist. Adding a text
    /// means adding a property here and its key to the translation data together.
    /// </summary>
    public static class ClientLib
    {
        /// <summary>Canal perdido</summary>				
        public static string InfoChannelLost => LocalizationManager.Instance.Translate("ClientLib.InfoChannelLost");
        /// <summary>Erro desconhecido ao ler dados</summary>				
        public static string UnknownErrorWhileReadingData => LocalizationManager.Instance.Translate("ClientLib.UnknownErrorWhileReadingData");
        /// <summary>Erro ao conectar ao servidor</summary>				
        public static string ServerConnectionError => LocalizationManager.Instance.Translate("ClientLib.ServerConnectionError");
        /// <summary>O plugin não pode ser configurado devido à falta de configurações de nuvem</summary>				
        public static string PluginWithoutRequiredSettings => LocalizationManager.Instance.Translate("ClientLib.PluginWithoutRequiredSettings");
        /// <summary>Erro de conexão de nuvem</summary>				
        public static string CloudConnectionError => LocalizationManager.Instance.Translate("ClientLib.CloudConnectionError");
        /// <summary>Erro ao fazer par com o servidor remoto</summary>				
        public static string PeerToPeerError => LocalizationManager.Instance.Translate("ClientLib.PeerToPeerError");
        /// <summary>Conexão à nuvem não estabelecida</summary>				
        public static string EmptyCloudConnection => LocalizationManager.Instance.Translate("ClientLib.EmptyCloudConnection");
        /// <summary>O sistema só pode funcionar com câmeras de nuvem</summary>				
        public static string OnlyCloudCameras => LocalizationManager.Instance.Translate("ClientLib.OnlyCloudCameras");
        /// <summary>Estabelecendo conexão com a nuvem</summary>				
        public static string ConnectingToCloud => LocalizationManager.Instance.Translate("ClientLib.ConnectingToCloud");
        /// <summary>Incapaz de conectar quando os sistemas estão mesclados</summary>				
        public static string MergeBaseInfo => LocalizationManager.Instance.Translate("ClientLib.MergeBaseInfo");
        /// <summary>O sistema é capaz de priorizar somente um dos analíticos: Reconhecimento facial ou Reconhecimento de placa</summary>				
        public static string MergeInfoFaceRecognition => LocalizationManager.Instance.Translate("ClientLib.MergeInfoFaceRecognition");
        /// <summary>O sistema é capaz de priorizar somente um dos analíticos: Reconhecimento de placa ou Reconhecimento facial</summary>				
        public static string MergeInfoPlateRecognition => LocalizationManager.Instance.Translate("ClientLib.MergeInfoPlateRecognition");
        /// <summary>Por favor, conecte o Gerenciador a um dos servidores de união</summary>				
        public static string UnionConnectionError => LocalizationManager.Instance.Translate("ClientLib.UnionConnectionError");
        /// <summary>Não há sistemas disponíveis para adicionar ao &quot;Same servers&quot;</summary>				
        public static string NoOneSystemException => LocalizationManager.Instance.Translate("ClientLib.NoOneSystemException");
        /// <summary>Incapaz de criar um sistema de união sem uma chave de proteção HASP</summary>				
        public static string UnionLicenseError => LocalizationManager.Instance.Translate("ClientLib.UnionLicenseError");
        /// <summary>Não é possível ativar a exclusão mútua dos sistemas para &quot;Mesmos servidores&quot;</summary>				
        public static string SameServersDisabled => LocalizationManager.Instance.Translate("ClientLib.SameServersDisabled");
    }
}
