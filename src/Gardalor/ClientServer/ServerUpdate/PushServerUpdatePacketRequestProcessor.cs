/*
 * Receives a server update packet as a file push into the update controller's packet directory.
 * The controller's state follows the transfer: Recieving at the start, ServerRecieved on finish,
 * and ServerIsUpToDate on cancel or abort. Before a receive starts, any existing packet directory
 * is deleted with its contents, so files from an earlier push are not kept. Requests are refused
 * while the controller is in the New or Upgrading state.
 */
using System;
using System.IO;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;

namespace Gardalor.ClientServer.ServerUpdate
	{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	public sealed class PushServerUpdatePacketRequestProcessor : PushFileRequestProcessor<PushServerUpdatePacketRequest>
		{
		private readonly ServerUpdateController _serverUpdateController;

		/// <summary>
		/// Read once from the controller at construction.
		/// </summary>
		protected override string TargetDirectoryPath { get; }

		// Constructors
		public PushServerUpdatePacketRequestProcessor(IAuthorizator authorizator, ServerUpdateController serverUpdateController, PlatformServicesProvider platformServicesProvider)
			: base(authorizator, platformServicesProvider)
		{
				WaitNextPacketTimeoutMs = 15000;
				_serverUpdateController = serverUpdateController;
				// The path must be available from the controller when the processor is created.
				TargetDirectoryPath = serverUpdateController.GetUpdatePacketDirectoryPath();
			}

		// Methods
		public override string ToString()
			{
			return "PushServerUpdatePacketRequestProcessor";
			}

		protected override void BeforeReceiveStarted()
			{
			// The state changes before the old directory is deleted.
			_serverUpdateController.SetState(ServerUpdateStates.Recieving);
			if (System.IO.Directory.Exists(TargetDirectoryPath))
				System.IO.Directory.Delete(TargetDirectoryPath, true);
			}

		protected override void AfterReceiveFinished()
			{
			_serverUpdateController.SetState(ServerUpdateStates.ServerRecieved);
			}

		protected override void AfterReceiveCancelled()
			{
			// A cancelled receive leaves the controller reporting no pending update.
			_serverUpdateController.SetState(ServerUpdateStates.ServerIsUpToDate);
			}

		protected override void AfterReceiveAborted()
			{
			// An aborted receive is treated the same as a cancelled one.
			_serverUpdateController.SetState(ServerUpdateStates.ServerIsUpToDate);
			}

		protected override System.Exception _ValidateRequestSafe(PushServerUpdatePacketRequest request)
			{
			// Base validation runs first; the state check applies only to requests that pass it.
			Exception authenticationException = base._ValidateRequestSafe(request);

			if (authenticationException != null) return authenticationException;

			if (_serverUpdateController.GetState() == ServerUpdateStates.New || _serverUpdateController.GetState() == ServerUpdateStates.Upgrading)
				return new ServerUpdateStateException("Сервер не был готов к скачиванию пакета обновления сервера");

			return null;
			}
		}
	}
