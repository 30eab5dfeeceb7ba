using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A piece of the update archive a configuring client sends the server (InstallUpdateRequestProcessor): the first
    /// piece starts a new update, the last one has the server unpack the archive and run the updater; each piece is
    /// answered with ServerTransferComplete.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class InstallUpdateRequest : ServerRequest
    {
        public InstallUpdateRequest(string serverUrl, AuthInfo authInfo, byte[] bytes, long bytesOffset, bool isFirstPacket, bool isLastPacket)
            : base(serverUrl, authInfo)
        {
            Bytes = bytes;
            BytesOffset = bytesOffset;
            IsFirstPacket = isFirstPacket;
            IsLastPacket = isLastPacket;
        }

        public byte[] Bytes { get; set; }

        /// <summary>Where the piece stands in the archive.</summary>
        public long BytesOffset { get; set; }

        public bool IsFirstPacket { get; set; }

        public bool IsLastPacket { get; set; }
    }

    /// <summary>The server's answer that the data sent has been taken.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerTransferComplete
    {
    }
}
