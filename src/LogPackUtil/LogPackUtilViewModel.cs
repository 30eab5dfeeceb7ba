/*
 * View model for the packing screen: bound properties hold the range, by default the year up to
 * construction time, and the two include options, while commands forward to ILogPackUtilService or
 * ElevationHelper. The system-info label gets a restart note when the process lacks elevation or
 * the elevated service is not alive.
 */
using System;
using System.Windows.Input;
using GUISDK;
using Gardalor.GUI;
using RelayCommand = GUISDK.Controls.RelayCommand;
using Localization;
using LogPackUtil.Logalizer.ElevatedService;

namespace LogPackUtil
{
    class LogPackUtilViewModel
    {
        private readonly ILogPackUtilService _logPackUtilService;
        /// <summary>
        /// Counts RunAnalyzerCommand calls since the last reset; the reset command or a viewer
        /// launch sets it back to zero.
        /// </summary>
        private int _mouseClickCount;

        public bool SaveConfiguration { get; set; }
        public bool SaveSystemInfo { get; set; }
        public string SaveSystemInfoString { get; set; }
        public DateTime StartLocal { get; set; }
        public DateTime EndLocal { get; set; }
        /// <summary>
        /// Evaluated on every read, so both elevation checks run each time it is bound or tested.
        /// </summary>
        public bool IsProcessHasAdminRights => ElevationHelper.IsCurrentProcessWithElevationRights() && ElevationHelper.ServiceIsAlive();
        public ICommand OpenLogsCommand { get; private set; }
        public ICommand ArchiveLogsCommand { get; private set; }
        public ICommand RunAnalyzerCommand { get; private set; }
        public ICommand ResetMouseClickCountCommand { get; private set; }
        public ICommand ElevateCurrentProcessCommand { get; private set; }
        public LogPackUtilViewModel(ILogPackUtilService logPackUtilService)
        {
            _logPackUtilService = logPackUtilService;
            SaveConfiguration = false;
            EndLocal = DateTime.Now;
            StartLocal = EndLocal.AddYears(-1);
            SaveSystemInfoString = LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveSystemInfo");
            OpenLogsCommand = new RelayCommand(OpenLogsCommandExecuted);
            ArchiveLogsCommand = new RelayCommand(ArchiveLogsCommandExecuted);
            RunAnalyzerCommand = new RelayCommand(RunAnalyzerExecute);
            ResetMouseClickCountCommand = new RelayCommand(ResetMouseClickCount);
            ElevateCurrentProcessCommand = new RelayCommand(ElevateCurrentProcess);
            if (!IsProcessHasAdminRights)
            {
                SaveSystemInfoString = SaveSystemInfoString + " " +
                                       LocalizationManager.Instance.Translate("LogPackUtil.Window1.NeedRestart");
            }
        }

        private void OpenLogsCommandExecuted(object o)
        {
            _logPackUtilService.OpenFolderWithLogs();
        }

        private void ArchiveLogsCommandExecuted(object o)
        {
            _logPackUtilService.PackLogs(StartLocal, EndLocal, SaveConfiguration, SaveSystemInfo);
        }

        private void ElevateCurrentProcess(object o)
        {
            ElevationHelper.RestartElevatedProcess();
        }

        private void RunAnalyzerExecute(object o)
        {
            // Pre-increment: calls one to five return early, and the sixth opens the viewer and
            // resets the count.
            if (++_mouseClickCount < 6)
            {
                return;
            }

            _logPackUtilService.OpenLogViewer();
            ResetMouseClickCount(null);
        }

        private void ResetMouseClickCount(object o)
        {
            _mouseClickCount = 0;
        }
    }
}
