using System;
using System.IO;

namespace UpdaterCommon
{
    public static class FileUtils
    {
        /// <summary>
        /// True, если хотя бы один файл папки (с подпапками) не открывается на запись без совместного доступа.
        /// Отсутствующая папка заблокированных файлов не содержит.
        /// </summary>
        public static bool IsFolderContainsLockedFiles(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                return false;

            foreach (var file in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
            {
                try
                {
                    using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                }
                catch (IOException)
                {
                    Logger.WriteToLog("Файл заблокирован: " + file);
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    Logger.WriteToLog("Нет доступа к файлу: " + file);
                    return true;
                }
            }

            return false;
        }
    }
}
