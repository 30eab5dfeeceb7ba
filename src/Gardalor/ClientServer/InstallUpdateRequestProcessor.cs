/*
 * Receives an update archive from the client in chunks, unpacks it into a temporary update folder
 * and starts the updater, then shuts this server down. _Initialize runs once per packet. It stops
 * the watchdog session, appends the bytes to the archive and, on the last packet, extracts the
 * archive, checks its contents and launches the updater. Replies go out through the DataQueue that
 * the base class reads. Every failure path restarts the watchdog. When the request is released
 * after a successful launch, _Release kills the listed server processes and terminates the
 * application so the updater can replace the files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.Util;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Процессор обработки типа запроса, обработки запросов
    /// </summary>
    [RequestProcessorRegInfo(
        NeedAuth = true,
        NeedConfig = false,
        NeedLicense = false,
        NeedSameVersion = false,
        CanExecuteWhenIncorrectState = true)]
    class InstallUpdateRequestProcessor : StreamedRequestProcessor<InstallUpdateRequest, object>
    {
        private readonly PlatformServicesProvider _platformServicesProvider;

        /// <summary>
        /// Subfolders of _updaterPath. New must come from the unpacked archive and holds the
        /// version to install; Backup gets a copy of the current server directory when the first
        /// packet arrives.
        /// </summary>
        internal const string UpdaterNewVersionFolderName = "New";
        internal const string UpdaterBackupVersionFolderName = "Backup";

        private readonly IAppTerminator _appTerminator;
        private readonly IAuthorizator _authorizator;
        /// <summary>
        /// Its session is stopped before each packet is handled and restarted only when the update
        /// is abandoned.
        /// </summary>
        private readonly IUserSessionService _watchdogService;

        private readonly IPlatformEnvironment _platformEnvironmentService;

        public override string ToString()
        {
            return nameof(InstallUpdateRequestProcessor);
        }

        /// <summary>
        /// Убиваемые при обновлении процессы
        /// </summary>
        private string[] ProcessesToKill =>
            new[]
            {
                AppConstants.GalsaVel,
                AppConstants.Configurator,
                AppConstants.ConverterProcess,
                AppConstants.ConverterService,
                AppConstants.AchAnalysisMonitor,
                AppConstants.AchServer,
                AppConstants.AntispamCheckerProcess,
                AppConstants.AntispamCheckerService,
                AppConstants.ExportNotificationSenderProcess,
                AppConstants.NetmapService,
                AppConstants.WebSocketService,
                AppConstants.WhiteListCheckerService,
                AppConstants.WhiteListCheckerProcess,
                AppConstants.AuxiliaryProcess,
            };

        /// <summary>
        /// Working folder under the system temp path, named after AppConstants.UpdaterName. It is
        /// deleted and recreated on every first packet and holds the archive, the unpacked updater
        /// and the New and Backup folders.
        /// </summary>
        private readonly string _updaterPath;

        #region Constructor

        public InstallUpdateRequestProcessor(
            PlatformServicesProvider platformServicesProvider, 
            IAppTerminator appTerminator,
            IAuthorizator authorizator,
            IUserSessionService watchdogService)
        {
            _updaterPath = Path.Combine(Path.GetTempPath(), AppConstants.UpdaterName);
            _logger = LoggerFactory.LogInstance();
            _platformEnvironmentService = platformServicesProvider.GetEnvironmentService();

            // The base class sends whatever it reads from queueReader, which is set to the queue
            // built below. Each ServerTransferComplete enqueued later therefore becomes a reply to
            // the client.
            MaxSentObjects = 5;

            // Создаем очередь
            _queue = new DataQueue<object>(32, false, false);

            // Устанавливаем интерфейс для чтения данных из очереди в базовом классе
            queueReader = _queue;

            _platformServicesProvider = platformServicesProvider;
            _appTerminator = appTerminator;
            _authorizator = authorizator;
            _watchdogService = watchdogService;
        }
        #endregion

        #region Initialize
        protected override void _Initialize(InstallUpdateRequest request)
        {
            // This runs for every packet, so intermediate packets leave the watchdog stopped; only
            // the failure paths below restart it.
            StopWatchdog();

            try
            {
                // Both paths are rebuilt on each call from _updaterPath, so every packet of one
                // update writes to the same archive file.
                _updaterArchive = UpdaterArchive;
                _updaterApp = UpdaterApp;

                // Сохраняем пришедший архив на диск
                if (!WriteUpdateFile(request))
                {
                    StartWatchdogTask();
                    return;
                }

                // Если есть еще куски с архивом, то послыаем ответ
                if (!request.IsLastPacket)
                {
                    // Acknowledges a middle chunk so the client sends the next one; nothing is
                    // extracted until IsLastPacket.
                    _queue.Enqueue(new ServerTransferComplete());
                    return;
                }

                // Распаковываем файлы в папке обновлений
                _logger.LogInfo(string.Format("Сохранили архив с обновлением на диск: {0}", _updaterArchive));
                // Unpacks into _updaterPath itself, so the archive must contain the updater
                // executable and the New folder at its top level for CheckExistance to pass.
                ExtractZip();

                // Проверяем наличие необходимых файлов
                if (!CheckExistance())
                {
                    StartWatchdogTask();
                    return;
                }

                // Запускаем программу обновления
                LaunchUpdate();
            }
            catch (Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "");
                _logger.LogException(ex, "Ошибка при обновлении.");
                
                // Any exception is caught here, including an I/O error from deleting or creating
                // the folder in WriteUpdateFile, and the update is abandoned with the watchdog
                // restarted.
                StartWatchdogTask();
            }
        }

        // Останавливаем сторожевой процесс перед обновлением
        private void StopWatchdog()
        {
            try
            {
                var timeout = 30 * 1000;

                // Wait returns false after 30 seconds without throwing, and the update goes on
                // anyway. Errors raised by the stop task reach the catch as an exception from Wait
                // and are only logged.
                _watchdogService.StopSessionAsync().Wait(timeout);
            }
            catch (Exception e)
            {
                LoggerFactory.LogInstanceFor("Watchdog").LogException(e,
                    string.Format("Error occurred while stop watchdog before update server in {0}", this.ToString()));
            }
        }

        // Запускаем сторожевой процесс снова, если обновление не удалось
        private void StartWatchdogTask()
        {
            // Fire-and-forget, so the failure path returns at once; errors from the restart are
            // only logged.
            Task.Run(async () =>
            {
                try
                {
                    await _watchdogService.StartSessionAsync();
                }
                catch (Exception e)
                {
                    LoggerFactory.LogInstanceFor("Watchdog").LogException(e,
                        string.Format("Error occurred while start watchdog after update server in {0}", this.ToString()));
                }
            });
        }

        #endregion
        #region Private

        /// <summary>
        /// Intentionally empty: replies are produced in _Initialize and LaunchUpdate, not here.
        /// </summary>
        protected override void _PrepareDataForSending(InstallUpdateRequest request)
        {
        }

        /// <summary>
        /// Проверяет наличие основных файлов
        /// </summary>
        /// <returns></returns>
        private bool CheckExistance()
        {
            // Both the updater executable and the New folder must exist; if either is missing the
            // update stops before anything is launched.
            if (!File.Exists(_updaterApp))
            {
                _logger.LogInfo(string.Format("В архиве не содержится программа обновления ({0}), обновление будет прервано", _updaterApp));
                return false;
            }

            if (!Directory.Exists(Path.Combine(_updaterPath, UpdaterNewVersionFolderName)))
            {
                _logger.LogInfo(string.Format("В архиве не содержится папка с новой версией ({0}), обновление будет прервано", new object[]
                {Path.Combine(_updaterPath, UpdaterNewVersionFolderName)
                }));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Распаковывает зип архив во временную папку
        /// </summary>
        private void ExtractZip()
        {
            _platformServicesProvider.GetZipUtilsService().Unzip(_updaterArchive, _updaterPath);
            _logger.LogInfo("Извлекли содержимое архива");
        }

        private string UpdaterApp => Path.Combine(_updaterPath, $"{AppConstants.UpdaterName}.exe");

        /// <summary>
        /// Запускает программу, которая будет устанавливать обновление
        /// </summary>
        private void LaunchUpdate()
        {
            var updaterApp = UpdaterApp;
            var argStr = ArgString;

            var procInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(ArchiveFlags.GetServerDirectory(), updaterApp),
                Arguments = argStr,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            // If the start fails, _isSuccess stays false and nothing is queued, so _Release will
            // not shut the server down.
            if (!TryToStartProcess(procInfo))
            {
                StartWatchdogTask();
                return; //запуск не удался -завершаем выполнение метода
            }
            _logger.LogInfo("Программа обновления запущена успешно.");

            // Only this flag lets _Release kill the processes and terminate the application.
            _isSuccess = true;

            // посылаем сообщение об окончании
            _queue.Enqueue(new ServerTransferComplete());
        }

        /// <summary>
        /// Пытается запустить процесс. Если удачно - возвращает True.
        /// </summary>
        /// <param name="procInfo"></param>
        /// <returns></returns>
        private bool TryToStartProcess(ProcessStartInfo procInfo)
        {
            try
            {
                _platformServicesProvider.GetNativeService().StartProcess(procInfo);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Ошибка при запуске программы обновления.");
            }
            return false;
        }

        /// <summary>
        /// The updater copies New into the server directory, saving to Backup, waits for this
        /// process id to exit and restarts GalsaVel from the server directory. The -pargs part is
        /// added only when this process's command line is non-empty. For example, with an empty
        /// command line the string ends with "-pname \"…\\GalsaVel\"  -pwait \"&lt;pid&gt;\"",
        /// which has two spaces.
        /// </summary>
        private string ArgString => $"-sourcefolder \"{Path.Combine(_updaterPath, UpdaterNewVersionFolderName)}\" "
                                       + $"-backupfolder \"{Path.Combine(_updaterPath, UpdaterBackupVersionFolderName)}\" "
                                       + $"-destinationfolder \"{ArchiveFlags.GetServerDirectory()}\" "
                                       + $"-pname \"{Path.Combine(ArchiveFlags.GetServerDirectory(), AppConstants.GalsaVel)}\" "
                                       + (string.IsNullOrEmpty(_platformEnvironmentService.GetCommandLine()) ? string.Empty :
                                       $"-pargs \"{_platformEnvironmentService.GetCommandLine()}\"")
                                       + $" -pwait \"{ArchiveFlags.GetCurrentProcessId()}\"";

        /// <summary>
        /// Сохраняет пришедшие данные в архив. При первом пакете папка обновления создается заново.
        /// </summary>
        /// <param name="request">Полученный запрос</param>
        /// <returns>false, если продолжать выполнение запроса не нужно</returns>
        private bool WriteUpdateFile(InstallUpdateRequest request)
        {
            // The first packet resets all state. Leftovers from an earlier update are removed, so
            // a restarted transfer always begins with a fresh archive.
            if (request.IsFirstPacket)
            {
                // Если это новый запрос на обновление, то удаляем предыдущие данные
                _logger.LogInfo("Поступил запрос на обновление версиии GalsaVel");

                if (Directory.Exists(_updaterPath))
                {
                    _logger.LogInfo(string.Format("Обнаружена существующая папка {0}, пытаемся удалить", _updaterPath));
                    Directory.Delete(_updaterPath, true);
                }

                // Если не получилось удалить, прерываем обновление
                if (Directory.Exists(_updaterPath))
                {
                    // Covers the case where Directory.Delete returned without removing the folder;
                    // an exception from the delete goes to the catch in _Initialize.
                    _logger.LogInfo(string.Format("Не удалось удалить папку {0}, обновление будет прервано", _updaterPath));
                    return false;
                }

                // Создание новой папки
                Directory.CreateDirectory(_updaterPath);

                // Сначала копируем текущую папку с текущей версией куда-нибудь. Этот бэкап может пригодиться, если
                // работник не сможет отработать сбой
                if (!DirectoryHelper.TryCopyDirectory(
                    source: ArchiveFlags.GetServerDirectory(),
                    dist: Path.Combine(_updaterPath, UpdaterBackupVersionFolderName)))
                {
                    // A failed backup is logged but does not stop the update.
                    _logger.LogInfo(string.Format("Ошибка при содании папки с бэкапом ({0}), все равно продолжаем обновление", Path.Combine(_updaterPath, UpdaterBackupVersionFolderName)));
                }

                // Записываем пришедший с клиента поток байтов в файл на диске
                _logger.LogInfo("Записываем файл с обновлением на диск.");

                // File.Create truncates the file, so the first packet's bytes always start the
                // archive at offset 0.
                using (var stm = File.Create(_updaterArchive))
                    stm.Write(request.Bytes, 0, request.Bytes.Length);
            }
            else
            {
                // Записываем пришедший с клиента поток байтов в файл на диске
                
                if (File.Exists(_updaterArchive))
                {
                    using (var stm = File.Open(_updaterArchive, FileMode.Open, FileAccess.ReadWrite))
                    {
                        // A chunk is appended only when its offset equals the current file length.
                        // For example, after a first packet of 1000 bytes, a packet with
                        // BytesOffset 1000 is written at position 1000, while one with 2000 aborts
                        // the update.
                        if (stm.Length == request.BytesOffset)
                        {
                            stm.Position = request.BytesOffset;
                            stm.Write(request.Bytes, 0, request.Bytes.Length);
                        }
                        else
                        {
                            _logger.LogInfo(string.Format("Не удалось дазаписать файл с обновлением на диск. У текущего файла неверный размер (Ожидалось={0} Байт, Текущий={1} Байт).", request.BytesOffset, stm.Length));
                            return false;
                        }
                    }
                }
                else
                {
                    _logger.LogInfo(string.Format("Не удалось дазаписать файл с обновлением на диск. Файл не существует."));
                    return false;
                }
            }
            return true;
        }

        #endregion Private

        #region Override

        /// <summary>
        /// The base class treats the request as finished once the queue is empty. Failure paths
        /// enqueue nothing, so they finish at once.
        /// </summary>
        protected override bool _WorkDone => _queue.Count <= 0;

        protected override void _Release()
        {
            // The queue is dropped before the success check, so it is released on every path.
            _queue = null;

            if (!_isSuccess)
                return;

            // Транспортная очередь существует дольше - пока клиент не получит 
            // ответ об успешном принятии запроса на обновление

            // Ставим небольшой таймаут для завершения трафика.
            // Если исполняемый файл завершит процесс через kill - произойдет disconnect и клиент получит ошибку.
            Thread.Sleep(500);

            // И закрываем сервер
            foreach (var name in ProcessesToKill)
            {
                try
                {
                    // Processes are looked up by name. The current process is skipped by id, so
                    // the kill cannot end this server before TerminateApplication runs.
                    var processes = _platformServicesProvider.GetNativeService().GetProcessesByName(new ProcessNameQuery(name));

                    int currentProcessId;
                    using (var currentProcess = System.Diagnostics.Process.GetCurrentProcess())
                    {
                        currentProcessId = currentProcess.Id;
                    }
                    if (processes != null)
                    {
                        foreach (var process in processes)
                        {
                            if (process.Id != currentProcessId)
                            {
                                try
                                {
                                    process.Kill();
                                    // Waits up to 60 seconds per process; a failure to kill one is
                                    // logged and the loop moves on to the rest.
                                    process.WaitForExit(60 * 1000);
                                }
                                catch (Exception ex)
                                {
                                    LoggerFactory.LogErrorWithMessage(ex, "");
                                }
                            }
                        }

                        // Чистим все
                        foreach (var process in processes)
                            process.Dispose();
                    }
                }
                catch (Exception e)
                {
                    LoggerFactory.LogErrorWithMessage(e, "nvr86523426");
                }
            }

            // Runs on a separate task so _Release returns, and exit code 0 lets the updater's
            // -pwait see this process end.
            Task.Run(() => _appTerminator.TerminateApplication(0, ""));
        }

        protected override Exception _ValidateRequestSafe(InstallUpdateRequest request)

        {
            // The edition check comes first, so an unsupported edition is refused even for
            // authorized users.
            if (!BrirarelEditionCapabilities.IsSupportUpdate(BrirarelEditionCapabilities.GetCurrentServerEdition()))
                return new Exception("Обновление версии не поддерживается.");
            // Returning null accepts the request; a super user or a user who may configure the
            // server is enough.
            if (_authorizator.AuthenticateSuperUser(request.AuthInfo) || _authorizator.CanConfigure(request.AuthInfo)) return null;
            // Every rejected credential passes through the anti-flood check before access is
            // denied.
            CheckAntiFloodWhenIncorrectLoginOrPassword();
            return new ServerAccessDeniedException(GetType().Name);
        }

        #endregion Override

        #region Fields

        private bool _isSuccess;

        private string _updaterArchive;
        private string _updaterApp;
        private readonly IMcLogger _logger;
        private DataQueue<object> _queue;

        /// <summary>
        /// The extension comes from the platform environment, so the file is named like
        /// "&lt;UpdaterName&gt;.&lt;archive type&gt;" inside _updaterPath.
        /// </summary>
        private string UpdaterArchive => Path.Combine(_updaterPath, $"{AppConstants.UpdaterName}.{_platformEnvironmentService.GetArchiveType()}");

        #endregion Fields
    }
}
