using System;

using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
	/// <summary>
	/// Запрос на смену хранилища, к которому подключён сервер: адрес хранилища, его идентификатор и учётные данные
	/// суперпользователя хранилища. Кто сменил хранилище, называет InitiatorName.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class ModifyStorageLocationRequest : CommandRequest
	{
		public AuthInfo StorageSuperAuthInfo;

		public ServerLocation StorageLocation;

		public Guid StorageId;

		public string InitiatorName;

		public ModifyStorageLocationRequest(ServerUrls serverUrls, AuthInfo authInfo, AuthInfo storageSuperAuthInfo, ServerLocation storageLocation, Guid storageId, string initiatorName) :
			base(serverUrls, Guid.Empty, authInfo)
		{
			StorageSuperAuthInfo = storageSuperAuthInfo;
			StorageLocation = storageLocation;
			StorageId = storageId;
			InitiatorName = initiatorName;
		}
	}
}
