namespace LogPackUtil
{
    /// <summary>
    /// Where the programs keep what the utility packs and analyses, under their shared data folder
    /// (&lt;CommonApplicationData&gt;/Gardalor): the logs (a folder Logs_&lt;program&gt; a program, a dated folder a run in
    /// it) and the configuration snapshots the server writes (AppPaths' backup folder, a dated folder a snapshot).
    /// </summary>
    internal static class LogsPathProvider
    {
        public static string GetAppDataPath()
        {
            return AppDataLocator.GetAppDataPath();
        }

        public static string GetLogsPath()
        {
            return System.IO.Path.Combine(GetAppDataPath(), "Logs");
        }

        public static string GetConfigsPath()
        {
            return AppPaths.GetRootBackupFolder();
        }

        public static string GetDefaultLogsDirectory()
        {
            return GetLogsPath();
        }
    }
}
