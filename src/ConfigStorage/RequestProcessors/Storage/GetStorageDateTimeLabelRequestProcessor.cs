/*
 * Answers a streamed request for the storage's date-time label. Validation checks the caller's
 * configure right and reads the label into a field. _PrepareDataForSending then puts that label
 * into the queue that the constructor hands to the base class as queueReader, and marks the work
 * as done so that _WorkDone reports true. _Release drops the queue.
 */
using System;
using CommonTools.DataQueue;
using Gardalor.ClientServer;

using ConfigStorage.Requests;
using Gardalor;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;

namespace ConfigStorage.RequestProcessors.Storage
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    class GetStorageDateTimeLabelRequestProcessor : StreamedRequestProcessor<GetStorageDateTimeLabelRequest, DateTimeLabel>
    {
        private DataQueue<DateTimeLabel> _queue;

        private readonly AuthorizationService _authInfoChecker;

        private readonly IServerConfigProvider _configStorageReader;

        private bool _workDone;

        private DateTimeLabel _dateTimeLabel;

        public GetStorageDateTimeLabelRequestProcessor(IConfigSynchronizer configStorageService)
        {
            _queue = new DataQueue<DateTimeLabel>(1, false, false);

            _authInfoChecker = configStorageService.AuthInfoChecker;
            _configStorageReader = configStorageService.ConfigStorageReader;

            // The base class reads the data to send from queueReader, so it must point at the same
            // queue that _PrepareDataForSending fills.
            queueReader = _queue;
        }

        protected override void _Initialize(GetStorageDateTimeLabelRequest request)
        {

        }

        /// <summary>
        /// This relies on validation having run first, because otherwise the label enqueued is the
        /// field's default value.
        /// </summary>
        protected override void _PrepareDataForSending(GetStorageDateTimeLabelRequest request)
        {
            _queue.Enqueue(_dateTimeLabel);

            _workDone = true;
        }

        protected override bool _WorkDone
        {
            get { return _workDone; }
        }

        protected override void _Release()
        {
            _queue = null;
        }

        protected override Exception _ValidateRequestSafe(GetStorageDateTimeLabelRequest request)
        {
            try
            {
                if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
                {
                    CheckAntiFloodWhenIncorrectLoginOrPassword();

                    throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище.");
                }

                // The label is read here, before anything is sent, so a read failure is returned
                // as the validation error.
                _dateTimeLabel = _configStorageReader.GetDateTimeLabel();

                return null;
            }
            catch (Exception ex)
            {
                return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
            }
        }
    }
}
