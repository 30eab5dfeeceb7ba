namespace Gardalor
{
    /// <summary>The program's folders: its settings files lie in its data folder.</summary>
    public static class AppFolders
    {
        public static string GetConfigFolder()
        {
            return AppDataLocator.GetAppDataPath();
        }
    }
}
