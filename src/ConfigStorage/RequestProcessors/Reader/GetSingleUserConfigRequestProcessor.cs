/*
 * Answers a streamed request with the configuration cut for one user. The real work happens during
 * validation, which fetches the configuration for the request's credentials, server URL and this
 * server's id, and keeps it in _config. _PrepareDataForSending relies on that and puts the config
 * into a one-slot queue, which the base class reads from queueReader and sends as its single
 * object.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor;
using System;
using CommonTools.DataQueue;

namespace ConfigStorage.RequestProcessors.Reader
{
	[RequestProcessorRegInfo(NeedSameVersion = true, CanExecuteWhenIncorrectState = false, NeedConfig = false, NeedLicense = true, NeedAuth = true)]
	internal class GetSingleUserConfigRequestProcessor : StreamedRequestProcessor<CommonConfigRequest, CommonConfig>
	{
		private readonly IConfigServiceHost _serverProvidingService;

		private DataQueue<CommonConfig> _queue;

		private bool _workDone;

		private CommonConfig _config;

		protected override bool _WorkDone
		{
			get { return _workDone; }
		}

		public GetSingleUserConfigRequestProcessor(IConfigServiceHost serverProvidingService)
		{
			// Capacity 1 matches MaxSentObjects: exactly one config is ever queued.
			_queue = new DataQueue<CommonConfig>(1);
			_serverProvidingService = serverProvidingService;
			queueReader = _queue;
			MaxSentObjects = 1;
		}

		protected override void _Initialize(CommonConfigRequest request)
		{}

		protected override void _PrepareDataForSending(CommonConfigRequest request)
		{
			_queue.Enqueue(_config);
			// Set only after the config is queued, so _WorkDone never reports completion with an
			// empty queue.
			_workDone = true;
		}

		protected override void _Release()
		{
			_queue = null;
		}

		protected override Exception _ValidateRequestSafe(CommonConfigRequest request)
		{
			try
			{
				// A null result is turned into a returned exception below rather than being sent.
				var config = _serverProvidingService.ConfigStorageService.GetSingleUserConfig(request.AuthInfo, request.ServerUrl, _serverProvidingService.SingleServerConfigReader.TryGetServerId());
				if (config == null)
				{
					return new ConfigStorageException(string.Format("{0}: не удалось получить односерверную конфигурацию", this));
				}

				_config = config;
				// Runs only after a non-null config was obtained.
				ConfigStateTracker.Update(ProcessingStates.Tasks.GetCurrentState());
				return null;
			}
			catch (ConfigStorageCorruptedException)
			{
				throw;
			}
			catch (ServerNotAuthentificatedException)
			{
				throw;
			}
			catch (Exception x)
			{
				return new ConfigStorageException(string.Format("{0}: ошибка при обработке запроса на сервере.", this), x);
			}
		}
	}
}
