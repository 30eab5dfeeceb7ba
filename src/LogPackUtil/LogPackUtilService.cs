/*
 * Builds a zip of application logs for a chosen time range, optionally adding the newest
 * configuration snapshot and freshly collected system information. PackLogs asks for a target
 * file, stores the end time in a field, and runs Pack inside a wait dialog. Pack rescans the
 * configs and logs roots into the two item collections, selects each application's items through
 * ZippingItemsFilter, and hands the combined list to ZippingService. The parse methods read
 * timestamps from folder names and one of them uses _endTimeLocal, so that field must be set
 * before any parse runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Gardalor.Util;
using GUISDK;
using GUISDK.Controls;
using Localization;
using static Localization.Strings.LogPackUtil;
using LogPackUtil.SystemInfos;
using Path = LogPackUtil.LogsPathProvider;

namespace LogPackUtil
{
    internal class LogPackUtilService : ILogPackUtilService
    {
        private readonly MessageBoxService _messageBoxService;
        private readonly ZippingService _zippingService;
        private readonly LogViewService _logViewService;
        private readonly SystemInfoSavers _systemInfoSavers;

        /// <summary>
        /// Name of the temporary system-info folder under the logs root; it is also that folder's
        /// name inside the archive.
        /// </summary>
        private const string _systemInfoTempFolder = "SystemInfo";
        private readonly string _logsPath = Path.GetLogsPath();
        private readonly string _appDataPath = Path.GetAppDataPath();
        private readonly string _configsPath = Path.GetConfigsPath();
        /// <summary>
        /// Path here is the LogsPathProvider alias, so the standard path class has to be written
        /// out in full.
        /// </summary>
        private readonly string _systemInfoTempPath = System.IO.Path.Combine(Path.GetLogsPath(), _systemInfoTempFolder);
        /// <summary>
        /// Dated configuration snapshots found under the configs root; cleared and refilled on each
        /// parse.
        /// </summary>
        private readonly List<ZippingItem> _configsZippingItems = new List<ZippingItem>();
        /// <summary>
        /// Log items keyed by application name, each list sorted by creation time; each parse
        /// replaces the list for every application folder it finds.
        /// </summary>
        private readonly Dictionary<string, List<ZippingItem>> _applicationsZippingItems = new Dictionary<string, List<ZippingItem>>();
        /// <summary>
        /// Set by PackLogs before Pack runs; serves as the range end and as the stamp of the
        /// undated System log folder.
        /// </summary>
        private DateTime _endTimeLocal;

        public LogPackUtilService(
            MessageBoxService messageBoxService,
            ZippingService zippingService,
            LogViewService logViewService,
            SystemInfoSavers systemInfoSavers)
        {
            _messageBoxService = messageBoxService;
            _zippingService = zippingService;
            _logViewService = logViewService;
            _systemInfoSavers = systemInfoSavers;
        }

        public void PackLogs(DateTime startTimeLocal, DateTime endTimeLocal, bool saveConfiguaration, bool saveSystemInfo)
        {
            // Default name is Logs_<start>-<end>, plus _withConfigs when configs are included,
            // then .zip; both times use the yyyy-MM-dd#HH_mm_ss pattern, the same one the dated
            // log folders use.
            string defaultName = string.Format(
                    "Logs_{0:yyyy-MM-dd#HH_mm_ss}-{1:yyyy-MM-dd#HH_mm_ss}{2}.{3}",
                    startTimeLocal, endTimeLocal, saveConfiguaration ? "_withConfigs" : "", "zip");
            string zipPath;
            // Cancelling the save dialog ends the operation with nothing packed.
            if (!_messageBoxService.ShowSaveFileDialog("zip", out zipPath, defaultName))
            {
                return;
            }

            // Has to be stored before Pack, because parsing the System folder stamps its item with
            // this value.
            _endTimeLocal = endTimeLocal;
            // Pack runs as the wait dialog's work; the lambda reaches return true only after Pack
            // completes.
            using (var waitDialog = new WaitDialog(null, LocalizationManager.Instance.Translate("LogPackUtil.Window1.Logpacking"),
                host =>
                {
                    Pack(startTimeLocal, saveConfiguaration, saveSystemInfo, zipPath);
                    return true;
                }))
            {
                waitDialog.Run();
                // The success box appears only when the dialog result is the boolean true from the
                // lambda.
                if (waitDialog.Result is bool && (bool)waitDialog.Result)
                {
                    _messageBoxService.ShowInfo(LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveSuccessResultNotifyBox"));
                }
            }
        }

        private void Pack(DateTime startTimeLocal, bool saveConfiguaration, bool saveSystemInfo, string zipPath)
        {
            // Equal start and end are accepted; only a reversed range is rejected.
            if (startTimeLocal > _endTimeLocal)
            {
                throw new ArgumentException("Start Time should be less than End Time");
            }

            ParseLogsRootDirectories();
            List<ZippingItem> sequence = new List<ZippingItem>();
            // Each application's list is filtered on its own, so every application contributes its
            // own contiguous run of folders covering the range.
            foreach (var zippingItems in _applicationsZippingItems.Values)
            {
                var itemsInInterval = ZippingItemsFilter.GetItemsInInterval(zippingItems, startTimeLocal, _endTimeLocal);
                sequence.AddRange(itemsInInterval);
            }

            // Only one snapshot, the newest, is added; if several share the latest time, First
            // takes the earliest of them in scan order.
            if (saveConfiguaration && _configsZippingItems.Any())
            {
                DateTime lastCreationTimeLocal = _configsZippingItems.Max(zippingItem => zippingItem.CreationTimeLocal);
                sequence.Add(_configsZippingItems.First(z => z.CreationTimeLocal == lastCreationTimeLocal));
            }

            if (saveSystemInfo)
            {
                // Clearing first keeps leftovers from an earlier run out of the archive.
                DirectoryHelper.TryDeleteDirectoryWithFiles(_systemInfoTempPath);
                Directory.CreateDirectory(_systemInfoTempPath);

                // Event logs are limited to the same range; the other savers take no times.
                _systemInfoSavers.EventsLogSaver.SaveEventsLog(startTimeLocal, _endTimeLocal, EventsLogType.Application, _systemInfoTempPath);
                _systemInfoSavers.EventsLogSaver.SaveEventsLog(startTimeLocal, _endTimeLocal, EventsLogType.System, _systemInfoTempPath);
                _systemInfoSavers.DxDiagInfoSaver.SaveInfo(_systemInfoTempPath);
                _systemInfoSavers.InstalledAppsInfoSaver.SaveInfo(_systemInfoTempPath);
                _systemInfoSavers.EnvironmentInfoSaver.SaveInfo(_systemInfoTempPath);

                // Added directly rather than through the interval filter, so its start-time stamp
                // does not affect selection.
                var zippingItem = new ZippingItem(startTimeLocal, _systemInfoTempPath, _systemInfoTempFolder);
                sequence.Add(zippingItem);
            }

            _zippingService.Save(sequence, zipPath);

            // Removed again after zipping so the collected files do not stay inside the logs root.
            DirectoryHelper.TryDeleteDirectoryWithFiles(_systemInfoTempPath);
        }

        public void OpenFolderWithLogs()
        {
            Process.Start(Path.GetLogsPath());
        }

        public void OpenLogViewer()
        {
            _logViewService.Show();
        }

        /// <summary>
        /// Each root is read in its own try block, so an unreadable configs root still lets logs be
        /// parsed and the other way round; failures are only logged.
        /// </summary>
        private void ParseLogsRootDirectories()
        {
            _configsZippingItems.Clear();
            try
            {
                var configsDirectoriesPaths = Directory.GetDirectories(_configsPath);
                ParseConfigsFolder(configsDirectoriesPaths);
            }
            catch (Exception ex)
            {
                ex.LogException("{D280C407-3E51-416B-9A07-76CECE5897E2}");
            }

            try
            {
                var logDirectoriesPaths = Directory.GetDirectories(_logsPath);
                ParseLogsFolder(logDirectoriesPaths);
            }
            catch (Exception ex)
            {
                ex.LogException("Ошибка при обработке папки с логами.");
            }
        }

        private void ParseLogsFolder(string[] logDirectoriesPaths)
        {
            foreach (var logRootSubFolder in logDirectoriesPaths)
            {
                try
                {
                    // The last path segment is the folder name, e.g. <logs root>\Logs_App gives
                    // Logs_App and app name App.
                    var directoryName = logRootSubFolder.Split(System.IO.Path.DirectorySeparatorChar).Last();
                    // The first five characters are dropped without checking the prefix; a shorter
                    // name makes Substring throw, which the catch below logs before the next
                    // folder is tried.
                    var appName = directoryName.Substring("Logs_".Length);

                    // The System folder has no dated subfolders, so it is packed whole as one
                    // item.
                    if (directoryName == "Logs_System")
                    {
                        ParseAppLogFolderWithoutDateTime(appName, logRootSubFolder);
                        continue;
                    }
                    var appLogFolder = Directory.GetDirectories(logRootSubFolder);
                    
                    ParseAppLogFolder(appName, appLogFolder);
                }
                catch (Exception ex)
                {
                    ex.LogException("{238E8334-9787-4FCB-A025-E7F12CDB043B}");
                }
            }
        }

        /// <summary>
        /// Each subfolder name must be a timestamp of the form yyyy-MM-dd HH.mm.ss.fff; any other
        /// name fails ParseExact and is logged and skipped. The archive path is taken relative to
        /// the app-data root, so the configs root is expected to lie inside it.
        /// </summary>
        private void ParseConfigsFolder(string[] appSubFolders)
        {
            foreach (var subFolder in appSubFolders)
            {
                try
                {
                    ZippingItem zippingItem = new ZippingItem(
                    DateTime.ParseExact(subFolder.Split(System.IO.Path.DirectorySeparatorChar).Last(), "yyyy-MM-dd HH.mm.ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None),
                    subFolder,
                    subFolder.Substring(_appDataPath.Length + 1));
                    _configsZippingItems.Add(zippingItem);
                }
                catch (Exception ex)
                {
                    ex.LogException("{0FC9341A-4F30-433A-9321-6DCFB8D75B30}");
                }
            }
        }

        /// <summary>
        /// Stamped with _endTimeLocal, so as the only item in its list it passes GetItemsInInterval
        /// for any valid range: the start lookup finds nothing unless start equals end, falls back
        /// to First, and the end lookup finds the same item.
        /// </summary>
        private void ParseAppLogFolderWithoutDateTime(string appName, string subDirectoryPath)
        {
            var zippingItemsSequnce = new List<ZippingItem>();
            ZippingItem zippingItem =
                        new ZippingItem(
                            _endTimeLocal,
                            subDirectoryPath,
                            subDirectoryPath.Substring(_logsPath.Length + 1));
            zippingItemsSequnce.Add(zippingItem);
            _applicationsZippingItems[appName] = zippingItemsSequnce;
        }

        /// <summary>
        /// Dated subfolder names must match yyyy-MM-dd#HH_mm_ss; archive paths are relative to the
        /// logs root, e.g. &lt;logs root&gt;\Logs_App\&lt;stamp&gt; becomes Logs_App\&lt;stamp&gt;.
        /// </summary>
        private void ParseAppLogFolder(string appName, string[] appSubFolders)
        {
            var zippingItemsSequnce = new List<ZippingItem>();
            foreach (var subFolder in appSubFolders)
            {
                try
                {
                    ZippingItem zippingItem =
                        new ZippingItem(
                            DateTime.ParseExact(subFolder.Split(System.IO.Path.DirectorySeparatorChar).Last(), "yyyy-MM-dd#HH_mm_ss", CultureInfo.InvariantCulture, DateTimeStyles.None),
                            subFolder,
                            subFolder.Substring(_logsPath.Length + 1));
                    zippingItemsSequnce.Add(zippingItem);
                }
                catch (Exception ex)
                {
                    ex.LogException("{0FC9341A-4F30-433A-9321-6DCFB8D75B30}");
                }
            }

            // Ascending order is required by GetItemsInInterval, which looks for the last item at
            // or before each bound, so the directory listing order does not matter.
            zippingItemsSequnce.Sort((fierst, second) => DateTime.Compare(fierst.CreationTimeLocal, second.CreationTimeLocal));
            _applicationsZippingItems[appName] = zippingItemsSequnce;
        }
    }
}
