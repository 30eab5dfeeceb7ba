/*
 * Sends CoreEvent objects to the server from a queue that is drained by a background thread
 * started in the constructor. Callers only enqueue. The thread sends each event as its own
 * request, carrying the current server address, auth info and session id.
 */
namespace Gardalor.Videowall.Videowall
{
	using global::System;
	using global::System.Runtime.CompilerServices;
	using global::System.Threading;
	using global::CommonTools.DataQueue;
	using Gardalor.ClientServer;
	using Gardalor.ClientServer.Videowall;
	using Gardalor.Config;
	using Gardalor.RealTimeFrameProviding;
	using Gardalor.Util;

	internal class SystemEventSender
	{
		private readonly DataQueue<CoreEvent> _eventsForSendingToServer = new DataQueue<CoreEvent>(512);

		public SystemEventSender()
		{
			ThreadUtils.StartThread(() => SendLoop(), "Sending to server SystemEvents");
		}

		public void GenerateSystemEventOnServer(CoreEvent coreEvent)
		{
			_eventsForSendingToServer.Enqueue(coreEvent);
		}

		private void SendLoop()
		{
			try
			{
				while (true)
				{
					// Waits up to 500 ms; a null result is skipped and the loop waits again.
					CoreEvent coreEvent = _eventsForSendingToServer.Dequeue(500);
					if (coreEvent != null)
					{
						ServerConnectionInfo vwStateExchanger = ClientApp.GetServerConnection();
						User currentUser = ClientApp.CurrentUser;

						// An event dequeued while there is no server connection or no user is
						// dropped, not put back in the queue.
						if (vwStateExchanger != null && currentUser != null)
						{
							GenerateSystemEventsRequest generateSevent = new GenerateSystemEventsRequest(vwStateExchanger.GetServerAddress(), currentUser.GetAuthInfo(), new[] { coreEvent });
							generateSevent.UserSessionId = vwStateExchanger.UserSessionId;
							ServerRequestExecutor.Execute(generateSevent);
						}
					}
				}
			}
			catch (Exception x)
			{
				// Any exception ends the loop and the thread, and events enqueued after that stay
				// in the queue unsent.
				ErrorReporter.ReportException(x, "Critical Exception in SendingEventsToServer");
			}
		}
	}
}
