using System;
using Gardalor.Archiving;
using Gardalor.ClientServer;

namespace Gardalor.ConfigProviding.Requests.Server.ArchiveInfo
{
	/// <summary>
	/// Запрос сведений об архивах серверов системы, которые собирает хранилище (GetMultiServerArchiveInfoRequestProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetArchiveInfoRequest : SingleObjectRequest
	{
		public GetArchiveInfoRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}

	/// <summary>
	/// Сведения сервера о его архиве, переданные хранилищу (PushArchiveServerInfoCommandProcessor)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class PushArchiveInfoCommand : CommandRequest
	{
		public Guid ServerId;

		public ArchiveServerInfo ArchiveServerInfo;

		public PushArchiveInfoCommand(ServerUrls serverUrls, AuthInfo authInfo, Guid serverId, ArchiveServerInfo archiveServerInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			ServerId = serverId;
			ArchiveServerInfo = archiveServerInfo;
		}
	}
}
