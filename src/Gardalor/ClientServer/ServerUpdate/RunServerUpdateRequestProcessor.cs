/*
 * Launches an update packet already received by the server. Validation requires superuser or
 * configure rights and the controller state ServerRecieved, which the push processor sets when a
 * receive finishes. Processing first stops the watchdog session, waiting up to 30 seconds, then
 * runs the update. If the update throws, a background task restarts the watchdog and the exception
 * is rethrown; after a successful update the watchdog stays stopped.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;

namespace Gardalor.ClientServer.ServerUpdate
	{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	public class RunServerUpdateRequestProcessor : RequestProcessor<RunServerUpdateRequest>
		{
		private readonly IAuthorizator _authorizator;
		private readonly ServerUpdateController _serverUpdateController;
		private readonly IUserSessionService _watchdogService;

		// Constructors
		public RunServerUpdateRequestProcessor(IAuthorizator authorizator
											   , ServerUpdateController serverUpdateController
											   , IUserSessionService watchdogService)
			{
				_authorizator = authorizator;
				_serverUpdateController = serverUpdateController;
				_watchdogService = watchdogService;
			}

		// Methods
		public override string ToString()
			{
			return "RunServerUpdateRequestProcessor";
			}

		protected override void ProcessRequestInternal(RunServerUpdateRequest request)
			{
			// Stop failures and timeouts are logged inside, so the update still proceeds.
			StopWatchdog();
			try
				{
				_serverUpdateController.RunUpdate();
				}
			catch (System.Exception)
				{
				// The restart is not awaited, so the rethrow is not held up by it.
				StartWatchdogTask();
				// Rethrows with the original stack trace.
				throw;
				}
			}

		private void StopWatchdog()
			{
			try
				{
				int timeout = 30000; // 30 секунд ждем останова часов
				// Wait returns false on timeout, which is ignored; a faulted stop throws here and
				// is logged below.
				_watchdogService.StopSessionAsync().Wait(timeout);
				}
			catch (System.Exception ex)
				{
				LoggerFactory.GetLogger("Watchdog").LogException(ex, string.Format("Error occurred while stop watchdog before update server in {0}", ToString()));
				}
			}

		private void StartWatchdogTask()
			{
			// Nobody awaits this task, so its errors are caught and logged inside.
			System.Threading.Tasks.Task.Run(async () =>
				{
					try
						{
							await _watchdogService.StartSessionAsync();
						}
					catch (Exception ex)
						{
						LoggerFactory.GetLogger("Watchdog").LogException(ex, string.Format("Error occurred while start watchdog after update server in {0}", ToString()));
						}
				});
			
			}

		protected override Exception _ValidateRequestSafe(RunServerUpdateRequest request)
			{
			if (_authorizator.AuthenticateSuperUser(request.AuthInfo) ||
				   _authorizator.CanConfigure(request.AuthInfo))
				{
				// Any state other than ServerRecieved, including a receive still in progress, is
				// rejected.
				if (_serverUpdateController.GetState() != ServerUpdateStates.ServerRecieved)
					return new ServerUpdateStateException("Сервер не был готов к запуску пакета обновления сервера");

				return null;
				}

			// Failed authorization runs the anti-flood check before the access denied result.
			CheckAntiFloodWhenIncorrectLoginOrPassword();
			return new ServerAccessDeniedException(GetType().Name);
			}
		}
	}
