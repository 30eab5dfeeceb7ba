namespace PelsaTro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using PelsaTro.Utils;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>
    /// Содержит полные пути для системных папок
    /// </summary>
    internal static class SysPaths
    {
        /// <summary>
        /// Имя папки с конфигами в ProgramData (добавляется к названию бренда)
        /// </summary>
        public const string ProgramDataConfigFolderName = "Config";

        /// <summary>
        /// Название бренда
        /// </summary>
        public const string Brand = "Brirarel";

        /// <summary>
        /// Путь к папке, в которой лежит исполнительный файл
        /// </summary>
        private static string _executablePath;

        /// <summary>
        /// Путь к папке конфигурации приложения в ProgramData
        /// </summary>
        private static string _commonApplicationConfigPath = string.Empty;

        /// <summary>
        /// Указатель на то, что установка имеет тестовый характер
        /// </summary>
        public static bool IsTestingMode { get; set; }

        /// <summary>
        /// Тестовый путь установки
        /// </summary>
        public static string TestingInstallationPath { get; set; }

        /// <summary>
        /// Путь с именем исполнительного файла
        /// </summary>
        public static string ExecutablePathWithName
        {
            // Resolves to the Updater executable in this folder, or in its TEST subfolder when
            // testing mode was on at first access; this is the path written to RunOnce before a
            // reboot.
            get { return Path.Combine(ExecutablePath, AppName); }
        }

        /// <summary>
        /// Название исполнительного файла
        /// </summary>
        public static string AppName
        {
            get { return string.Format("{0}Updater.exe", Brand); }
        }

        /// <summary>
        /// Путь к папке тестирования
        /// </summary>
        public static string TestingPath
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TEST"); }
        }

        /// <summary>
        /// Путь к папке, в которой лежит исполнительный файл
        /// </summary>
        public static string ExecutablePath
        {
            // The folder is cached on first access, so IsTestingMode must be set before anything
            // reads this property; changing it later has no effect.
            get
            {
                if (!string.IsNullOrWhiteSpace(_executablePath))
                {
                    return _executablePath;
                }

                _executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (IsTestingMode)
                {
                    _executablePath = Path.Combine(_executablePath, "TEST");
                }

                return _executablePath;
            }
        }

        /// <summary>
        /// файлы конфига, которые нужно будет сохранить
        /// </summary>
        public static readonly List<string> ConfigFiles = new List<string>
         {
             "Current.CmnConf",
             "Server.SrvConf.Backup",
             "ServerId",
             "Server.SrvConf",
             "ServerState.SrvConf",
             "ArchiveSystem.state",
             "ArchiveSystem.ver",
             "ArchiveSystem.xml"
         };


        /// <summary>
        /// Путь к папке, в которой храняться сохранения сервера
        /// </summary>
        public static string AppConfigsPath
        {
            // Folder under ProgramData where server saves are kept, separate from
            // CommonApplicationConfigPath and not created here.
            get { return Path.Combine(CommonApplicationDataPath, string.Format("{0}ServerConfigs", Brand)); }
        }

        public static string RevertVersionInstallerPath
        {
            get { return Path.Combine(CommonApplicationConfigPath, "ServerRevert"); }
        }

        public static string UpdaterExitCodeFilePath
        {
            get { return Path.Combine(CommonApplicationConfigPath, "UpdaterExitCode"); }
        }

        /// <summary>
        /// Путь к системному меню "Пуск" установленной программы
        /// </summary>
        public static string SystemShortcutsPath
        {
            get { return Path.Combine(CommonApplicationDataPath, @"Microsoft\Windows\Start Menu\Programs"); }
        }

        /// <summary>
        /// Пути к ярлыкам в системном меню "Пуск"
        /// </summary>
        public static string[] ShortcutsPath
        {
            // Throws if the Start Menu programs folder is missing; matches only top-level folders
            // whose names start with the brand.
            get { return Directory.GetDirectories(SystemShortcutsPath, string.Format("{0}*", Brand), SearchOption.TopDirectoryOnly); }
        }

        /// <summary>
        /// Путь к папке для файлов конфигурации приложений для всех пользователей Windows
        /// </summary>
        public static string CommonApplicationDataPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }

        /// <summary>
        /// Путь к папке конфигурации приложения в ProgramData (создается при отсутствии)
        /// </summary>
        public static string CommonApplicationConfigPath
        {
            // Cached after the first call, and the folder is created at that point, so every file
            // path built on it (exit code, revert installer) can be written to directly.
            get
            {
                if (_commonApplicationConfigPath != string.Empty)
                {
                    return _commonApplicationConfigPath;
                }

                string commonApplicationDataPath = CommonApplicationDataPath;

                // Brand and folder name are joined with no separator, giving a single folder name
                // such as BrirarelConfig, not a subfolder.
                string programDataConfigPath = string.Concat(Brand, ProgramDataConfigFolderName);

                _commonApplicationConfigPath = Path.Combine(commonApplicationDataPath, programDataConfigPath);

                if (!Directory.Exists(_commonApplicationConfigPath))
                {
                    Directory.CreateDirectory(_commonApplicationConfigPath);
                }

                return _commonApplicationConfigPath;
            }
        }

        /// <summary>
        /// Получить InstallationPath установленного приложения (независимо от 64-битности)
        /// </summary>
        public static string InstallationPath
        {
            // Returns null when no uninstall entry has an InstallLocation; callers must handle
            // that case, since only a log line is written here.
            get
            {
                //в тестовом режиме используем заданный тестовый путь установки
                if (IsTestingMode)
                {
                    return TestingInstallationPath;
                }

                //для 32-битных реестр был создан установщиком как всегда для 32-битного приложения
                string installationPath = WinRegistryHelper.ReadRegHklmValue(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GalsaVel_is1", "InstallLocation");
                
                // Keys are tried in a fixed order and the first non-empty value wins, so if
                // several editions are installed, the plain server entry takes priority. Values
                // come back lower-cased from the registry helper.
                if (string.IsNullOrEmpty(installationPath))
                    installationPath = WinRegistryHelper.ReadRegHklm64Value(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GalsaVel(x64)_is1", "InstallLocation");

                if (string.IsNullOrEmpty(installationPath))
                    installationPath = WinRegistryHelper.ReadRegHklmValue(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrirarelStandalone_is1", "InstallLocation");

                if (string.IsNullOrEmpty(installationPath))
                    installationPath = WinRegistryHelper.ReadRegHklm64Value(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrirarelStandalone(x64)_is1", "InstallLocation");

                if (string.IsNullOrEmpty(installationPath))
                    installationPath = WinRegistryHelper.ReadRegHklmValue(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrirarelStandalone_Ultra_is1", "InstallLocation");

                if (string.IsNullOrEmpty(installationPath))
                    installationPath = WinRegistryHelper.ReadRegHklm64Value(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrirarelStandalone(x64)_Ultra_is1", "InstallLocation");

                if (string.IsNullOrEmpty(installationPath))
                    installationPath = WinRegistryHelper.ReadRegHklmValue(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GalsaVel_Ultra_is1", "InstallLocation");

                if (string.IsNullOrEmpty(installationPath))
                    installationPath = WinRegistryHelper.ReadRegHklm64Value(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GalsaVel(x64)_Ultra_is1", "InstallLocation");

                //в сообщении убрали путь в реестре, чтобы не было лишней информации для конечного пользователя
                if (string.IsNullOrEmpty(installationPath))
                    UpdaterCommon.Logger.WriteToLog("ERROR: Не найдено место установки обновляемого приложения.");

                return installationPath;
            }
        }
    }
}
