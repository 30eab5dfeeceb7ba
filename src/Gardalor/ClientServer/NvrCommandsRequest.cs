using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A configuring client's command to the computer the server runs on (NvrCommandsRequestProcessor): restart the
    /// server, turn the computer off or restart it, or install a licence file (its bytes).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class NvrCommandsRequest : ServerRequest
    {
        public enum CommandType
        {
            Restart,
            Turn_On,
            Turn_Off,
            Licence_Update
        }

        public NvrCommandsRequest(string serverUrl, AuthInfo authInfo, CommandType commandType, byte[] bytes)
            : base(serverUrl, authInfo)
        {
            CommandType1 = commandType;
            Bytes = bytes;
        }

        public CommandType CommandType1 { get; set; }

        /// <summary>The licence file's bytes (Licence_Update).</summary>
        public byte[] Bytes { get; set; }
    }
}
