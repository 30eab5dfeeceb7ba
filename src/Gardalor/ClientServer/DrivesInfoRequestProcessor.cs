/*
 * Answers a drive-info request with one list of the archive drives that are ready, giving sizes in
 * megabytes. The constructor creates a queue and sets it as the reader the streaming base class
 * sends from, with at most one object sent. _PrepareDataForSending fills and enqueues the list,
 * then raises the flag that _WorkDone reports. _Release drops the queue, so preparation must not
 * run after release.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false,NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
    internal class DrivesInfoRequestProcessor : StreamedRequestProcessor<DrivesInfoRequest, List<ArchiveDriveInfo>>
    {
        private readonly RequestValidator _requestValidator;
        private readonly ArchiveDrivesService _archiveDrivesService;

        /// <summary> Возвращает строку, описывающую состояние клиента. </summary>
        public override string ToString()
        {
            return "DrivesInfoRequestProcessor";
        }

        public DrivesInfoRequestProcessor(PlatformServicesProvider platformServicesProvider,
            RequestValidator requestValidator)
        {
            _queue = new DataQueue<List<ArchiveDriveInfo>>(1, false, false);
            _archiveDrivesService = platformServicesProvider.GetArchiveDrivesService();
            _requestValidator = requestValidator;
            // One object is sent, matching the single list enqueued by _PrepareDataForSending.
            MaxSentObjects = 1;
            queueReader = _queue;
        }

        protected override void _Initialize(DrivesInfoRequest request)
        {
            
        }

        protected override void _PrepareDataForSending(DrivesInfoRequest request)
        {
            var replyData = new List<ArchiveDriveInfo>();
            foreach (var drive in _archiveDrivesService.GetDrives())
            {
                // Drives that fail this check are left out; if none pass, an empty list is still
                // enqueued and sent.
                bool drivesReady = DriveChecker.IsDriveReady(drive, 60000);
                if (drivesReady)
                {
                    var archiveDriveInfo = new ArchiveDriveInfo
                    {
                        Name = drive.Name,
                        TotalSize = (int)(drive.TotalSize / 1024 / 1024),
                        FreeSpace = (int)(drive.TotalFreeSpace / 1024 / 1024),
                        DriveType = drive.DriveType
                    };
                    replyData.Add(archiveDriveInfo);
                }
            }
            _queue.Enqueue(replyData);
            // The flag is set only after enqueuing, so _WorkDone never reports completion before
            // the data is queued.
            _workDone = true;
        }

        protected override bool _WorkDone => _workDone;

        private DataQueue<List<ArchiveDriveInfo>> _queue;
        private bool _workDone;

        protected override void _Release()
        {
            _queue = null;
        }

        protected override Exception _ValidateRequestSafe(DrivesInfoRequest request)
        {
            // This processor is checked with the validator's configuration-request rule, given the
            // request and the client's data.
            return _requestValidator.ValidateConfigRequest(request, ClientData);
        }
    }
}
