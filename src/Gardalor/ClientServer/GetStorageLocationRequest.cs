using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Запрос адреса хранилища, к которому подключён сервер.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetStorageLocationRequest : SingleObjectRequest
	{
		public GetStorageLocationRequest(ServerUrls serverUrls, AuthInfo authInfo) :
			base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}
}
