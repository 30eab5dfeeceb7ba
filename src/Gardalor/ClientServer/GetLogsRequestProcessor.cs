/*
 * Zips the logs directory into a temporary file on a background thread, then streams progress
 * statuses and the zip contents to the client. _Initialize starts the thread, and DoWork records
 * its progress in _workStatus under _lockObj. The _WorkDone getter does the sending. While the zip
 * is not finished, it sleeps 100 ms and enqueues the current status. Once the zip is finished, it
 * opens the file and enqueues one packet of up to 256 KiB per call, with the chunk's position and
 * a last flag. _Release stops the thread, closes the file and deletes the zip; the finalizer also
 * stops the thread.
 */
using System;
using System.IO;
using System.Threading;
using Gardalor.Config;
using Gardalor.Queues;
using Gardalor.Util;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false,
        CanExecuteWhenIncorrectState = true)]
    internal class GetLogsRequestProcessor : StreamedRequestProcessor<GetLogsRequest, object>
    {
        private readonly IAuthorizator _authorizator;
        private readonly PlatformServicesProvider _platformServicesProvider;
        private DataQueue<object> _queue;
        private ThreadWrapper _workThread;
        private readonly object _lockObj;
        private GetLogsRequest.Status _workStatus;
        /// <summary>
        /// Set once an ErrorOccured status has been seen; together with _lastSent it stops any
        /// further enqueueing.
        /// </summary>
        private volatile bool _errorOccured;
        private bool _lastSent;
        private FileStream _fs;
        private readonly string _zipLogsFullPath;

        public override string ToString() => nameof(GetLogsRequestProcessor);

        public GetLogsRequestProcessor(IAuthorizator authorizator, PlatformServicesProvider platformServicesProvider)
        {
            _lockObj = new object();
            // A new GUID per instance gives each request its own temporary zip path, so concurrent
            // requests never write the same file.
            _zipLogsFullPath = Path.Combine(Path.GetTempPath(), "MacroscopLogs_" + Guid.NewGuid().ToString("N") + ".zip");
            _authorizator = authorizator;
            _platformServicesProvider = platformServicesProvider;
            MaxSentObjects = 5;
            _queue = new DataQueue<object>(32, false, false);
            queueReader = _queue;
        }

        private void DoWork(ThreadArgs threadArgs)
        {
            try
            {
                var token = threadArgs.CancellationToken;
                lock (_lockObj)
                {
                    _workStatus = GetLogsRequest.Status.DocumentCreationInProgress;
                }
                var zipLogsFullPath = _zipLogsFullPath;
                // Any file already at the path is removed before zipping into it.
                if (File.Exists(zipLogsFullPath))
                {
                    File.Delete(zipLogsFullPath);
                }
                try
                {
                    // Cancellation is checked once before zipping. Returning here leaves the
                    // status at DocumentCreationInProgress, not ErrorOccured.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    _platformServicesProvider.GetZipService()
                        .ZipDirectory(AppPaths.GetLogsDirectoryPath(), zipLogsFullPath);
                    lock (_lockObj)
                    {
                        _workStatus = GetLogsRequest.Status.Finished;
                    }
                    // This return skips the error status below, so ErrorOccured is set only when
                    // an exception was caught.
                    return;
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogErrorWithMessage(ex, "nvr38dssd84845");
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "nvr3884845");
            }
            lock (_lockObj)
            {
                _workStatus = GetLogsRequest.Status.ErrorOccured;
            }
        }

        private void StartThread()
        {
            try
            {
                lock (_lockObj)
                {
                    // The thread reference is stored under the lock so that StopThread reads it
                    // consistently.
                    _workThread = ThreadWrapper.Run(DoWork, "Logs Sending Thread");
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "");
            }
        }

        private void StopThread()
        {
            try
            {
                ThreadWrapper thread;
                lock (_lockObj)
                {
                    // The reference is taken and cleared under the lock, so when _Release and the
                    // finalizer both call this, only the first one stops the thread.
                    thread = _workThread;
                    _workThread = null;
                }
                thread?.InterruptAndStop();
            }
            catch (Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "");
            }
        }

        ~GetLogsRequestProcessor()
        {
            StopThread();
        }

        protected override void _Initialize(GetLogsRequest request)
        {
            StartThread();
        }

        /// <summary>
        /// Nothing is done here; packets are produced as a side effect of the _WorkDone getter.
        /// </summary>
        protected override void _PrepareDataForSending(GetLogsRequest request)
        {
        }

        protected override bool _WorkDone
        {
            get
            {
                // After an error or the last packet, nothing more is enqueued, and the getter only
                // reports whether the queue has drained.
                if (!_errorOccured && !_lastSent)
                {
                    GetLogsRequest.Status workStatus;
                    lock (_lockObj)
                    {
                        workStatus = _workStatus;
                    }
                    if (workStatus == GetLogsRequest.Status.ErrorOccured)
                    {
                        _errorOccured = true;
                    }
                    // An ErrorOccured status is still enqueued once, so the client sees the
                    // failure before polling stops.
                    if (workStatus != GetLogsRequest.Status.Finished)
                    {
                        // The sleep limits status messages to roughly one every 100 ms while the
                        // zip is being built.
                        Thread.Sleep(100);
                        _queue.Enqueue(workStatus);
                    }
                    else
                    {
                        if (_fs == null)
                        {
                            // The file is opened on the first call after Finished and kept open,
                            // so each later call continues from the current position.
                            _fs = new FileStream(_zipLogsFullPath, FileMode.Open, FileAccess.Read);
                        }
                        const int chunkMaxSize = 256 * 1024; 
                        var position = _fs.Position;
                        var chunkBuffer = new byte[chunkMaxSize];
                        var actuallyRead = _fs.Read(chunkBuffer, 0, chunkMaxSize);

                        byte[] chunk = null;
                        if (actuallyRead > 0)
                        {
                            chunk = new byte[actuallyRead];
                            Buffer.BlockCopy(chunkBuffer, 0, chunk, 0, actuallyRead);
                        }
                        else
                        {
                            _lastSent = true;
                        }
                        // Flagging the packet that reaches the end of the file makes the final
                        // data packet the last one. For example, a 614400-byte zip gives packets
                        // at positions 0, 262144 and 524288, and the third, holding 90112 bytes,
                        // has last set. The zero-read branch above covers a read that returns
                        // nothing.
                        if (_fs.Position == _fs.Length)
                        {
                            _lastSent = true;
                        }
                        _queue.Enqueue(new GetLogsRequest.Packet(position, _lastSent, chunk));
                    }
                }
                // Every call that is not yet finished enqueues something, so this reports done
                // only after the last packet or the error status has been taken from the queue.
                return _queue.Count <= 0;
            }
        }

        protected override void _Release()
        {
            _queue = null;
            _fs?.Close();
            _fs = null;
            StopThread();
            try
            {
                // A failure to delete the temporary zip is only logged.
                File.Delete(_zipLogsFullPath);
            }
            catch (Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "");
            }
        }

        protected override Exception _ValidateRequestSafe(GetLogsRequest request)
        {
            if (!BrirarelEditionCapabilities.IsSupportGetLogs(
                BrirarelEditionCapabilities.GetCurrentServerEdition()))
                return new Exception("Получение логов не поддерживается.");

            // Access is granted to users who can configure or who authenticate as superuser;
            // anyone else passes through the anti-flood check and is denied.
            if (_authorizator.CanConfigure(AuthInfo) || _authorizator.AuthenticateSuperUser(AuthInfo))
            {
                return null;
            }
            CheckAntiFloodWhenIncorrectLoginOrPassword();
            return new ServerAccessDeniedException(GetType().Name);
        }
    }
}
