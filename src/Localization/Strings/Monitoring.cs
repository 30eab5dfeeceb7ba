/*
 * Exposes one property whose getter translates the key Monitoring.ErrorInstallServer on each read.
 */
namespace Localization.Strings
{
    public static class Monitoring
    {
        public static string ErrorInstallServer
        {
            get { return LocalizationManager.Instance.Translate("Monitoring.ErrorInstallServer"); }
        }
    }
}
