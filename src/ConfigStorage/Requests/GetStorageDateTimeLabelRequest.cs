using System;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
	/// <summary>
	/// Запрос метки времени хранилища
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetStorageDateTimeLabelRequest : SingleObjectRequest
	{
		/// <summary>
		/// Возвращает новый запрос получения метки времени хранилища
		/// </summary>
		public GetStorageDateTimeLabelRequest(ServerUrls serverUrls, AuthInfo authInfo) : 
			base(serverUrls, Guid.Empty, authInfo) { }
	}
}
