using System;
using Gardalor.Archiving;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer.ArchiveProcessors
{
    /// <summary>
    /// Обработчик входящего подключения для постоянного получения данных о найденных событиях и архива
    /// </summary>
    [RequestProcessorRegInfo(NeedConfig = true, NeedAuth = true, NeedSameVersion = false, NeedLicense = true)]
    internal class InteractiveSearchRequestProcessor : StreamedRequestProcessor<InteractiveSearchRequest, Object>
    {
        public override string ToString()
        {
            return "InteractiveSearchRequestProcessor";
        }

        /// <summary>
        /// Проверяющий запросы
        /// </summary>
        private readonly RequestValidator _requestValidator;

        /// <summary>
        /// Фабрика систем анализа архива
        /// </summary>
        private readonly IAnalyseSystemFabric _analyseSystemFabric;

        /// <summary>
        /// Очередь событий для передачи клиенту
        /// </summary>
        private DataQueue<object> _queue;

        /// <summary>
        /// Обработчик интерактивного поиска
        /// </summary>
        private InteractiveSearchWorker _getFramePartBufferHelper;

        /// <summary>
        /// Запрос, после проверки
        /// </summary>
        private InteractiveSearchRequest _request;

        /// <summary>
        /// Получено финальное сообщение от архива или нет
        /// </summary>
        private bool _finished;

        /// <summary>
        /// Количество найденных событий
        /// </summary>
        private int _foundCnt;

        /// <summary>
        /// Конструктор обработчика входящего запроса из сетевого подключения поиска информации по архиву
        /// </summary>
        /// <param name="requestValidator">Проверяющий запросы.</param>
        /// <param name="analyseSystemFabric">Система анализа архива.</param>
        public InteractiveSearchRequestProcessor(RequestValidator requestValidator, IAnalyseSystemFabric analyseSystemFabric)
        {
            if (analyseSystemFabric == null)
                throw new ArgumentNullException("analyseSystemFabric");
            
            _requestValidator = requestValidator;
            _analyseSystemFabric = analyseSystemFabric;

            // The queue is handed to the base class as its reader, so the base class reads events
            // from this same queue.
            _queue = new DataQueue<Object>(512, false, false);
            queueReader = _queue;

            // Limits how many queued objects the base class sends in one step.
            MaxSentObjects = 5;
        }

        /// <summary>
        /// Подготовка запроса к передаче архивному серверу
        /// </summary>
        /// <param name="request">запрос</param>
        protected override void _PrepareDataForSending(InteractiveSearchRequest request)
        {
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        protected override void _Release()
        {
            // Setting Terminated tells a running worker to stop; the reference is then cleared so
            // a second release does nothing.
            _queue = null;
            if (_getFramePartBufferHelper != null)
            {
                _getFramePartBufferHelper.Terminated = true;
                _getFramePartBufferHelper = null;
            }
        }

        /// <summary>
        /// Проверяет правильность запроса.
        /// </summary>
        /// <param name="request">запрос</param>
        /// <returns>ошибка, если запрос некорректен, иначе null</returns>
        protected override Exception _ValidateRequestSafe(InteractiveSearchRequest request)
        {
            // Validation is left to the shared validator, which also gets the client's data; a
            // null result means the request is accepted.
            return _requestValidator.ValidateInteractiveSearchRequest(request, ClientData);
        }
    }
}
