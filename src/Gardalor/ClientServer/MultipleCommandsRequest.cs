using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's batch of event commands to channels (MultipleCommandsRequestProcessor runs each on its channels).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MultipleCommandsRequest : CommandRequest
    {
        public MultipleCommandsRequest(string serverUrl, GenerateEventCommand[] multipleCommands, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
            MultipleCommands = multipleCommands;
        }

        public MultipleCommandsRequest(ServerUrls serverUrls, GenerateEventCommand[] multipleCommands, AuthInfo authInfo)
            : this(serverUrls.LocalUrl, multipleCommands, authInfo)
        {
            SetServerUrls(serverUrls);
        }

        public GenerateEventCommand[] MultipleCommands { get; private set; }
    }
}
