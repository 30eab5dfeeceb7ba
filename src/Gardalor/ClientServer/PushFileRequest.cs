using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// One packet of a (zip) file pushed to the server: its bytes and where they stand in the file. The first packet
	/// starts the receive anew, the last one ends it; a cancelling request carries no bytes and drops the receive.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public abstract class PushFileRequest : CommandRequest
	{
		protected PushFileRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}

		public byte[] Bytes { get; set; }

		public long BytesOffset { get; set; }

		public bool IsFirstPacket { get; set; }

		public bool IsLastPacket { get; set; }

		public bool IsCancelled { get; set; }
	}
}
