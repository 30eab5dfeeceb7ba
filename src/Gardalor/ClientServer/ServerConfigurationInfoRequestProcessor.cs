/*
 * Answers a request for the identity of the server's current configuration with one
 * ServerConfigurationInfo, built from IGeneralConfigParamsReader in _PrepareDataForSending.
 * _WorkDone reads a flag that is set right after the enqueue rather than checking the queue, so
 * the request counts as finished as soon as the item is queued.
 */
using System;
using Gardalor;
using Gardalor.Config;
using CommonTools.DataQueue;

//-----------------------------------------------------------------------------


namespace Gardalor.ClientServer
{
	[RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = true, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	internal class ServerConfigurationInfoRequestProcessor :
		StreamedRequestProcessor<ServerConfigurationInfoRequest, ServerConfigurationInfo>
	{
		private DataQueue<ServerConfigurationInfo> _queue;
		private bool _workDone;
		private readonly IGeneralConfigParamsReader _generalConfigParams;

		public override string ToString()
		{
			return "ServerConfigurationInfoRequestProcessor";
		}

		public ServerConfigurationInfoRequestProcessor(IGeneralConfigParamsReader generalConfigParams)
		{
			_queue = new DataQueue<ServerConfigurationInfo>(1);
			_generalConfigParams = generalConfigParams;
			base.queueReader = _queue;
			MaxSentObjects = 1;
		}	// ServerConfigurationInfoRequestProcessor

		protected override void _Initialize(ServerConfigurationInfoRequest request)
		{
		}	// _Initialize

		protected override void _PrepareDataForSending(ServerConfigurationInfoRequest request)
		{
			// With no configuration the reply is still sent, carrying Guid.Empty for both ids and
			// DateTime.MinValue as the timestamp.
			ServerConfigurationInfo serverConfigurationInfo = _generalConfigParams.ConfigExists
				? new ServerConfigurationInfo(_generalConfigParams.Id,
					_generalConfigParams.RevId,
					_generalConfigParams.TimeStamp)
				: new ServerConfigurationInfo(Guid.Empty,
					Guid.Empty,
					DateTime.MinValue);
			_queue.Enqueue(serverConfigurationInfo);
			_workDone = true;
		}	// PrepareDataForSending

		protected override bool _WorkDone { get { return _workDone; } }

		protected override void _Release()
		{
			_queue = null;
		}	// Release
	}
}
