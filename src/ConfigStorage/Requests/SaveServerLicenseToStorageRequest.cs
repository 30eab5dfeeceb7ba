using System;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

namespace ConfigStorage.Requests
{
	/// <summary>
	/// Запрос на сохранение лицензии в хранилище КХ
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveServerLicenseToStorageRequest : CommandRequest
	{
		/// <summary>
		/// Лицензия
		/// </summary>
		[System.Runtime.Serialization.OptionalField]
		public LicParams License;

		/// <summary>
		/// Идентификатор сервера
		/// </summary>
		[System.Runtime.Serialization.OptionalField]
		public Guid ServerId;

		/// <summary>
		/// Возвращает новый запрос на сохранение лицензии в хранилище
		/// </summary>
		public SaveServerLicenseToStorageRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid serverId, LicParams license) :
			base(serverUrls, Guid.Empty, authInfo)
		{
			License = license;
			ServerId = serverId;
		}
	}
}
