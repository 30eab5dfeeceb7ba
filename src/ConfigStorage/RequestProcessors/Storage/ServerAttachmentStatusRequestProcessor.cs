/*
 * Returns a server's ServerAttachmentStatus from storage as one boxed item. The base class is
 * given the storage service and the config storage reader. GetData asks that same reader for the
 * status of request.ServerId.
 */
using System.Runtime.CompilerServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using ConfigStorage.RequestProcessors.Storage;
using ConfigStorage.Common;
using ConfigStorage.Requests;
namespace ConfigStorage.RequestProcessors.Storage
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class ServerAttachmentStatusRequestProcessor : RedirectStreamedRequestProcessor<ServerAttachmentStatusRequest, Box<ServerAttachmentStatus>>
	{
		private readonly IServerConfigProvider _configStorageReader;

		public ServerAttachmentStatusRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService) : base(serverProvidingService, configStorageService.ConfigStorageReader)
		{
			_configStorageReader = configStorageService.ConfigStorageReader;
		}

		protected override Box<ServerAttachmentStatus> GetData(ServerAttachmentStatusRequest request)
		{
			// The status is boxed to match the processor's Box<ServerAttachmentStatus> item type,
			// and the reader is queried on every GetData call.
			return new Box<ServerAttachmentStatus>(_configStorageReader.GetServerAttachmentStatus(request.ServerId));
		}
	}
}
