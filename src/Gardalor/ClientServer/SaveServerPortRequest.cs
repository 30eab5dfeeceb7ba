using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Запрос на сохранение портов сервера в хранилище
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class SaveServerPortRequest : CommandRequest
	{
		public Guid ChangedServerId;

		public int ChangedServerPort;

		/// <summary>
		/// 0: the server's HTTPS port stays as stored.
		/// </summary>
		public int ChangedSslServerPort;

		public SaveServerPortRequest(ServerUrls serverUrls, Guid serverId, int serverPort, int externalServerPort, AuthInfo authInfo) :
			base(serverUrls, Guid.Empty, authInfo)
		{
			ChangedServerId = serverId;
			ChangedServerPort = serverPort;
			ChangedSslServerPort = externalServerPort;
		}
	}
}
