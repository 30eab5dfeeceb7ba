using System;

using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
	/// <summary>
	/// Запрос на активацию хранилища.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class ActivateStorageRequest : CommandRequest
	{
		/// <summary>
		/// Идентификатор хранилища, которое следует активировать
		/// </summary>
		[System.Runtime.Serialization.OptionalField]
		public Guid StorageId;

		/// <summary>
		/// Возвращает новый запрос на активацию хранилища.
		/// </summary>
		/// <param name="serverUrls">Адрес сервера конфигурации</param>
		/// <param name="authInfo">Информация для авторизации</param>
		/// <param name="storageId">Идентификатор нового активируемого хранилища.</param>
		public ActivateStorageRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid storageId) :
			base(serverUrls, Guid.Empty, authInfo)
		{
			StorageId = storageId;
		}
	}
}
