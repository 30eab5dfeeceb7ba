/*
 * Deactivates the config storage when a redirected request comes from a user allowed to configure.
 * ExecuteCommand reads the common config and checks the request's auth info against it. Only then
 * does it tell the config writer to deactivate storage. The base class receives the storage
 * service and the same writer.
 */
using System.Net.Http;
using ConfigStorage.RequestProcessors.Server;
using System;
using Newtonsoft.Json.Linq;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using ConfigStorage.Requests;
namespace ConfigStorage.RequestProcessors.Storage
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class DeactivateStorageRequestProcessor : RedirectCommandRequestProcessor<DeactivateStorageRequest>
	{
		private readonly IConfigSynchronizer _configStorageService;

		public DeactivateStorageRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService) : base(serverProvidingService, configStorageService.ConfigWriter)
		{
			_configStorageService = configStorageService;
		}

		protected override void ExecuteCommand(DeactivateStorageRequest request)
		{
			try
			{
				CommonConfig commonConfig = null;
				try
				{
					// A failed read is logged and rethrown, and the outer catch wraps it like any
					// other failure.
					commonConfig = _configStorageService.ConfigStorageReader.GetConfig();
				}
				catch (Exception exception)
				{
					ConfigStorageLoggers.ConfigStorageLogger.LogException(exception, "Не смогли считать конфигурацию, необходимую для проверки прав на выставление статуса хранилища.");
					throw;
				}
				// A null config fails the rights check, so deactivation does not go ahead when no config
				// could be loaded.
				if (commonConfig == null || !CommonConfigExtensions.CanConfigure(commonConfig, request.AuthInfo))
				{
					// A refused user is counted for anti-flood and logged before the rights
					// exception is thrown.
					CheckAntiFloodWhenIncorrectLoginOrPassword();
					ConfigStorageLoggers.ConfigStorageLogger.LogInfo($"Невозможно деактивировать ЕХК. У пользователя {request.AuthInfo} нет прав на конфигурирование.");
					throw new ConfigStorageNoRigthsToConfigureException($"User {request.AuthInfo} has no access rigths to configure (set storage)");
				}
				_configStorageService.ConfigWriter.DeactivateStorage();
			}
			catch (Exception ex)
			{
				// Failures are thrown wrapped in ConfigStorageException rather than returned, as
				// ExecuteCommand has no result value.
				throw new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
			}
		}
	}
}
