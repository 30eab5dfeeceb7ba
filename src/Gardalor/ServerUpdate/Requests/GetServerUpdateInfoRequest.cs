using System;
using Gardalor.ClientServer;

namespace Gardalor.ServerUpdate.Requests
{
	/// <summary>
	/// A client's request for the server's update state (GetServerUpdateInfoRequestProcessor), naming the product type
	/// it updates: a server of another product type refuses it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class GetServerUpdateInfoRequest : ServerRequest
	{
		public GetServerUpdateInfoRequest(string serverUrl, AuthInfo authInfo, string productTypeName)
			: base(serverUrl, authInfo)
		{
			ProductTypeName = productTypeName;
		}

		public string ProductTypeName { get; set; }
	}
}
