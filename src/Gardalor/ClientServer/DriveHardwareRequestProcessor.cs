/*
 * Streams disk drive data to a client that may configure the server and, when asked, formats a
 * drive on a background thread while the stream stays open. _Initialize either queues the current
 * drive data or starts the format thread. Each _PrepareDataForSending call then waits briefly on
 * that thread: it queues fresh drive data after a successful format, queues keep-alive events
 * while the format runs, and stops waiting after ten minutes. _WorkDone ends the stream once no
 * format is awaited and the queue is drained, and _Release stops a format thread that is still
 * running.
 */
using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Gardalor.Util;
using Gardalor.DriveHardware;
using Gardalor.PlatformDependent.DriveHardware;
using Gardalor.IO;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = true, CanExecuteWhenIncorrectState = true)]
    class DriveHardwareRequestProcessor : StreamedRequestProcessor<DriveHardwareRequest, Object>
    {
        private readonly IAuthorizator _authorizator;
        /// <summary>
        /// Holds up to 32 items of mixed kinds (drive data and KeepAliveEvent instances), which is
        /// why the element type is Object.
        /// </summary>
        private DataQueue<Object> _queue;
        /// <summary>
        /// Written by the format thread only after FormatDrive returns without throwing, and read
        /// on the request side after the join.
        /// </summary>
        private volatile bool _formatResultStatus = false; 
        /// <summary>
        /// Stays true from the start of a format until its thread ends or the time limit passes,
        /// and keeps _WorkDone false all that time.
        /// </summary>
        private volatile bool _formatIsWaiting = false;
        /// <summary>
        /// Both timestamps are Environment.TickCount milliseconds and are compared by subtraction.
        /// </summary>
        private int _formatLastKeepAliveTime = 0;
        private int _formatStartTime = 0;

        private ThreadWrapper _formatThread;

        private readonly IDiskDriveService _hardwareDiskDrivesService;

        public override String ToString()
        {
            return "DriveHardwareRequestProcessor";
        }

        public DriveHardwareRequestProcessor(PlatformServicesProvider platformServicesProvider, IAuthorizator authorizator)
        {
            _hardwareDiskDrivesService = platformServicesProvider.DiskDrivesService;

            _authorizator = authorizator;
            
            MaxSentObjects = 5;
            _queue = new DataQueue<Object>(32);
            queueReader = _queue;
        }

        protected override void _Initialize(DriveHardwareRequest request)
        {
            if (request.Action == DriveHardwareRequest.SetDriveHardwaresAction.Get)
                _queue.Enqueue(_hardwareDiskDrivesService.GetData());
            else if (request.Action == DriveHardwareRequest.SetDriveHardwaresAction.StartFormat)
                _formatThread = ThreadWrapper.Run(threadArgs => {
                    try
                    {
                        var ct = threadArgs.CancellationToken;
                        _hardwareDiskDrivesService.FormatDrive(request.DriveName, ct);
                        _formatResultStatus = true;
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception e) { LoggerFactory.LogErrorWithMessage(e, "fdfmkvfkfdkmfkdf"); }
                }, @"FormatDrive");

            // Only a started format is waited for: a Get request ends once its drives are sent.
            _formatIsWaiting = _formatThread != null;
            // Both clocks start here, so the first keep-alive is due 45 s after the format starts.
            _formatLastKeepAliveTime = Environment.TickCount;
            _formatStartTime = Environment.TickCount;
        }

        protected override void _PrepareDataForSending(DriveHardwareRequest request)
        {
            if (_formatIsWaiting)
            {
                if (_formatThread == null) return;

                // Each call blocks for at most 500 ms, so a long format is checked in short steps
                // rather than in one long wait.
                if (_formatThread.TryJoin(500))
                {
                    _formatIsWaiting = false;
                    if (_formatResultStatus)
                        _queue.Enqueue(_hardwareDiskDrivesService.GetData());
                }
                else
                {
                    // 600000 ms is ten minutes. Past that point the stream may end without drive
                    // data, while the thread keeps running until _Release.
                    if ((Environment.TickCount - _formatStartTime) > 600000)
                    {
                        _formatIsWaiting = false;
                        return;
                    }
                    // For example, with the start at tick 1000 and no join, the first keep-alive
                    // is queued on the first call after tick 46000, and the clock then restarts
                    // from that call.
                    if ((Environment.TickCount - _formatLastKeepAliveTime) > 45000)
                    {
                        _formatLastKeepAliveTime = Environment.TickCount;
                        _queue.Enqueue(new KeepAliveEvent());
                    }
                }
            }
        }

        protected override Boolean _WorkDone
        {
            // A finished format whose drive data is still queued keeps the stream open until that
            // data has been taken.
            get { return !_formatIsWaiting && _queue.Count <= 0; }
        }

        protected override void _Release()
        {
            _queue = null;

            if (_formatThread != null)
                _formatThread.InterruptAndStop();
        }

        protected override Exception _ValidateRequestSafe(DriveHardwareRequest request)
        {
            // The edition check comes first, so an unsupported edition is rejected even for an
            // authorized user.
            if (!BrirarelEditionCapabilities.IsSupportDriveHadwareInfo(BrirarelEditionCapabilities.GetCurrentServerEdition()))
                return new Exception("Установка настроек дисков не поддерживается.");

            if (_authorizator.CanConfigure(request.AuthInfo) || _authorizator.AuthenticateSuperUser(request.AuthInfo)) return null;
            // Reached only when neither configure rights nor superuser credentials are present.
            CheckAntiFloodWhenIncorrectLoginOrPassword();
            return new ServerAccessDeniedException(GetType().Name);
        }
    }
}
