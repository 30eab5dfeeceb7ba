/*
 * A serializable request that carries a client-side ICommandProcessor2 together with server URLs
 * and auth info. It passes Guid.Empty as the base constructor's second argument.
 */
using System;
using global::System.Runtime.Serialization;
using Gardalor.ClientServer;

namespace Gardalor.ClientServer.RemoteClientControl
{
    [Serializable]
    [GardalorSerializable]
    public class RedirectClientSideProcessorRequest : SingleObjectRequest
    {
        /// <summary>
        /// OptionalField lets data that lacks this field still deserialize, leaving the processor
        /// null. The field is otherwise set only once, in the constructor.
        /// </summary>
        [OptionalField] private readonly ICommandProcessor2 _clientSideProcessor;

        public ICommandProcessor2 ClientSideProcessor
        {
            get { return _clientSideProcessor; }
        }

        public RedirectClientSideProcessorRequest(
            ServerUrls serverUrls,
            AuthInfo authInfo,
            ICommandProcessor2 commandProcessor)
            : base(serverUrls, Guid.Empty, authInfo)
        {
            _clientSideProcessor = commandProcessor;
        }
    }
}
