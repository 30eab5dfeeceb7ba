using System;
using System.Collections.Generic;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Запрос состояния хранилища (активно ли оно и доступно ли по своему адресу)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetStorageStatusRequest : SingleObjectRequest
	{
		public GetStorageStatusRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Запрос времён подключения серверов системы к хранилищу (GetTimedServersConnectionsInfoRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetTimedServersConnectionsInfoRequest : SingleObjectRequest
	{
		public GetTimedServersConnectionsInfoRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Запрос сведений (ревизии, время) об односерверной конфигурации этого сервера (GetSingleServerCommonConfigInfoRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetSingleServerCommonConfigInfoRequest : SingleObjectRequest
	{
		public GetSingleServerCommonConfigInfoRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Запрос ревизий резервной копии многосерверной конфигурации на этом сервере (GetMultiServerBackupCommonConfigInfoRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetMultiServerBackupCommonConfigInfoRequest : SingleObjectRequest
	{
		public GetMultiServerBackupCommonConfigInfoRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Запрос администратора сервера на срочное создание хранилища на другом сервере: тот сервер активирует хранилище с
	/// данным идентификатором (EmergencyCreateStorageRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class EmergencyCreateStorageRequest : CommandRequest
	{
		private readonly string _newLocalUrl;

		private readonly string _newExternalUrl;

		public Guid NewStorageId;

		public EmergencyCreateStorageRequest(ServerUrls serverUrls, AuthInfo authInfo, ServerUrls newServerUrls, Guid newStorageId)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			_newLocalUrl = newServerUrls.LocalUrl;
			_newExternalUrl = newServerUrls.ExternalUrl;
			NewStorageId = newStorageId;
		}

		/// <summary>The addresses of the server the store is made on (ServerUrls itself is not serialized).</summary>
		public ServerUrls NewServerUrls => new ServerUrls(_newLocalUrl, _newExternalUrl);
	}

	/// <summary>
	/// Запрос слияния двух систем: конфигурация, планы и видеостена системы присоединяемого сервера переносятся в новое
	/// хранилище (MergeTwoSystemsRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class MergeTwoSystemsRequest : CommandRequest
	{
		public string AttachedServerUrl;

		public AuthInfo AttachedAuthInfo;

		public string NewStorageUrl;

		public AuthInfo NewStorageSuperAuthInfo;

		public MergeTwoSystemsRequest(ServerUrls serverUrls, AuthInfo authInfo, string attachedServerUrl, AuthInfo attachedAuthInfo,
			string newStorageUrl, AuthInfo newStorageSuperAuthInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			AttachedServerUrl = attachedServerUrl;
			AttachedAuthInfo = attachedAuthInfo;
			NewStorageUrl = newStorageUrl;
			NewStorageSuperAuthInfo = newStorageSuperAuthInfo;
		}
	}

	/// <summary>
	/// Запрос адреса хранилища, который сохранён на сервере (GetStorageUrlRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetStorageUrlRequest : SingleObjectRequest
	{
		public GetStorageUrlRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Запрос идентификатора хранилища, который сохранён на сервере (GetStorageIdRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetStorageIdRequest : SingleObjectRequest
	{
		public GetStorageIdRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Запрос конфигурации видеостены из хранилища
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetVideowallConfigRequest : SingleObjectRequest
	{
		public GetVideowallConfigRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Запрос байтов плана (файла сервера) из хранилища
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetPlanRequest : SingleObjectRequest
	{
		public Guid PlanId;

		public GetPlanRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid planId) : base(serverUrls, Guid.Empty, authInfo)
		{
			PlanId = planId;
		}
	}

	/// <summary>
	/// Запрос: каких из названных планов нет в хранилище
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetNonExistedPlansRequest : SingleObjectRequest
	{
		public List<Guid> PlansIds;

		public GetNonExistedPlansRequest(ServerUrls serverUrls, AuthInfo authInfo, List<Guid> plansIds) : base(serverUrls, Guid.Empty, authInfo)
		{
			PlansIds = plansIds;
		}
	}

	/// <summary>
	/// Запрос на сохранение байтов плана (файла сервера) в хранилище
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SavePlanRequest : CommandRequest
	{
		public Guid PlanId;

		public byte[] DataArray;

		public SavePlanRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid planId, byte[] dataArray) : base(serverUrls, Guid.Empty, authInfo)
		{
			PlanId = planId;
			DataArray = dataArray;
		}
	}

	/// <summary>
	/// Запрос на сохранение конфигурации системы в хранилище (SaveConfigRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveConfigRequest : CommandRequest
	{
		public CommonConfig CommonConfig;

		public SaveConfigRequest(ServerUrls serverUrls, AuthInfo authInfo, CommonConfig commonConfig) : base(serverUrls, Guid.Empty, authInfo)
		{
			CommonConfig = commonConfig;
		}
	}

	/// <summary>
	/// Запрос на сохранение сведений о платформе сервера в хранилище
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveServerPlatformInformationRequest : CommandRequest
	{
		public Guid ChangedServerId;

		public PlatformInformation PlatformInformation;

		public SaveServerPlatformInformationRequest(ServerUrls serverUrls, Guid changedServerId, PlatformInformation platformInformation, AuthInfo _authInfo)
			: base(serverUrls, Guid.Empty, _authInfo)
		{
			ChangedServerId = changedServerId;
			PlatformInformation = platformInformation;
		}
	}
}

namespace Gardalor.ClientServer.RemoteClientControl
{
	/// <summary>
	/// Запрос сведений о клиентах, подключённых к серверам системы
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SystemRemoteClientsInfoRequest : SingleObjectRequest
	{
		public SystemRemoteClientsInfoRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}
}
