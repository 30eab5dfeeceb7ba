using System;

using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
	/// <summary>
	/// Запрос на сохранение информации о клиентах в хранилище КХ
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveClientsInfoToStorageRequest : CommandRequest
	{
		/// <summary>
		/// Информация о клиентах во Json формате
		/// </summary>
		[System.Runtime.Serialization.OptionalField]
		public string JsonInfo;

		/// <summary>
		/// Идентификатор сервера
		/// </summary>
		[System.Runtime.Serialization.OptionalField]
		public Guid ServerId;

		/// <summary>
		/// Возвращает новый запрос на сохранение информации о клиентах в хранилище
		/// </summary>
		public SaveClientsInfoToStorageRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid serverId, string jsonInfo) :
			base(serverUrls, Guid.Empty, authInfo)
		{
			JsonInfo = jsonInfo;
			ServerId = serverId;
		}
	}
}
