using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A client's request for the recorded fragments of a channel's archive kept on the device (the camera's own storage).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ProxyDeviceArchiveFragmentsRequest : ServerRequest
	{
		public ProxyDeviceArchiveFragmentsRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo)
			: base(serverUrls, authInfo)
		{
			ChannelId = channelId;
		}

		/// <summary>The span the device's fragments are asked for.</summary>
		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }
	}
}
