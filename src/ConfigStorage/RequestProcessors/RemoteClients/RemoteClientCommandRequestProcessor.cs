/*
 * Base for request processors that turn a request into a client-side command and dispatch it
 * without sending a result back. A subclass builds the command in GetClientCommandProcessor.
 * ProcessRequestInternal checks the command's arguments and, only when they pass, runs it through
 * a new RemoteCommandDispatcher with the stored host, initializer and context and the request's
 * AuthInfo.
 */
using System;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace ConfigStorage.RequestProcessors.RemoteClients
{
    /// <summary>
    /// Common flow for requests that become a client-side command: build, validate, dispatch.
    /// </summary>
    abstract class RemoteClientCommandRequestProcessor<TRequestType> : RequestProcessor<TRequestType> where TRequestType : ServerRequest
    {
        private readonly IConfigServiceHost _serverProvidingService;
        private readonly IServiceInitializer _configStorageService;
        private readonly Gardalor.CommandContext _commandProcessorExecContext;

        /// <summary>
        /// Must not return null, because ProcessRequestInternal calls ValidateArguments on the
        /// result without a check.
        /// </summary>
        protected abstract ClientSideProcessor GetClientCommandProcessor(TRequestType request);
        
        protected RemoteClientCommandRequestProcessor(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService, Gardalor.CommandContext commandProcessorExecContext)
        {
            if (serverProvidingService == null)
            {
                throw new ArgumentNullException(nameof(serverProvidingService));
            }

            _serverProvidingService = serverProvidingService;
            _configStorageService = configStorageService;
            _commandProcessorExecContext = commandProcessorExecContext;
        }

        protected override void ProcessRequestInternal(TRequestType request)
        {
            var clientProcessor = GetClientCommandProcessor(request);
            
            // Invalid arguments end the request silently, with nothing sent to a client.
            if (!clientProcessor.ValidateArguments())
                return;
            
            // A new dispatcher is made for each request, so no dispatcher state carries over
            // between requests.
            var helper = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
            // The dispatcher's return value is dropped, unlike the redirect processor, which
            // queues it for streaming.
            helper.ExecuteCommand(clientProcessor, _commandProcessorExecContext, request.AuthInfo);
        }
    }
}
