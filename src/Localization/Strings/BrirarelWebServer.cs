/*
 * Provides the web server texts as static getters, each forwarding one fixed key to
 * LocalizationManager.Instance.Translate and returning the result without caching.
 */
namespace Localization.Strings
{
    /// <summary>
    /// Keys here have two parts, "BrirarelWebServer.&lt;property&gt;".
    /// </summary>
    public static class BrirarelWebServer
    {
        public static string WebServer
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelWebServer.WebServer"); }
        }

        public static string Port
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelWebServer.Port"); }
        }

        public static string Connect
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelWebServer.Connect"); }
        }

        /// <summary>
        /// SwitchOn/SwitchOff and StatusYes/StatusNo are pairs of independent keys; the class holds
        /// no state and never picks one of a pair itself.
        /// </summary>
        public static string SwitchOn
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelWebServer.SwitchOn"); }
        }

        public static string SwitchOff
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelWebServer.SwitchOff"); }
        }

        public static string StatusYes
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelWebServer.StatusYes"); }
        }

        public static string StatusNo
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelWebServer.StatusNo"); }
        }
    }
}
