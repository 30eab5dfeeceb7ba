/*
 * Answers a single status request. _PrepareDataForSending builds one ServerIsAvailableInfo from
 * ServerContext and queues it for the base streaming class to send, then sets _workDone so
 * _WorkDone reports completion. _Initialize does nothing, and _Release drops the queue.
 */
using Gardalor;
using CommonTools.DataQueue;

//-----------------------------------------------------------------------------


namespace Gardalor.ClientServer
{
	/// <summary>
	/// Reports whether the server is active and whether frame saving has failed, even in an
	/// incorrect state.
	/// </summary>
	[RequestProcessorRegInfo(NeedAuth = false, NeedConfig = true, NeedLicense = true, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	internal class ServerIsAvailableRequestProcessor :
		StreamedRequestProcessor<ServerIsAvailableRequest, ServerIsAvailableInfo>
	{
		private DataQueue<ServerIsAvailableInfo> _queue;
		private bool _workDone;

		public override string ToString()
		{
			return "ServerIsAvailableRequestProcessor";
		}

		public ServerIsAvailableRequestProcessor()
		{
			// A capacity of one matches MaxSentObjects, since only one info object is ever queued.
			_queue = new DataQueue<ServerIsAvailableInfo>(1);
			MaxSentObjects = 1;
			base.queueReader = _queue;
		}	// ServerIsAvailableRequestProcessor

		protected override void _Initialize(ServerIsAvailableRequest request)
		{
		}	// _Initialize

		protected override void _PrepareDataForSending(ServerIsAvailableRequest request)
		{
			// IsActive is true only in the Started state.
			var serverIsAvailableInfo = new ServerIsAvailableInfo
			{
				ServerId = ServerContext.GetServerId() ,
				IsActive = ServerContext.GetState() == ServerStates.Started,
				IsApplyingSingleServerConfig = ServerContext.IsApplyingSingleServerConfig(),
			};

			var videoServer = ServerContext.GetArchiveReader();
			// Without an archive reader, IsErrorInFramesSaving keeps its default value instead of
			// being queried.
			if (videoServer != null)
			{
				serverIsAvailableInfo.IsErrorInFramesSaving = videoServer.HasErrorInFramesSaving();
			}

			_queue.Enqueue(serverIsAvailableInfo);
			// Set after enqueueing, so completion follows the queued object.
			_workDone = true;
		}	// PrepareDataForSending

		protected override bool _WorkDone { get { return _workDone; } }

		protected override void _Release()
		{
			_queue = null;
		}	// Release
	}
}
