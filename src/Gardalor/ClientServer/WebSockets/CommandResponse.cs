using System;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// A message of the server to a client for one command: the request's id, its command, what the message
    /// carries and the payload. On the wire (WebSocketMessageSerializer) a 64-byte header comes before the
    /// payload: the id as 36 characters, the command and the code (16 bits each), the payload's length
    /// (32 bits) and 20 reserved bytes.
    /// </summary>
    public class CommandResponse
    {
        private const int HeaderLength = 36 + 2 + 2 + 4 + 20;

        public static readonly byte[] Reserved = new byte[20];

        public CommandResponse(Guid requestId, CommandType commandType, MessageCode messageCode, byte[] payload = null)
        {
            RequestId = requestId;
            CommandType = commandType;
            MessageCode = messageCode;
            Payload = payload ?? new byte[0];
        }

        public Guid RequestId { get; private set; }

        public CommandType CommandType { get; private set; }

        public MessageCode MessageCode { get; private set; }

        public byte[] Payload { get; private set; }

        public int PayloadLength
        {
            get { return Payload.Length; }
        }

        public int ByteMessageLength
        {
            get { return HeaderLength + PayloadLength; }
        }
    }
}
