/*
 * Starts a server revert through the update controller for a validated request. Validation checks
 * the requester directly with the injected authorizator, as superuser or with configure rights,
 * and then requires the controller's update info to report that a revert is possible.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;

namespace Gardalor.ClientServer.ServerUpdate
	{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	public class RunServerRevertRequestProcessor : RequestProcessor<RunServerRevertRequest>
		{
		private readonly IAuthorizator _authorizator;
		private readonly ServerUpdateController _serverUpdateController;

		public RunServerRevertRequestProcessor(IAuthorizator authorizator
												   , ServerUpdateController serverUpdateController)
			{
			_authorizator = authorizator;
			_serverUpdateController = serverUpdateController;
			}

		public override string ToString()
			{
			return "RunServerRevertRequestProcessor";
			}

		protected override void ProcessRequestInternal(RunServerRevertRequest request)
			{
			_serverUpdateController.RunRevert();
			}

		protected override Exception _ValidateRequestSafe(RunServerRevertRequest request)
			{
			// Either right is enough; the superuser check runs first.
			if (_authorizator.AuthenticateSuperUser(request.AuthInfo) ||
				   _authorizator.CanConfigure(request.AuthInfo))
				{
				// Checked only for authorized requests, so unauthorized ones get access denied
				// whatever the state.
				if (!_serverUpdateController.GetServerUpdateInfo().IsRevertPossible)
					return new ServerUpdateStateException("Сервер не был готов к запуску отката");

				return null;
				}

			// Failed authorization runs the anti-flood check, then returns an access denied
			// exception named after this type.
			CheckAntiFloodWhenIncorrectLoginOrPassword();
			return new ServerAccessDeniedException(GetType().Name);
			}
		}
	}
