using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A request answered with several objects (SingleObjectRequest's counterpart); a proxy server streams the
	/// answer of the server it passes it on to.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public abstract class MultipleObjectsRequest : ServerRequest
	{
		protected MultipleObjectsRequest(ServerUrls serverUrls, AuthInfo authInfo)
			: base(serverUrls, authInfo)
		{
		}
	}
}
