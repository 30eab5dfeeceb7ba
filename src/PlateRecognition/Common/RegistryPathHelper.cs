using CommonTools.RegistryKey;

namespace PlateRecognition.Common
{
    /// <summary>Where the product's registry keys lie under the machine's hive.</summary>
    public static class RegistryPathHelper
    {
        /// <summary>A key under the product's own key (the brand's key under Software): "Auto\" gives Software\&lt;brand&gt;\Auto.</summary>
        public static string AddKeyToRegistryId(string key, RegistryKeyLocation location, RegistryKeyLocationMode mode)
        {
            return RegistryPaths.GetBrandRootPath() + "\\" + key.TrimEnd('\\');
        }
    }
}
