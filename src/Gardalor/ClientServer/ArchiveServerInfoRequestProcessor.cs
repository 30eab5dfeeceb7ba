/*
 * Sends at most one ArchiveServerInfo object to the client. _Initialize asks the camera data
 * provider for the archive server info of the requested channel type, fills in this server's name
 * from the multi-server config, and puts the result into a one-slot queue that the base class
 * reads. _WorkDone becomes true once that queue is empty. Failures are logged and leave the queue
 * empty, so the stream ends with no data.
 */
using System;
using Gardalor.Archiving;
using Gardalor.Config;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Контроллер для потоковой передачи информации об архивных серверах
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    internal class ArchiveServerInfoRequestProcessor : StreamedRequestProcessor<ArchiveServerInfoRequest, ArchiveServerInfo>
    {
        private readonly IMultiServerConfigReader _multiServerConfigReader;
        private DataQueue<ArchiveServerInfo> _queue;

        public override string ToString()
        {
            return "ArchiveServerInfoRequestProcessor";
        }

        public ArchiveServerInfoRequestProcessor(IMultiServerConfigReader multiServerConfigReader)
        {
            _multiServerConfigReader = multiServerConfigReader;
            // A capacity of one is enough because _Initialize enqueues at most one object.
            _queue = new DataQueue<ArchiveServerInfo>(1);
            base.queueReader = _queue;
        }

        /// <summary>
        /// Выполнить действия для начала работы
        /// </summary>
        /// <param name="request">Запрос</param>
        protected override void _Initialize(ArchiveServerInfoRequest request)
        {
            try
            {
                ArchiveServerInfo info = null;
                // The name is filled only when the call succeeds. If the call reports failure but
                // still yields a non-null info, that info is queued without a name.
                if (ServerContext.GetCameraDataProvider().TryGetArchiveServerInfo(true, request.ArchiveChannelType, out info) && info != null)
                {
                    FillServerName(info);
                }

                if (info != null)
                {
                    _queue.Enqueue(info);
                }
            }
            catch (System.Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "");
            }
        }

        private void FillServerName(ArchiveServerInfo infoNew)
        {
            try
            {
                // A failure to get the name is logged and swallowed, and the info is still sent
                // with whatever ServerName it already had.
                infoNew.ServerName = _multiServerConfigReader.GetServerName(ServerContext.GetServerId());
            }
            catch (System.Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "");
            }
        }

        /// <summary>
        /// Выполнить действия перед отправкой очередного следующего объекта
        /// </summary>
        /// <param name="request">Запрос</param>
        protected override void _PrepareDataForSending(ArchiveServerInfoRequest request)
        {
        }

        /// <summary>
        /// Закончить отправку
        /// </summary>
        protected override bool _WorkDone
        {
            // True before anything is queued as well as after the single object is taken, so an
            // empty lookup ends the stream at once.
            get { return _queue.Count <= 0; }
        }

        /// <summary>
        /// Выполнить действия для окончания работы
        /// </summary>
        protected override void _Release()
        {
            // Drops the reference without clearing the queue.
            _queue = null;
        }
    }
}
