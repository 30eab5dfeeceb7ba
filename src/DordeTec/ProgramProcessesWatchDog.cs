/*
 * Decides at startup whether this server runs as one of several instances on the same machine. A
 * non-negative instance number on Windows turns on multi-server mode, which sets the process
 * border color and keeps renaming the window title to include the instance number. Otherwise, a
 * second running copy of the main process shuts this application down.
 */
namespace DordeTec
{
    using System;
    using System.Diagnostics;
    using Gardalor;

    /// <summary>
    /// Монитор процессов запущенного приложения и сопутствующих
    /// </summary>
    internal class ProgramProcessesWatchDog : IDisposable
    {
        private ProcessTitleSetter _processTitleSetter;
        private bool _disposed;

        private readonly IManagedProcessService _managedProcessService;
        private readonly int _serverInstanceCmdValue;
        private readonly IMcLogger _logger;

        public bool MultiServerOnOneMachineMode { get; private set; }

        public ProgramProcessesWatchDog(IManagedProcessService managedProcessService, int serverInstanceCmdValue, IMcLogger logger)
        {
            _managedProcessService = managedProcessService;
            _serverInstanceCmdValue = serverInstanceCmdValue;
            _logger = logger;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            
            _disposed = true;
            _processTitleSetter?.Dispose();
        }

        public void StartWatch()
        {
            // For example, -1 gives single mode, while 2 gives a title built from MainProcessName
            // followed by Instance_2.
            var multiServerOnOneMachineMode = _serverInstanceCmdValue >= 0;
            MultiServerOnOneMachineMode = multiServerOnOneMachineMode;
            
            // With a non-negative number on a non-Windows platform the flag stays true, but the
            // duplicate check still runs.
            if (!multiServerOnOneMachineMode || !PlatformInfo.IsWindows)
            {
                CheckAnotherProcessesAndCrushIfDetect();
                return;
            }
            
            ProcessManager.SetProcessBorderColorIfSupported(_serverInstanceCmdValue);
            _logger.LogDebug(string.Format("Мультисерверный режим активирован! Экземпляр сервера номер {0}. Запускаем процесс переименования заголовка процесса", _serverInstanceCmdValue));
            _processTitleSetter = new ProcessTitleSetter(Process.GetCurrentProcess(), string.Format("{0}Instance_{1}", PlatformInfo.MainProcessName, _serverInstanceCmdValue));
            _processTitleSetter.Start();
        }

        private void CheckAnotherProcessesAndCrushIfDetect()
        {
            var anotherServerInstances = _managedProcessService.GetProcessesByName(new ProcessName(PlatformInfo.MainProcessName));
            // More than one matching process triggers shutdown with exit code 0; a null result or
            // a single match lets startup continue.
            if (anotherServerInstances != null && anotherServerInstances.Length > 1)
            {
                _logger.LogInfo("Закрываем приложение, т.к. обнаружено уже запущенное приложение.");
                ApplicationManager.ShutdownApplication(0);
            }
        }
    }
}
