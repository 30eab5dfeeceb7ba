/*
 * Returns the server's replication info after optionally switching manual replication on or off,
 * as the request asks. It follows the single-object queue pattern: the constructor sets the queue
 * as the reader, preparation enqueues one ReplicationInfo and then sets the done flag, and release
 * drops the queue. Validation accepts an authenticated user whose group may configure, or the
 * super user. Any other caller gets an error, and the anti-flood check runs only when no user
 * matched the credentials.
 */
using Gardalor.Config;
using Localization;
using System;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class ReplicationInfoRequestProcessor : StreamedRequestProcessor<ReplicationInfoRequest, ReplicationInfo>
    {
        private readonly IAuthorizator _authorizator;
        private DataQueue<ReplicationInfo> _queue;
        private bool _workDone;

        /// <summary>Конструктор класса ReplicationInfoRequestProcessor.</summary>
        public ReplicationInfoRequestProcessor(IAuthorizator authorizator)
        {
            _queue = new DataQueue<ReplicationInfo>(1, false, false);
            _authorizator = authorizator;
            queueReader = _queue;
        }

        /// <summary> Возвращает строку, описывающую состояние клиента. </summary>
        public override string ToString()
        {
            return "ReplicationInfoRequestProcessor";
        }

        protected override void _Initialize(ReplicationInfoRequest request)
        {
        }

        /// <summary>Обработка запроса.</summary>
        protected override void _PrepareDataForSending(ReplicationInfoRequest request)
        {
            // A missing value leaves the setting unchanged, so a request can only read the info.
            // The change is made before reading, so the reply reflects it.
            if (request.EnableManualReplication.HasValue)
                ServerContext.SetManualReplication(request.EnableManualReplication.Value);

            var replicationInfo = ServerContext.GetReplicationInfo();
            _queue.Enqueue(replicationInfo);
            _workDone = true;
        }

        /// <summary>Возвращает признак выполнения работы.</summary>
        protected override bool _WorkDone => _workDone;

        /// <summary>Освобождает ресурсы, используемые обработчиком запроса.</summary>
        protected override void _Release()
        {
            _queue = null;
        }

        /// <summary>Возвращает ошибку запроса.</summary>
        protected override Exception _ValidateRequestSafe(ReplicationInfoRequest request)
        {
            var client = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
            if (client != null)
            {
                // A user without a group is treated like one without configure rights and falls
                // through to the super-user check.
                if (client.Group != null && client.Group.CanConfigure)
                {
                    return null;
                }
            }

            // A matched user without configure rights, or no matched user, is still accepted if
            // the credentials authenticate the super user.
            if (!_authorizator.AuthenticateSuperUser(request.AuthInfo))
            {
                // Only credentials matching no user count toward anti-flood; a known user who
                // lacks the right is rejected without it.
                if (client == null)
                    CheckAntiFloodWhenIncorrectLoginOrPassword();
                // The error is returned, not thrown, so the base class decides how to report it.
                return new ServerRequestErrorException(global::Localization.Strings.Common.MsgWrongAuthentificate);
            }

            return null;
        }
    }
}
