/*
 * Checks whether a folder on a disk can serve as a logic drive of the archive for an add, reserve
 * or delete request, and streams the outcome back. _Initialize stores the request and starts a
 * worker thread. WorkFunc runs the checks, enqueues one final CheckLogicDriveAnswer and sets
 * _finished; during a directory delete it also enqueues keep-alive events. The streaming base
 * reads the same queue, and _WorkDone reports completion only after the queue is drained and
 * _finished is set. Callers who can configure, or who authenticate as super user, pass validation.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Localization;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer {
    [RequestProcessorRegInfoAttribute(
        NeedAuth = true,
        NeedConfig = false,
        NeedLicense = false,
        NeedSameVersion = true,
        CanExecuteWhenIncorrectState = true
        )]
    class CheckLogicDriveRequestProcessor : StreamedRequestProcessor<CheckLogicDriveRequest, object> {
        readonly ArchiveDrivesService _archiveDrivesService;
        readonly IAuthorizator _authorizator;
        /// <summary>
        /// Shared between the worker thread, which enqueues answers and keep-alive events, and the
        /// streaming base, which reads it through queueReader.
        /// </summary>
        DataQueue<object> _queue;
        /// <summary>
        /// Volatile because the worker thread writes it while _WorkDone reads it from another
        /// thread.
        /// </summary>
        volatile bool _finished;
        CheckLogicDriveRequest _request;

        public override string ToString() { return "CheckLogicDriveRequestProcessor"; }

        public CheckLogicDriveRequestProcessor(PlatformServicesProvider platformServicesProvider, IAuthorizator authorizator) {
            _archiveDrivesService = platformServicesProvider.GetArchiveDrivesService();
            _authorizator = authorizator;

            _queue = new DataQueue<object>(512, false, false);

            // The base class sends whatever this queue yields, so every answer must go through
            // _queue.
            queueReader = _queue;
            MaxSentObjects = 5;
        }

        protected override void _Initialize(CheckLogicDriveRequest request) {
            // Must be stored before the thread starts, because WorkFunc reads _request
            // immediately.
            _request = request;
            ThreadWrapper.Run(SafeWorkFunc, "CheckLogicDriveRequestProcesor thread");
        }

        /// <summary>
        /// Any exception escaping WorkFunc becomes an OperationCompliteUnSuccess answer and sets
        /// _finished; without this, _WorkDone would never turn true and the stream would not end.
        /// </summary>
        private void SafeWorkFunc(ThreadArgs threadArgs) {
            try {
                WorkFunc();
            }
            catch (Exception e) {
                LoggerFactory.LogErrorWithMessage(e, "CheckLogicDriveRequestProcesor WorkFunc");
                _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess));
                _finished = true;
            }
        }

        /// <summary>
        /// Null server settings skip every check and end with the unsuccessful answer at the
        /// bottom. Each early exit enqueues one answer, sets _finished and returns.
        /// </summary>
        private void WorkFunc() {
            var serverSettings = ServerContext.ServerSettings;
            if (serverSettings != null)
            {
                LoggerFactory.GetLogger("ArchiveActions").LogInfo($"Начинаем проверку диска {_request.drive.DriveName} на возможность добавления/удаления архива (DiveId = {_request.drive.DriveId}, DriveStatus = {_request.drive.DriveStatus})");

                try {
                    // If any configured archive drive already has the requested DriveName, the
                    // answer is DriveNotFoundInDrivesList. An exception while scanning is logged
                    // and the checks continue.
                    foreach (var localArchiveSettings in serverSettings.archiveDrivesList) {
                        if (localArchiveSettings.DriveName == _request.drive.DriveName) {
                            LoggerFactory.GetLogger("ArchiveActions").LogInfo(CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveNotFoundInDrivesList + " Id of DublicateDrive = " + localArchiveSettings.DriveId);
                            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveNotFoundInDrivesList));
                            _finished = true;
                            return;
                        }
                    }
                }
                catch (Exception e) {
                    LoggerFactory.GetLogger("ArchiveActions").LogException(e, "sdfifddodfo");
                    LoggerFactory.LogErrorWithMessage(e, "sdfifddodfo");
                }
                var drivePresent = false;
                // drivePresent becomes true when some drive that is ready within 60000 ms has the
                // same root as the target folder. Roots are compared after ToUpper, so "d:\"
                // matches "D:\". If the lookup throws, drivePresent stays false.
                try {
                    var allDrives = _archiveDrivesService.GetDrives();
                    var directoryInfo = new DirectoryInfo(Path.Combine(_request.drive.DriveName, _request.drive.Path));
                    foreach (var driveInfo in allDrives) {
                        if (DriveChecker.IsDriveReady(driveInfo, 60000) && driveInfo.RootDirectory.ToString().ToUpper() == _archiveDrivesService.GetDriveInfo(directoryInfo.FullName).RootDirectory.ToString().ToUpper()) {
                            drivePresent = true;
                        }
                    }
                }
                catch (Exception e) {
                    LoggerFactory.GetLogger("ArchiveActions").LogException(e, "dfsdofododf");
                    LoggerFactory.LogErrorWithMessage(e, "dfsdofododf");
                }
                // A drive that is missing, not ready or failed to query gives DriveNotAvailable.
                if (!drivePresent) {
                    LoggerFactory.GetLogger("ArchiveActions").LogInfo("0" + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveNotAvailable);
                    _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveNotAvailable));
                    _finished = true;
                    return;
                }

                // ArchiveLogicDrive.xml in the target folder marks it as a logic drive. The
                // current archive config is loaded only when its file exists, otherwise it stays
                // null.
                var path = Path.Combine(_request.drive.DriveName, _request.drive.Path, "ArchiveLogicDrive.xml");
                var serializedCurrentArchiveFilesMenegerConfigFile = AppPaths.GetArchiveConfigPath();
                ArchiveConfig currentConfig = null;
                if (FileHelper.Exists(serializedCurrentArchiveFilesMenegerConfigFile)) {
                    currentConfig = ArchiveConfig.Deserialize(serializedCurrentArchiveFilesMenegerConfigFile, serializedCurrentArchiveFilesMenegerConfigFile);
                }
                var needCreateDrive = false;
                // Branches on the marker file: no file leads to creating a drive, an unreadable
                // file (cfg null) to the else branch, and a readable file to the per-request-type
                // checks.
                if (FileHelper.Exists(path)) {
                    var cfg = ArchiveLogicDriveConfig.Deserialize(path, path);
                    if (cfg != null) {
                        var duplicateDrive = false;
                        try {
                            foreach (var localArchiveSettings in serverSettings.archiveDrivesList) {
                                // Entries with Guid.Empty are skipped, so unset ids never count as
                                // duplicates of the marker's id.
                                if (localArchiveSettings.DriveId != Guid.Empty && localArchiveSettings.DriveId == cfg.ArchiveLogicDriveId) {
                                    duplicateDrive = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception e) {
                            LoggerFactory.LogErrorWithMessage(e, "sdfifddodfo");
                        }
                        // A logic drive id already in the list blocks add and reserve, but a
                        // delete request still proceeds.
                        if (duplicateDrive && _request.checkLogicDriveRequestType != CheckLogicDriveRequest.CheckLogicDriveRequestType.DeleteArchvie) {
                            LoggerFactory.GetLogger("ArchiveActions").LogInfo("1 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveIdAlreadyInDrivesList);
                            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveIdAlreadyInDrivesList));
                            _finished = true;
                            return;
                        }
                        if (_request.checkLogicDriveRequestType == CheckLogicDriveRequest.CheckLogicDriveRequestType.AddNewArchive) {
                            // An add succeeds only when the marker's ArchiveId equals this
                            // server's archive id. A missing current config is treated as
                            // belonging to another instance. The success answer carries the
                            // existing logic drive id.
                            if (currentConfig == null || currentConfig.ArchiveId != cfg.ArchiveId) {
                                LoggerFactory.GetLogger("ArchiveActions").LogInfo("2 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveUsedByAnotherServerInstance);
                                _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveUsedByAnotherServerInstance));
                                _finished = true;
                                return;
                            }
                            LoggerFactory.GetLogger("ArchiveActions").LogInfo("3 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess);
                            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess, cfg.ArchiveLogicDriveId));
                            _finished = true;
                            return;
                        }
                        if (_request.checkLogicDriveRequestType == CheckLogicDriveRequest.CheckLogicDriveRequestType.ReserveArchive) {
                            // A reserve takes over the drive: the marker's ArchiveId is rewritten
                            // to this server's id unless it is already equal or Guid.Empty. Either
                            // way the answer reports success with the existing logic drive id.
                            if (currentConfig != null && currentConfig.ArchiveId != cfg.ArchiveId && cfg.ArchiveId != Guid.Empty) {
                                cfg.ArchiveId = currentConfig.ArchiveId;
                                cfg.Serialize();
                            }
                            LoggerFactory.GetLogger("ArchiveActions").LogInfo("4 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess);
                            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess, cfg.ArchiveLogicDriveId));
                            _finished = true;
                            return;
                        }
                        if (_request.checkLogicDriveRequestType == CheckLogicDriveRequest.CheckLogicDriveRequestType.DeleteArchvie) {
                            // Deletion errors are only logged; whether the marker file still
                            // exists afterwards decides the outcome.
                            try {
                                TryDeleteDirectoryWithFilesAndSendKeepAliveEvents();
                            }
                            catch (Exception e) {
                                LoggerFactory.LogErrorWithMessage(e, "sdososssdgdosdo");
                            }

                            // Once the folder is gone, needCreateDrive sends the flow on to build
                            // a fresh logic drive in the same place. If the marker survived, the
                            // answer is unsuccessful.
                            if (!FileHelper.Exists(path)) {
                                needCreateDrive = true;
                            }
                            else {
                                LoggerFactory.GetLogger("ArchiveActions").LogInfo("5 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess);
                                _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess));
                                _finished = true;
                                return;
                            }
                        }
                    }
                    else {
                        // The marker exists but could not be deserialized: an add reports
                        // DriveIsCorrupted, a reserve reports failure, and a delete wipes the
                        // folder and recreates it as above.
                        if (_request.checkLogicDriveRequestType == CheckLogicDriveRequest.CheckLogicDriveRequestType.AddNewArchive) {
                            LoggerFactory.GetLogger("ArchiveActions").LogInfo("6 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveIsCorrupted);
                            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.DriveIsCorrupted));
                            _finished = true;
                            return;
                        }
                        if (_request.checkLogicDriveRequestType == CheckLogicDriveRequest.CheckLogicDriveRequestType.ReserveArchive) {
                            LoggerFactory.GetLogger("ArchiveActions").LogInfo("7 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess);
                            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess));
                            _finished = true;
                            return;
                        }
                        if (_request.checkLogicDriveRequestType == CheckLogicDriveRequest.CheckLogicDriveRequestType.DeleteArchvie) {
                            try {
                                TryDeleteDirectoryWithFilesAndSendKeepAliveEvents();
                            }
                            catch (Exception e) {
                                LoggerFactory.LogErrorWithMessage(e, "sdososssdgdfddfdfosdo");
                            }

                            if (!FileHelper.Exists(path)) {
                                needCreateDrive = true;
                            }
                            else {
                                LoggerFactory.GetLogger("ArchiveActions").LogInfo("8 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess);
                                _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess));
                                _finished = true;
                                return;
                            }
                        }
                    }
                }
                else
                    needCreateDrive = true;

                // needCreateDrive stays false only when a readable marker's request type matched
                // none of the three branches, which then falls to the unsuccessful answer.
                if (needCreateDrive) {
                    LoggerFactory.GetLogger("ArchiveActions").LogInfo("Создаем новый логический диск");
                    Thread.Sleep(1000);
                    // Recreates the folder, which a delete has just removed or which may never
                    // have existed.
                    if (!Directory.Exists(Path.Combine(_request.drive.DriveName, _request.drive.Path))) {
                        Directory.CreateDirectory(Path.Combine(_request.drive.DriveName, _request.drive.Path));
                    }
                    var allDrives = _archiveDrivesService.GetDrives();
                    var directoryInfo = new DirectoryInfo(Path.Combine(_request.drive.DriveName, _request.drive.Path));
                    // The marker is written for the first ready drive whose root matches, with a
                    // new random logic drive id. Its ArchiveId comes from the current config, or
                    // is Guid.Empty when there is none. The RingId is fixed, and IsTemporalArchive
                    // comes from DevBuildDetector. If no drive matches, nothing is written and the
                    // loop ends.
                    foreach (var driveInfo in allDrives) {
                        if (DriveChecker.IsDriveReady(driveInfo, 60000) && driveInfo.RootDirectory.ToString().ToUpper() == _archiveDrivesService.GetDriveInfo(directoryInfo.FullName).RootDirectory.ToString().ToUpper()) {
                            var logicDriveConfig = new ArchiveLogicDriveConfig(path) {
                                ArchiveId = currentConfig == null ? Guid.Empty : currentConfig.ArchiveId,
                                ArchiveLogicDriveId = Guid.NewGuid(),
                                IsTemporalArchive = DevBuildDetector.IsTemporalArchive(),
                                RingId = new Guid("56D63197-2F88-4ce0-8CB3-C18310A11BCB"),
                                ArchiveBaseDirectory = Path.Combine(_request.drive.DriveName, _request.drive.Path),
                                IsUseFirebird = true,
                            };
                            logicDriveConfig.Serialize();
                            LoggerFactory.GetLogger("ArchiveActions").LogInfo("Успешно создали новый логический диск");
                            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess, logicDriveConfig.ArchiveLogicDriveId));
                            _finished = true;
                            return;
                        }
                    }
                }
            }
            // Reached with null settings, an unmatched request type, or no matching ready drive
            // during creation.
            LoggerFactory.GetLogger("ArchiveActions").LogInfo("99 " + CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess);
            _queue.Enqueue(new CheckLogicDriveRequest.CheckLogicDriveAnswer(_request.checkLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteUnSuccess));
            _finished = true;
        }

        /// <summary>
        /// Runs the delete while a long-running task waits on waitHandle in 5-second slices and
        /// enqueues a KeepAliveEvent after each timeout. A delete that takes 12 s therefore
        /// produces two events, at about 5 s and 10 s. Set ends the loop, and task.Wait makes sure
        /// no event is enqueued after this method returns normally.
        /// </summary>
        private void TryDeleteDirectoryWithFilesAndSendKeepAliveEvents() {
            var waitHandle = new ManualResetEventSlim(false);
            var task = new Task(() => {
                while (!waitHandle.Wait(5000)) {
                    _queue.Enqueue(new KeepAliveEvent());
                }
            }, TaskCreationOptions.LongRunning);
            task.Start();
            DirectoryHelper.TryDeleteDirectoryWithFiles(Path.Combine(_request.drive.DriveName, _request.drive.Path));
            waitHandle.Set();
            task.Wait();
        }

        protected override void _PrepareDataForSending(CheckLogicDriveRequest request) { }
        /// <summary>
        /// Stays false while items remain queued, so the final answer is sent before completion is
        /// reported. After _Release the queue is null, and the resulting exception is caught here
        /// and reported as done.
        /// </summary>
        protected override bool _WorkDone {
            get {
                try {
                    if (_queue.Count > 0) {
                        return false;
                    }
                    if (_finished) {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex) {
                    LoggerFactory.LogErrorWithMessage(ex, "");
                    return true;
                }
            }
        }

        protected override void _Release() {
            _queue = null;
        }

        protected override Exception _ValidateRequestSafe(CheckLogicDriveRequest request) {
            // A configure permission is enough. Otherwise the caller must authenticate as super
            // user, and a failed attempt feeds the anti-flood check and returns an error.
            // Returning null means the request is valid.
            if (_authorizator.CanConfigure(AuthInfo)) {
                return null;
            }
            if (!_authorizator.AuthenticateSuperUser(AuthInfo)) {
                // контролируем флуд запросами только при неправильной аутентификации
                CheckAntiFloodWhenIncorrectLoginOrPassword();

                return new ServerRequestErrorException(global::Localization.Strings.Common.MsgWrongAuthentificate);
            }
            return null;
        }
    }
}
