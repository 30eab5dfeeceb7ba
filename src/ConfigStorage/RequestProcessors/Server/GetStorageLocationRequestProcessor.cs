/*
 * Returns the configured storage location as the single result of the request, read from the
 * storage service's info on each call.
 */
using System.Net.Http;
using ConfigStorage.RequestProcessors.Server;
using Newtonsoft.Json.Linq;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Newtonsoft.Json;
using Gardalor.Config;
namespace ConfigStorage.RequestProcessors.Server
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class GetStorageLocationRequestProcessor : SingleObjectRequestProcessor<GetStorageLocationRequest, ServerLocation>
	{
		private readonly IStorageService _storageLocationService;

		public GetStorageLocationRequestProcessor(IStorageService serverProvidingService)
		{
			_storageLocationService = serverProvidingService;
		}

		protected override ServerLocation ProcessAndGetResult(GetStorageLocationRequest request)
		{
			// Any exception from GetStorageInfo is not caught here and leaves this method.
			return _storageLocationService.GetStorageInfo().StorageLocation;
		}
	}
}
