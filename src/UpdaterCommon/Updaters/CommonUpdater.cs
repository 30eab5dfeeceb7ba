using System;
using System.IO;

namespace UpdaterCommon.Updaters
{
    /// <summary>
    /// Общая часть обновления сервера и клиента. Инсталляторы ищутся в папке апдейтера (AppPath);
    /// параметры подключения клиента приходят в тех же ключах, с которыми запускается клиент:
    /// -clientpath "папка клиента" -server ip -port порт -user "имя" -ph хэш -usertype тип.
    /// </summary>
    public abstract class CommonUpdater
    {
        /// <summary>
        /// Исполняемый файл клиента в папке ClientPath
        /// </summary>
        protected const string ClientProcessName = "BrirarelClient.exe";

        /// <summary>
        /// Время ожидания инсталлятора - 1 час
        /// </summary>
        private const int InstallerTimeout = 60 * 60 * 1000;

        protected readonly string[] Args;
        protected readonly IProcessService ProcessService;

        /// <summary>
        /// Папка апдейтера, в ней лежат инсталляторы
        /// </summary>
        protected string AppPath { get; private set; }

        protected string ClientPath { get; set; }
        protected string ServerIp { get; private set; }
        protected string Port { get; private set; }
        protected string Username { get; private set; }
        protected string PassHash { get; private set; }
        protected string UserType { get; private set; }

        protected CommonUpdater(string[] args, IProcessService processService)
        {
            Args = args;
            ProcessService = processService;
            AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            ClientPath = GetArgValue("-clientpath");
            ServerIp = GetArgValue("-server");
            Port = GetArgValue("-port");
            Username = GetArgValue("-user");
            PassHash = GetArgValue("-ph");
            UserType = GetArgValue("-usertype");
        }

        public abstract void Update();

        protected void WriteToLog(string text)
        {
            Logger.WriteToLog(text);
        }

        /// <summary>
        /// Значение, следующее за ключом (null, если ключа или значения нет)
        /// </summary>
        private string GetArgValue(string key)
        {
            var index = Array.FindIndex(Args, a => string.Equals(a, key, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index + 1 >= Args.Length)
                return null;
            return Args[index + 1];
        }

        /// <summary>
        /// Первый файл в папке апдейтера по шаблону; если его нет - FileNotFoundException
        /// </summary>
        protected string GetInstallerFilePath(string searchPattern)
        {
            var files = Directory.GetFiles(AppPath, searchPattern, SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
                throw new FileNotFoundException(string.Format("В папке {0} не найден инсталлятор {1}", AppPath, searchPattern));
            return files[0];
        }

        /// <summary>
        /// Запускает инсталлятор и ждёт его завершения. Коды 0, 1641 и 3010 (нужна перезагрузка) - успех,
        /// иначе исключение.
        /// </summary>
        protected void StartInstaller(string searchPattern, string installerArgs)
        {
            var installerPath = GetInstallerFilePath(searchPattern);
            WriteToLog(string.Format("Запускаем инсталлятор {0} с параметрами: {1}", installerPath, installerArgs));
            var exitCode = ProcessService.LaunchProgram(installerPath, installerArgs, true, InstallerTimeout);
            if (exitCode != 0 && exitCode != 1641 && exitCode != 3010)
                throw new Exception(string.Format("Инсталлятор {0} завершился с кодом {1}", installerPath, exitCode));
        }

        protected void StartPlayerInstaller()
        {
            StartInstaller("*player *installer*.exe", "/verysilent");
        }
    }
}
