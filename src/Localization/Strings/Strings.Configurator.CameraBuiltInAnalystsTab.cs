/*
 * Provides one text whose getter calls LocalizationManager.Instance.Translate with a fixed key on
 * each read and keeps nothing between reads.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static class CameraBuiltInAnalystsTab
        {
            public static string ThermalReceivingAnalystHelpText
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraBuiltInAnalystsTab.ThermalReceivingAnalystHelpText"); }
            }
        }
    }
}
