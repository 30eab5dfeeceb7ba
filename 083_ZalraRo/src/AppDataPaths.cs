using Gardalor;
using System;
using System.IO;

/// <summary>
/// Вспомогательный класс для работы с файлами сценариев
/// </summary>
public static partial class AppDataPaths
{
    /// <summary>
    /// AppInfo must be assigned before any folder method runs, since each one reads
    /// AppInfo.BrandName.
    /// </summary>
    public static IPluginAppInfo AppInfo;
    public const string TrackerFolderName = "Tracker";
    public const string ConfigFolderName = "MACROSCOPConfigs";

    /// <summary>
    /// Действие по заполнению файла
    /// </summary>
    /// <param name="fileName">Путь к заполняемому файлу</param>
    public delegate void FileWriteAction(string fileName);


    /// <summary>
    /// Путь к пользовательской директории сценариев
    /// </summary>
    /// <returns></returns>
    public static string GetUserDataFolder()
    {
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        // Gives the roaming profile path, then brand, then "Tracker", so each brand keeps its
        // scenarios apart.
        string scenariosPath = Path.Combine(appDataPath, AppInfo.BrandName, TrackerFolderName); // Путь к пользовательской директории со сценариями состоит из пути в профиле и имени бренда

        return scenariosPath;
    }

    /// <summary>
    /// Путь к корневой директории сценариев (ProgramData\Brand\Tracker)
    /// </summary>
    /// <returns></returns>
    public static string GetCommonDataFolder()
    {
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); 

        // HACK: В данный момент используется только корневая папка ProgramData (без учета MotionsConnectionExtra)
        // Такое поведение ошибочно, но на текущий момент координально пересматривать принцип расположения конфигов не планируется.

        string scenariosPath = Path.Combine(appDataPath, AppInfo.BrandName, TrackerFolderName); // Путь к корневой директории со сценариями состоит из пути в профиле и имени бренда

        return scenariosPath;
    }

    public static string GetCommonConfigFolder()
    {
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); 
        // Unlike GetCommonDataFolder, this path has no brand name: ProgramData, then
        // MACROSCOPConfigs, then Tracker.
        string programDataPath = Path.Combine(appDataPath, ConfigFolderName);  // HACK: В OfflineInstaller не используется путь MotionsConnectionExtra, только MACROSCOPConfigs
        string scenariosPath = Path.Combine(programDataPath, TrackerFolderName); 

        return scenariosPath;
    }

    /// <summary>
    /// Замена файла, используя временный файл для формирования нового содержимого
    /// </summary>
    /// <param name="onCreateTempFile">Действие по заполнению временного файла</param>
    /// <param name="pathToFile">Путь к модифицируему файлу</param>
    /// <returns></returns>
    public static bool TryReplaceFile(FileWriteAction onCreateTempFile, string pathToFile)
    {
        try
        {
            // Получаем имя файла из пути
            var fileName = Path.GetFileName(pathToFile);

            // Path.GetFileName returns null only for a null path; such a path is rejected before
            // anything is touched.
            if (fileName == null)
            {
                return false;
            }

            // Формируем путь к временному файлу
            var tempPath = Path.GetTempPath();
            // The temp file takes the target's bare name, so replacing two files with the same
            // name at once collides here.
            tempPath = Path.Combine(tempPath, fileName);

            // Leftover data is cleared first so the write action always starts from a fresh file.
            if (File.Exists(tempPath)) File.Delete(tempPath);

            // Заполняем временный файл
            onCreateTempFile(tempPath);

            // Если прежний файл существует - удаляем его
            if (File.Exists(pathToFile)) File.Delete(pathToFile);

            // Перемещаем временный файл
            File.Move(tempPath, pathToFile);
        }
        catch (Exception)
        {
            // Any failure, including one inside the write action, becomes false; a failure after
            // the delete loses the old file.
            return false;
        }

        return true;
    }
}
