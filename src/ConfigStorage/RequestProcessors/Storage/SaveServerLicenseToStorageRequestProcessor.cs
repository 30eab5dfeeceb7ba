/*
 * Saves a server's license into storage after checking that the caller may configure. The check
 * and the save both happen during validation, so a failure of either comes back as a returned
 * ConfigStorageException.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.Config;
using ConfigStorage.Requests;
using System;
namespace ConfigStorage.RequestProcessors.Storage
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class SaveServerLicenseToStorageRequestProcessor : RequestProcessor<SaveServerLicenseToStorageRequest>
	{
		private readonly AuthorizationService _authInfoChecker;

		private readonly IConfigSaver _configStorageWriter;

		public SaveServerLicenseToStorageRequestProcessor(IConfigSynchronizer configStorageService)
		{
			_authInfoChecker = configStorageService.AuthInfoChecker;
			_configStorageWriter = configStorageService.ConfigWriter;
		}

		protected override void ProcessRequestInternal(SaveServerLicenseToStorageRequest request)
		{
		}

		protected override Exception _ValidateRequestSafe(SaveServerLicenseToStorageRequest request)
		{
			try
			{
				// The check is given the request's auth info plus a text built from this
				// processor's ToString() and the request's server URL. A refusal counts toward
				// anti-flood before the auth exception is thrown.
				if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
				{
					CheckAntiFloodWhenIncorrectLoginOrPassword();
					throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище.");
				}
				_configStorageWriter.SaveServerLicense(request.License, request.ServerId);
			}
			catch (Exception ex)
			{
				return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
			}
			return null;
		}
	}
}
