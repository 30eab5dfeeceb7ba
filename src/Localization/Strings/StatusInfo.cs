/*
 * Supplies one main-window status text, fetched by key through
 * LocalizationManager.Instance.Translate each time it is read.
 */
namespace Localization.Strings
{
    public static class StatusInfo
    {
        public static class MainWindow
        {
            /// <summary>
            /// @StatusInfo.MainWindow.LicenseNotInstalled
            /// </summary>
            public static string LicenseNotInstalled
            {
                get
                {
                    // The unqualified name resolves through the enclosing Localization namespace.
                    return LocalizationManager.Instance.Translate(@"StatusInfo.MainWindow.LicenseNotInstalled");
                }
            }
        }
    }
}
