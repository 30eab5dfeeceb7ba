/*
 * Streams archived frames to a client through a shared DataQueue. _ValidateRequestSafe sets how
 * many objects may be sent ahead and runs the common archive validation. _Initialize drops the
 * sound link when the client may not receive sound, subscribes to server config changes and starts
 * an ArchiveFramesSyncReader that is given the queue the base class reads. _WorkDone reports
 * completion once access is revoked, or once the reader has stopped and the queue is drained.
 * _Release clears the queue, unsubscribes and stops the reader.
 */
using System;
using System.Net.NetworkInformation;
using Gardalor.Archiving;
using Gardalor.Config;
using MacroscopSDK.IO;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    public class ArchiveFramesRequestProcessor : StreamedRequestProcessor<ArchiveFramesRequest, object>
    {
        private readonly RequestValidator _requestValidator;
        private readonly ICommonConfigController _commonConfigReader;
        private readonly IAuthorizator _authorizator;
        /// <summary>
        /// Auth info and channel are kept from the request so that a later config change can
        /// recheck archive access for the same user and channel.
        /// </summary>
        private AuthInfo _authInfo;
        private Guid _channelId;
        /// <summary>
        /// Set only by CheckUserAccessPermission. Once true, _WorkDone ends the stream at once,
        /// even if frames are still queued.
        /// </summary>
        private bool _accessDenied;

        private readonly DataQueue<object> _queue;
        private ArchiveFramesSyncReader _archiveReadFramesSyncManager;

        public override string ToString()
        {
            return "ArchiveFramesRequestProcessor";
        }

        public ArchiveFramesRequestProcessor(RequestValidator requestValidator, ICommonConfigController commonConfigReader, IAuthorizator authorizator)
        {
            _queue = new DataQueue<object>(2048);
            _requestValidator = requestValidator;
            _commonConfigReader = commonConfigReader;
            _authorizator = authorizator;
            // Default read-ahead of 5 objects. On a local network SetMaxSentObjects may raise it
            // to 100.
            MaxSentObjects = 5;
            // The base class sends from this same queue, so whatever the reader puts into it is
            // what goes to the client.
            base.queueReader = _queue;
        }

        protected override void _Initialize(ArchiveFramesRequest reqeust)
        {
            _authInfo = reqeust.AuthInfo;
            _channelId = reqeust.ChannelId;
            // Every server config change rechecks archive access. _Release must remove this
            // handler, or the config controller keeps the processor reachable.
            _commonConfigReader.ConfigOnServerChanged += CheckUserAccessPermission;
            var receiverParams = reqeust.ReceiverParams;
            if (receiverParams.SoundLink != null)
            {
                // Sound is stripped only when the request asks for it and the validator refuses
                // it. The params are rebuilt with a null sound link, and every other field is
                // copied unchanged.
                if (_requestValidator.CanReceiveSound(reqeust, ClientData) == false)
                {
                    receiverParams = new ArchiveFramesReceiverParams
                        (
                            receiverParams.GroupId,
                            receiverParams.ChannelId,
                            receiverParams.VideoLink,
                            null,
                            receiverParams.SessionId,
                            receiverParams.IsForward,
                            receiverParams.Speed,
                            receiverParams.CanSkipFrames,
                            receiverParams.ForceOnlyI,
                            receiverParams.ForceOnlyIfromDb,
                            receiverParams.OneVideoFrameOnly,
                            receiverParams.SearchType,
                            receiverParams.DisableOldArchive
                        );
                }
            }
            // The reader gets the possibly rebuilt params, so refused sound is never read. The
            // camera data provider is wrapped as its source.
            _archiveReadFramesSyncManager = new ArchiveFramesSyncReader(new ReaderSource(ServerContext.GetCameraDataProvider()), receiverParams,
                                                                             _queue, reqeust.MaxBufferedVideoFrames, reqeust.ArchiveType);
            _archiveReadFramesSyncManager.StartReading();
        }

        protected override void _PrepareDataForSending(ArchiveFramesRequest reqeust)
        {
        }

        protected override bool _WorkDone
        {
            get
            {
                if (_accessDenied) return true;
                // The stream is done only when no reader is running and the queue is empty. If the
                // reader has stopped but 3 frames are still queued, sending continues until they
                // are gone.
                return !(_archiveReadFramesSyncManager != null && _archiveReadFramesSyncManager.IsRunning) && _queue.Count == 0;
            }
        }

        protected override void _Release()
        {
            // The queue is cleared before the reader is stopped. Any frames still waiting are
            // discarded, not sent.
            _queue?.Clear();
            _commonConfigReader.ConfigOnServerChanged -= CheckUserAccessPermission;
            _archiveReadFramesSyncManager?.Stop();
        }

        protected override Exception _ValidateRequestSafe(ArchiveFramesRequest request)
        {
            // Runs before validation and whatever its result, so MaxSentObjects is already set
            // even for a request that fails validation.
            SetMaxSentObjects(request.ReceiverParams);
            return _requestValidator.ValidateCommonArchiveRequest(request, ClientData);
        }

        private void CheckUserAccessPermission()
        {
            try
            {
                // If lookup or the grant check throws, the error is logged and _accessDenied keeps
                // its previous value.
                var user = _authorizator.TryGetAuthenticatedUser(_authInfo);
                _accessDenied = !_authorizator.IsGrantedArchiveForUser(user, _channelId);
            }
            catch (Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "Error check user access permission");
            }
        }

        /// <summary>
        /// В локальной сети отправляем вперед 5 кадров, если допускается пропуск кадров, иначе 100.
        /// </summary>
        /// <param name="parameters">Параметры сборки архива</param>
        private void SetMaxSentObjects(ArchiveFramesReceiverParams parameters)
        {
            // Outside a local network MaxSentObjects is not touched and keeps its current value, 5
            // unless changed elsewhere.
            if (NetworkType == NetworkType.Local)
            {
                MaxSentObjects = (byte) (parameters.CanSkipFrames ? 5 : 100);
            }
        }
    }
}
