using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
    /// <summary>A client's system events for the server to spread (GenerateSystemEventsRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class GenerateSystemEventsRequest : CommandRequest
    {
        public GenerateSystemEventsRequest(ServerUrls serverUrls, AuthInfo authInfo, CoreEvent[] coreEvents)
            : base(serverUrls, authInfo)
        {
            CoreEvents = coreEvents;
        }

        public CoreEvent[] CoreEvents { get; private set; }

        /// <summary>The session of the client the events come from.</summary>
        public Guid UserSessionId { get; set; }
    }
}
