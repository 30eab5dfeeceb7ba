using System;
using Gardalor.ClientServer;

namespace Gardalor.Config.ConfigHash
{
	/// <summary>The hash of the configuration one user is given (GetSingleUserConfigHashRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SingleUserConfigHash
	{
		public string HashString { get; set; }

		public Guid ConfigId { get; set; }

		public Guid UserId { get; set; }
	}
}

namespace Gardalor.Config.ConfigHash.Requests
{
	/// <summary>Asks for the hash of the configuration the request's user is given (GetSingleUserConfigHashRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class GetSingleUserConfigHashRequest : ServerRequest
	{
		public GetSingleUserConfigHashRequest(ServerUrls serverUrls, AuthInfo authInfo)
			: base(serverUrls, authInfo)
		{
		}
	}
}
