/*
 * Executes a client-side command carried inside a request and hands its result to the
 * streamed-response logic of the base class. The constructor creates a queue and exposes it
 * through queueReader. _Initialize dispatches the command through a new RemoteCommandDispatcher
 * and enqueues the response. _WorkDone reports completion once the queue is empty, and _Release
 * clears it. The queue is the only state these members share.
 */
using System;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace ConfigStorage.RequestProcessors.RemoteClients
{
    /// <summary>
    /// Runs a client-side command on behalf of another request and streams its single response
    /// back.
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = true)]
    class RedirectClientSideProcessorRequestProcessor : StreamedRequestProcessor<RedirectClientSideProcessorRequest, object>
    {
        /// <summary>
        /// Filled by _Initialize, read by the base class through queueReader, and emptied in
        /// _Release.
        /// </summary>
        private readonly DataQueue<object> _queue;
        private readonly IConfigServiceHost _serverProvidingService;
        private readonly IServiceInitializer _configStorageService;
        private readonly CommandContext _commandProcessorExecContext;

        public override string ToString()
        {
            return "RedirectClientSideProcessorRequestProcessor";
        }
        
        public RedirectClientSideProcessorRequestProcessor(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService, CommandContext commandProcessorExecContext)
        {
            // Only this argument is checked; the other two are stored as given, even if null.
            if (serverProvidingService == null)
            {
                throw new ArgumentNullException(nameof(serverProvidingService));
            }

            _serverProvidingService = serverProvidingService;
            _configStorageService = configStorageService;
            _commandProcessorExecContext = commandProcessorExecContext;
            _queue = new DataQueue<object>();
            // The base class reads streamed data from this queue.
            queueReader = _queue;
        }

        /// <summary>
        /// Errors are logged and rethrown, so the caller receives the failure.
        /// </summary>
        protected override void _Initialize(RedirectClientSideProcessorRequest request)
        {
            try
            {
                var helper = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
                // The cast throws InvalidCastException if the request carries another processor
                // type; the catch below logs that exception and rethrows it like any other
                // failure.
                var response = helper.ExecuteCommand((CommandProcessor)request.ClientSideProcessor, _commandProcessorExecContext, request.AuthInfo);
                _queue.Enqueue(response);
            }
            catch (Exception ex)
            {
                ErrorReporter.LogError(ex, "dsfgjhfjggjh");
                throw;
            }
        }

        /// <summary>
        /// Nothing to prepare, because _Initialize has already queued the response.
        /// </summary>
        protected override void _PrepareDataForSending(RedirectClientSideProcessorRequest request)
        {
        }

        /// <summary>
        /// Done once the single response has been taken from the queue.
        /// </summary>
        protected override bool _WorkDone
        {
            get
            {
                // With one queued response, Count is 1 and this is false until the base class
                // dequeues it; then Count is 0 and this is true.
                return _queue.Count <= 0;
            }
        }

        protected override void _Release()
        {
            // Discards any response that was queued but not yet read.
            _queue.Clear();
        }
    }
}
