using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A client asks for the server's logs (GetLogsRequestProcessor): the server zips its logs folder and answers
	/// with the work's Status while the archive is made, then with the archive in Packets.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class GetLogsRequest : ServerRequest
	{
		public GetLogsRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}

		public enum Status
		{
			DocumentCreationInProgress,
			Finished,
			ErrorOccured
		}

		/// <summary>One piece of the logs archive: where it starts in the archive, whether it is the last, its bytes.</summary>
		[Serializable]
		[GardalorSerializable]
		public class Packet
		{
			public Packet(long position, bool isLast, byte[] data)
			{
				Position = position;
				IsLast = isLast;
				Data = data;
			}

			public long Position { get; private set; }

			public bool IsLast { get; private set; }

			public byte[] Data { get; private set; }
		}
	}
}
