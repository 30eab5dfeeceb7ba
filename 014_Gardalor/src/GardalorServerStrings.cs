namespace Localization.Strings
{
    /// <summary>
    /// The server's own message texts, read through LocalizationManager.Instance at the moment they are read.
    /// </summary>
    public static class GardalorServer
    {
        /// <summary>
        /// The archive has written no frames for several checks in a row.
        /// </summary>
        public static string ArchiveCriticalProblemFound
        {
            get { return LocalizationManager.Instance.Translate("GardalorServer.ArchiveCriticalProblemFound"); }
        }
    }
}
