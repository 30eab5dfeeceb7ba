using System;
using System.Threading;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A processor of binary requests of one type (a ServerRequest that ClientServerMgr received): the request is
    /// validated first (_ValidateRequestSafe; the exception it returns is the answer), then processed.
    /// </summary>
    public interface IServerRequestProcessor
    {
        /// <summary>The objects the answer carries, in order.</summary>
        System.Collections.Generic.IList<object> Process(ServerRequest request);
    }

    /// <summary>
    /// The processor of a request answered with no data (a command): ClientServerMgr makes a new one for each request.
    /// </summary>
    public abstract class RequestProcessor<TRequest> : ChannelHandle, IServerRequestProcessor where TRequest : ServerRequest
    {
        /// <summary>How long a request with wrong credentials holds its answer back, so that passwords are not tried quickly.</summary>
        internal const int AntiFloodDelayMs = 1000;

        /// <summary>The client-server log the processors write to.</summary>
        protected static readonly IMcLogger Logger = LoggerFactory.GetLogger("ClientServer");

        public System.Collections.Generic.IList<object> Process(ServerRequest request)
        {
            var typedRequest = (TRequest)GetRequestToProcess(request);
            var error = _ValidateRequestSafe(typedRequest);
            if (error != null)
                throw error;
            ProcessRequestInternal(typedRequest);
            return new object[0];
        }

        protected virtual Exception _ValidateRequestSafe(TRequest request)
        {
            return null;
        }

        protected virtual void ProcessRequestInternal(TRequest request)
        {
        }

        protected void CheckAntiFloodWhenIncorrectLoginOrPassword()
        {
            Thread.Sleep(AntiFloodDelayMs);
        }
    }
}
