/*
 * Saves a new storage location for this server and deactivates the storage when it can't be
 * reached. All the work happens during validation. A StorageInfo is built from the request's super
 * auth info, location and id, then logged and saved under the request's auth info. After that, the
 * storage is checked for availability.
 */
using ConfigStorage.RequestProcessors.Server;
using System;
using System.Net.Http;
using ConfigStorage.RequestProcessors.Storage;
using ConfigStorage.StorageProviding;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using ConfigStorage.Requests;
namespace ConfigStorage.RequestProcessors.Server
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class ModifyStorageLocationRequestProcessor : RequestProcessor<ModifyStorageLocationRequest>
	{
		private readonly IConfigSynchronizer _configStorageService;

		private readonly IStorageService _storageLocationService;

		public ModifyStorageLocationRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
		{
			_configStorageService = configStorageService;
			_storageLocationService = serverProvidingService;
		}

		protected override void ProcessRequestInternal(ModifyStorageLocationRequest request)
		{
		}

		protected override Exception _ValidateRequestSafe(ModifyStorageLocationRequest request)
		{
			try
			{
				try
				{
					StorageInfo storageInfo = new StorageInfo(request.StorageSuperAuthInfo, request.StorageLocation, request.StorageId);
					ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo($"ModifyStorageLocation from ModifyStorageLocationRequestProcessor {request.InitiatorName} : {storageInfo.StorageUrl}");
					_storageLocationService.SaveStorageInfo(request.AuthInfo, storageInfo);
					// Availability is checked after saving, so it reflects the location just
					// stored; if the check fails, the config writer deactivates storage.
					if (!_storageLocationService.IsStorageAvailable())
					{
						_configStorageService.ConfigWriter.DeactivateStorage();
					}
				}
				catch (ConfigStorageAuthException)
				{
					// Wrong credentials count toward the anti-flood check before the exception is
					// rethrown and wrapped by the outer catch.
					CheckAntiFloodWhenIncorrectLoginOrPassword();
					throw;
				}
			}
			catch (Exception ex)
			{
				return new ConfigStorageException($"{this}: ошибки при обработке запроса на сервере.", ex);
			}
			return null;
		}
	}
}
