using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Запрос конфигурации системы для конфигурирования (то, что пользователь может настраивать)
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class GetConfigForConfigureRequest : SingleObjectRequest
	{
		public GetConfigForConfigureRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
		{
		}
	}
}
