using System;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Запрос на сохранение ip-адреса сервера в хранилище
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveServerIpRequest : CommandRequest
	{
		public Guid ChangedServerId;

		public string ChangedServerIp;

		public SaveServerIpRequest(ServerUrls serverUrls, Guid changedServerId, string changedServerIp, AuthInfo authInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			ChangedServerId = changedServerId;
			ChangedServerIp = changedServerIp;
		}
	}

	/// <summary>
	/// Запрос на сохранение сетевых настроек сервера в хранилище
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveServerNetworkInfoRequest : CommandRequest
	{
		public Guid ChangedServerId;

		public ServerNetworkInfo ServerNetworkInfo;

		public SaveServerNetworkInfoRequest(ServerUrls serverUrls, Guid changedServerId, ServerNetworkInfo serverNetworkInfo, AuthInfo authInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			ChangedServerId = changedServerId;
			ServerNetworkInfo = serverNetworkInfo;
		}
	}

	/// <summary>
	/// Запрос на смену пароля пользователя в хранилище (старые имя и пароль, хэш нового пароля)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class ChangeUserPasswordRequest : CommandRequest
	{
		public AuthInfo OldAuthInfo;

		public string NewPassword;

		public ChangeUserPasswordRequest(ServerUrls serverUrls, AuthInfo oldAuthInfo, string newPassword)
			: base(serverUrls, Guid.Empty, oldAuthInfo)
		{
			OldAuthInfo = oldAuthInfo;
			NewPassword = newPassword;
		}
	}

	/// <summary>
	/// Запрос на сохранение конфигурации видеостены в хранилище
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveVideowallConfigRequest : CommandRequest
	{
		public VideowallConfig NewVideowallConfig;

		public SaveVideowallConfigRequest(ServerUrls serverUrls, VideowallConfig newVideowallConfig, AuthInfo authInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			NewVideowallConfig = newVideowallConfig;
		}
	}

	/// <summary>
	/// Запрос на отсоединение сервера от системы (удаление сервера из конфигурации хранилища)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class DetachServerRequest : CommandRequest
	{
		public Guid ServerId;

		public DetachServerRequest(ServerUrls serverUrls, Guid serverId, AuthInfo authInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			ServerId = serverId;
		}
	}
}
