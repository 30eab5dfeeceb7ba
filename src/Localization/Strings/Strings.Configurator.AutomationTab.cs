/*
 * Holds one text, read by handing its hard-coded key to the shared translator every time the
 * property is accessed.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static class AutomationTab
        {
            public static string PluginOnLinuxWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.AutomationTab.PluginOnLinuxWarning"); }
            }
        }
    }
}
