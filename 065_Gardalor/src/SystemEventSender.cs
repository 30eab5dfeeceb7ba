/*
 * Forwards core events to the server on its own background thread, so callers only enqueue. The
 * constructor starts that thread. For each dequeued event, the loop builds a request from the
 * current client init args and user and sends that event alone in the request.
 */
using System;
using CommonTools.DataQueue;

internal class SystemEventSender
{
    private readonly DataQueue<Gardalor.RealTimeFrameProviding.CoreEvent> _eventsForSendingToServer =
        new DataQueue<Gardalor.RealTimeFrameProviding.CoreEvent>(512, false, false);

    public SystemEventSender()
    {
        var thread = new System.Threading.Thread(SendEventsLoop, SecurityConfig.GetThreadStackSize())
            {
                Name = "Sending to server SystemEvents", 
                IsBackground = true
            };
        thread.Start();             
    }

    public void GenerateSystemEventOnServer(Gardalor.RealTimeFrameProviding.CoreEvent coreEvent)
    {
        _eventsForSendingToServer.Enqueue(coreEvent);
    }

    private void SendEventsLoop()
    {
        try
        {
            while (true)
            {
                // A null result means no event was taken within the wait, and the loop simply
                // waits again.
                var coreEvent = _eventsForSendingToServer.Dequeue(500);

                if (coreEvent == null)
                    continue;

                var us = Gardalor.ClientServer.NetworkProtocolProvider.GetClientInitArgs();
                Gardalor.Config.User currentUser = Gardalor.ClientServer.NetworkProtocolProvider.CurrentUser;

                // Without init args or a current user, the dequeued event is dropped, not put
                // back.
                if (us == null || currentUser == null)
                    continue;

                var requestToServer = new Gardalor.ClientServer.GenerateSystemEventsRequest(new Gardalor.ClientServer.ServerUrls(us.GetServerUrl()),
                                                                                          currentUser.GetAuthInfo(),
                                                                                          new[] { coreEvent })
                    { UserSessionId = us.UserSessionId };

                // Requests are sent one after another on this thread, so a slow server call delays
                // every queued event behind it.
                Gardalor.ClientServer.CommandRequestExecutor.Execute(requestToServer);
            }
        }
        catch (Exception e)
        {
            ErrorLogger.LogException(e, "Critical Exception in SendingEventsToServer");
        }
    }
}
