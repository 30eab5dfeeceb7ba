using System;

namespace UpdaterCommon.Updaters
{
    /// <summary>
    /// Обновление nvr: проверка ОС, платформенная часть (Net, плеер), регистрация пакета
    /// автообновления клиентов из папки установки (-dir "папка"), затем перезагрузка, если она нужна.
    /// Код 0 - успех, 1 - ОС не поддерживается или не передана папка установки.
    /// </summary>
    public abstract class NvrServerUpdater
    {
        protected readonly string[] Args;
        protected readonly IProcessService ProcessService;

        /// <summary>
        /// Папка установленного сервера (значение ключа -dir)
        /// </summary>
        protected string Destinationfolder { get; private set; }

        protected NvrServerUpdater(string[] args, IProcessService processService)
        {
            Args = args;
            ProcessService = processService;
            var index = Array.FindIndex(args, a => string.Equals(a, "-dir", StringComparison.OrdinalIgnoreCase));
            if (index >= 0 && index + 1 < args.Length)
                Destinationfolder = args[index + 1];
        }

        protected abstract bool IsOsSupported();
        protected abstract void PlatformSpecificUpdate();
        protected abstract void RegisterClientUpdatePackages();
        protected abstract void PlatformSpecificRebootOsIfRequired();
        protected abstract int RebootMachineAndReRunApp();

        public int UpdateNvrServer()
        {
            if (string.IsNullOrWhiteSpace(Destinationfolder))
            {
                Logger.LogError("Не передана папка установки сервера (-dir).");
                return 1;
            }

            if (!IsOsSupported())
                return 1;

            PlatformSpecificUpdate();

            Logger.WriteToLog(string.Format("Регистрируем пакет автообновления клиентов из {0}", Destinationfolder));
            RegisterClientUpdatePackages();

            PlatformSpecificRebootOsIfRequired();
            Logger.WriteToLog("Обновление nvr завершено.");
            return 0;
        }
    }
}
