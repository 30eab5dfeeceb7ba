/*
 * Forwards core events to every known server in the background. Callers only enqueue. A thread
 * started in the constructor dequeues each event and launches one long-running task per server
 * URL, which sends the event with the current user's credentials and session id.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

internal class SystemEventForwarder
{
    private readonly IServerUrlRegistry _serverUrlRegistry;
    /// <summary>
    /// Sits between callers and the sending thread, so GenerateSystemEventOnServer never waits on
    /// network requests.
    /// </summary>
    private readonly DataQueue<CoreEvent> _eventsForSendingToServer = new DataQueue<CoreEvent>(0x200, false, false);

    public SystemEventForwarder(IServerUrlRegistry serverUrlRegistry)
    {
        this._serverUrlRegistry = serverUrlRegistry;
        Gardalor.Util.ThreadWrapper.Run(new Gardalor.Util.ThreadWorkFunc(this.SendingEventsToServer), "Sending to server SystemEvents");
    }

    public void GenerateSystemEventOnServer(CoreEvent coreEvent)
    {
        this._eventsForSendingToServer.Enqueue(coreEvent);
    }

    private void SendingEventsToServer(Gardalor.Util.ThreadArgs threadArgs)
    {
        try
        {
            while (threadArgs.IsNotCanceled)
            {
                // Dequeue is called with 500; a null result is skipped so the loop goes back to
                // the cancellation check.
                CoreEvent ev = this._eventsForSendingToServer.Dequeue(500);
                if (ev != null)
                {
                    List<ServerUrls> list = this._serverUrlRegistry.GetServerUrls();
                    ClientInitArgs userSession = NetworkProtocolProvider.GetClientInitArgs();
                    Gardalor.Config.User currentUser = NetworkProtocolProvider.CurrentUser;
                    // With no client session or no current user, the event is dropped and not
                    // requeued.
                    if ((userSession != null) && (currentUser != null))
                    {
                        foreach (ServerUrls serverUrl in list)
                        {
                            // Each server gets its own task, so a slow or failing server does not
                            // hold up the others; the lambda captures the per-iteration loop
                            // variable.
                            Gardalor.Util.TaskUtility.TaskLauncher.RunLongRunningTaskAsync(new Action(() => SendSystemEventRequest(serverUrl, currentUser, userSession, ev)), "Critical Exception in SendingEventsToServer");
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // An exception outside the per-server tasks ends the loop, so no events are sent after
            // this is logged.
            ErrorLogger.ReportException(exception, "Critical Exception in SendingEventsToServer");
        }
    }

    private static void SendSystemEventRequest(ServerUrls serverUrl, Gardalor.Config.User currentUser, ClientInitArgs userSession, CoreEvent ev)
    {
        // Each request carries exactly one event, and the session id is set on the request after
        // it is built.
        GenerateSystemEventsRequest commandRequest = new GenerateSystemEventsRequest(serverUrl, currentUser.GetAuthInfo(), new CoreEvent[] { ev });
        commandRequest.UserSessionId = userSession.UserSessionId;
        CommandServerFacade.ExecuteCommand(commandRequest);
    }
}
