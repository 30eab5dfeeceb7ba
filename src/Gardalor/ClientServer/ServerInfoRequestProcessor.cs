/*
 * Sends one ServerInfoEx describing this server back to the requesting client. The constructor
 * checks its arguments and wires a ServerInfoFiller into a ServerInfoProvider that lives as long
 * as the processor. _PrepareDataForSending asks that provider for info built for the client's
 * host, queues it and sets the done flag.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using CommonTools.DataQueue;

//-----------------------------------------------------------------------------


namespace Gardalor.ClientServer
{
	[RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	internal class ServerInfoRequestProcessor :
		StreamedRequestProcessor<ServerInfoRequest, ServerInfoEx>
	{
		readonly ServerInfoProvider _serverInfoGetter;
		private DataQueue<ServerInfoEx> _queue;
		bool _workDone;

		public override string ToString()
		{
			return "ServerInfoRequestProcessor";
		}

		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public ServerInfoRequestProcessor
			(
				ISingleServerConfigReader serverConfigReader,
				ServerStatusService serverStatusService,
				IpDevicePackInfo ipDevicePackInfo,
				DaemonConnectionInfo platformServicesProvider,
				IServerReserving serverReserving,
				VideoServerProvider videoServerProvider,
				ILicenseParametersReader licenseParametersReader)
		{
			_queue = new DataQueue<ServerInfoEx>(1);

			// Only these four arguments are checked; serverReserving goes to the filler as given.
			if (serverConfigReader == null) throw new ArgumentNullException(nameof(serverConfigReader));
			if (serverStatusService == null) throw new ArgumentNullException(nameof(serverStatusService));
			if (ipDevicePackInfo == null) throw new ArgumentNullException(nameof(ipDevicePackInfo));
			if (platformServicesProvider == null) throw new ArgumentNullException(nameof(platformServicesProvider));

			base.queueReader = _queue;
			MaxSentObjects = 1;

			var infoGetter = new ServerInfoFiller(
				serverConfigReader,
				serverStatusService,
				ipDevicePackInfo,
				platformServicesProvider,
				serverReserving);
			_serverInfoGetter = new ServerInfoProvider(infoGetter);
		}	// ServerInfoRequestProcessor

		protected override void _Initialize(ServerInfoRequest request)
		{
		}	// _Initialize

		protected override void _PrepareDataForSending(ServerInfoRequest request)
		{
			// The info is built from the calling client's host, ClientData.FromHost. _workDone is
			// set after the enqueue, so it stays false if creating the info throws.
			var serverInfo = _serverInfoGetter.CreateServerInfoForClient(ClientData.FromHost);
			_queue.Enqueue(serverInfo);
			_workDone = true;
		}	// PrepareDataForSending

		protected override bool _WorkDone
		{
			get { return _workDone; }
		}

		protected override void _Release()
		{
			_queue = null;
		}	// Release
	}
}
