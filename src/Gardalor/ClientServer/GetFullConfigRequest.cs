using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Запрос всей конфигурации хранилища (ConfigStorageClient.ReceiveConfig; GetFullConfigRequestProcessor answers it)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetFullConfigRequest : SingleObjectRequest
	{
		public GetFullConfigRequest(ServerUrls serverUrls, AuthInfo authInfo) :
			base(serverUrls, Guid.Empty, authInfo) { }
	}
}
