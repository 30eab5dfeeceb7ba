using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Запрос всей конфигурации хранилища (сжатой)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetFullZippedConfigRequest : SingleObjectRequest
	{
		public GetFullZippedConfigRequest(ServerUrls serverUrls, AuthInfo authInfo) :
			base(serverUrls, Guid.Empty, authInfo) { }
	}
}
