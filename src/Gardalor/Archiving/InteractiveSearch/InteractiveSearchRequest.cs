using System;
using Gardalor.ClientServer;

namespace Gardalor.Archiving.InteractiveSearch
{
	/// <summary>
	/// A client's search through the archive of the channels its SearchParams name.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class InteractiveSearchRequest : ServerRequest
	{
		public InteractiveSearchRequest(ServerUrls serverUrls, AuthInfo authInfo, InteractiveSearchParams searchParams)
			: base(serverUrls, authInfo)
		{
			SearchParams = searchParams;
		}

		public InteractiveSearchParams SearchParams { get; private set; }
	}
}
