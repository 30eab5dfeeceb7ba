/*
 * Returns the revision id and critical revision id of the common config held by the config storage
 * service. They are sent as a single streamed object. The base class runs _ValidateRequestSafe
 * first, which reads the config and keeps the info. _PrepareDataForSending then enqueues that info
 * and sets _workDone. The queue was handed to the base as queueReader in the constructor, with
 * MaxSentObjects set to 1. Failures while reading are returned wrapped in ConfigStorageException
 * rather than thrown.
 */
using System;
using CommonTools.DataQueue;

using ConfigStorage.RequestProcessors;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Server
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    class GetMultiServerBackupCommonConfigInfoRequestProcessor : StreamedRequestProcessor<GetMultiServerBackupCommonConfigInfoRequest, CommonConfigInfo>
    {
        private readonly IConfigStorageService _multiServerBackuper;
        private DataQueue<CommonConfigInfo> _queue;
        private bool _workDone;
        private CommonConfigInfo _commonConfigInfo;

        public GetMultiServerBackupCommonConfigInfoRequestProcessor(IConfigServiceHost serverProvidingService)
        {
            _queue = new DataQueue<CommonConfigInfo>(1, false, false);
            _multiServerBackuper = serverProvidingService.ConfigStorageService;
            // The base reads outgoing objects from queueReader, so this must point at the same
            // queue that _PrepareDataForSending fills.
            queueReader = _queue;
            base.MaxSentObjects = 1;
        }

        protected override void _Initialize(GetMultiServerBackupCommonConfigInfoRequest request) { }

        protected override void _PrepareDataForSending(GetMultiServerBackupCommonConfigInfoRequest request)
        {
            // Relies on _ValidateRequestSafe having already set _commonConfigInfo.
            _queue.Enqueue(_commonConfigInfo);
            _workDone = true;
        }

        protected override bool _WorkDone
        {
            get { return _workDone; }
        }

        protected override void _Release()
        {
            // Drops the queue reference.
            _queue = null;
        }

        protected override Exception _ValidateRequestSafe(GetMultiServerBackupCommonConfigInfoRequest request)
        {
            try
            {
                var commonConfig = _multiServerBackuper.GetConfig();
                _commonConfigInfo = new CommonConfigInfo(commonConfig.RevId, commonConfig.CriticalRevId);
            }
            catch (Exception ex)
            {
                return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
            }

            return null;
        }
    }
}
