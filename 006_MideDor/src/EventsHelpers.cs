/*
 * Listens for ONVIF camera events on a background thread and turns motion-detection and
 * alarm-input notifications into .NET events. ListenLoop repeats the same cycle: create a
 * pull-point subscription, point the pull and manager clients at the camera's configured address
 * and port, pull messages until something fails, then clean up and try again after a random pause.
 * Each pulled batch is passed to a detection helper and an IO helper, which call back into the
 * private raisers. SecurityHeaderInspector copies the subscription's reference parameter into
 * every outgoing request and accepts Security headers in replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Events;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifEvents;

internal partial class OnvifEventListener : OnvifDeviceBase, IDisposable
{
    /// <summary>
    /// Volatile because the listener thread writes it and other threads read it through
    /// ConnectionStatus.
    /// </summary>
    volatile ConnectionStatus _connectionStatus;

    readonly string _eventNotificationTimeout;
    readonly bool _needResetMotionDetectionStateByTimeout;

    PullPointSubscriptionClient _pull;
    SubscriptionManagerClient _manager;

    Thread _eventsThread;

    public ConnectionStatus ConnectionStatus { get { return _connectionStatus; } private set { _connectionStatus = value; } }
    public event EventHandler DetectionUpdated;
    public event EventHandler<Basic.Utils.Events.EventArg<System.Windows.Rect[]>> MotionRegionsChanged;
    public event EventHandler<MotionEventArgs> AlarmInputChanged;

    public OnvifEventListener(StreamProviderSettings settings)
        :base(settings.ConnectionParameters, settings.SubStreamsParameters, settings.IsAlternativeStream, settings.IsUsingOnlyExternalPort)
    {
        _needResetMotionDetectionStateByTimeout = settings.NeedResetMotionDetectionStateByTimeout;
        _eventNotificationTimeout = settings.EventNotificationTimeout;
    }

    public void StartListening()
    {
        var port = CameraNetworkInfo.GetNetworkPortFromAddress(ConParams, 80);
        string threadName = string.Format("OnvifEventsThread_{0}:{1}", ConParams.Address, port);
        // The thread name includes the camera address and port, so each listener thread can be
        // told apart in traces.
        _eventsThread = ThreadFactory.New(threadName, ListenLoop);
        _eventsThread.Start();
    }

    public void Dispose()
    {
        // The handlers are cleared before the thread is stopped, so any raise that runs after this
        // point finds null and notifies no one.
        MotionRegionsChanged = null;
        DetectionUpdated = null;
        AlarmInputChanged = null;
        StopEventThread();
       
    }

    public void ListenLoop()
    {
        try
        {
            // Never exits on its own; the thread ends only when StopEventThread stops it. A failed
            // subscribe sets Failure, but GetEvents catches its own pull errors and returns
            // normally, so a broken pull loop leaves the status at Connected while the loop
            // resubscribes.
            while (true)
            {
                try
                {
                    SubscribeToEvents();
                    ConnectionStatus = ConnectionStatus.Connected;
                    GetEvents();
                }
                catch (Exception ex)
                {
                    ConnectionStatus = ConnectionStatus.Failure;
                    Logger.Trace(ex, "Ошибка при получении событий", "{D90C760E-A792-4BE6-8036-4B051CAD4D0B}");
                }

                // The random 500–1000 pause stops the loop from retrying a failing camera with no
                // break.
                Thread.Sleep(RandomDelay.Next(500, 1000));
            }
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Ошибка в потоке получения событий", "{293BD1BA-7905-46EA-BAE3-C0246CEA0356}");
        }
    }

    void SubscribeToEvents()
    {
        // Invoker.ExecuteAction takes a delegate that has no return value, so the response is
        // carried back through this context object.
        var context = new SubscriptionContext();
        InitializeClientFactory();
        context.Response = null;
        if (!Invoker.ExecuteAction(context.CreateSubscription))
            throw new OnvifException("Не удалось подписаться на события");
        string origSubRefAddress = context.Response.SubscriptionReference.Address.Value;

        // The camera may report an address that cannot be reached from here, so the host and port
        // are swapped for the configured ones before any client is built.
        var newAddress = ReplaceUriIpAddressAndPort(origSubRefAddress, ConParams);
        Logger.SilentTrace(string.Format("Got ONVIF events address {0}. Changed to {1}", origSubRefAddress, newAddress));
        _pull = ClientFactory.CreatePullPointClient(newAddress);
        _manager = ClientFactory.CreateSubscriptionManagerClient(newAddress);

        if (context.Response.SubscriptionReference.ReferenceParameters == null)
            return;
        var any = context.Response.SubscriptionReference.ReferenceParameters.Any;
        if (any == null || any.Length == 0)
            return;
        // Only the first reference parameter is used. It goes to both clients, so every later pull
        // and unsubscribe request carries it as an extra header.
        var element = any[0];
        var resVal = element.InnerText;

        var secHeader = new SecHeader(element.LocalName, element.NamespaceURI, resVal);
        
        _pull.Endpoint.Behaviors.Find<SecurityHeaderBehavior>().Inspector.ExtraHeaders.Add(secHeader);
        _manager.Endpoint.Behaviors.Find<SecurityHeaderBehavior>().Inspector.ExtraHeaders.Add(secHeader);
    }

    /// <summary>
    /// Подменяем адрес через который доступен проигрыватель RTSP, на адрес устройства для установки видеоканала
    /// </summary>
    /// <param name="subscriptionReferenceUri">URI полученный из ONVIF события</param>
    /// <param name="conParams"></param>
    /// <returns>Меняем IP-адрес и порт, заменный в соответствии с параметрами подключения</returns>
    internal static string ReplaceUriIpAddressAndPort(string subscriptionReferenceUri, ConnectionParameters conParams)
    {
        int httpIndex = subscriptionReferenceUri.IndexOf("http://", StringComparison.InvariantCultureIgnoreCase);
        int startIndex = httpIndex == -1 ? 0 : (httpIndex + "http://".Length);
        var tmp = subscriptionReferenceUri.Substring(startIndex);

        var uriPort = NetworkAddressHelper.GetAddressPart(tmp, AddressPart.Port, null);
        var uriAddress = NetworkAddressHelper.GetAddressPart(tmp, AddressPart.Ip, null);
        var ipWithPort = uriPort == null ? uriAddress : string.Format("{0}:{1}", uriAddress, uriPort);

        int extAtpPort = CameraNetworkInfo.GetExternalNetworkPort(conParams, ExternalPortCatalog.HttpPort);
        var origIPAddress = CameraNetworkInfo.GetIpAddress(conParams);
        var ipWithNewPort = string.Format("{0}:{1}", origIPAddress, extAtpPort);
        subscriptionReferenceUri = subscriptionReferenceUri.Replace(ipWithPort, ipWithNewPort);
        return subscriptionReferenceUri;
    }

    void GetEvents()
    {
        try
        {
            var ioHelper = new OnvifIOHelper(OnAlarmInStateChanged);
            var detHelper = new OnvifDetectionHelper(ConParams, OnDetectionData, OnDetectionUpdated, _needResetMotionDetectionStateByTimeout);
            detHelper.Initialize();

            // Asks for at most 10 messages per pull and uses the configured notification timeout.
            var maxEventsRequest = new PullMessagesRequest(_eventNotificationTimeout, 10, null);

            var pacer = new FramePacer(250);

            while (true)
            {
                PullMessagesResponseMessage res = _pull.PullMessages(maxEventsRequest);
                // Messages with no payload or no topic are dropped, and the same filtered list
                // goes to both helpers.
                var list = res.NotificationMessage.Where(m => m.Message != null && m.Topic != null).ToList();

                detHelper.ProcessDetectionData(list);
                ioHelper.ProcessAlarmInData(list);

                pacer.Wait();
            }
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Catched in listen thread");
        }
        finally
        {
            // A faulted channel cannot be closed gracefully, so it is aborted instead.
            if (_pull.State == CommunicationState.Faulted)
                _pull.Abort();
            else
                _pull.Close();
            // The nested finally makes sure the manager is closed even when Unsubscribe throws.
            // That exception then reaches ListenLoop, which sets the status to Failure.
            try
            {
                _manager.Unsubscribe(new UnsubscribeRequest(new Unsubscribe()));
            }
            finally
            {
                _manager.Close();
            }
        }
    }

    void StopEventThread()
    {
        if (_eventsThread != null)
            ThreadHelper.Stop(_eventsThread);
        _eventsThread = null;
    }

    void OnDetectionData(System.Windows.Rect[] rects)
    {
        // Copying the delegate to a local avoids a race between the null check and the call if a
        // handler is removed on another thread.
        var det = MotionRegionsChanged;
        if (det != null)
            det(this, new Basic.Utils.Events.EventArg<System.Windows.Rect[]>(rects));
    }

    internal void OnDetectionUpdated()
    {
        var det = DetectionUpdated;
        if (det != null)
            det(this, EventArgs.Empty);
    }
    
    void OnAlarmInStateChanged(int num, int state)
    {
        var changedEvent = AlarmInputChanged;
        if (changedEvent != null)
            changedEvent(this, new MotionEventArgs(num, state));
    }

    private sealed class SubscriptionContext
    {
        public CreatePullPointSubscriptionResponse Response;

        internal void CreateSubscription(OnvifClientFactory factory)
        {
            using (EventPortTypeClient client = factory.CreateEventClient())
            {
                // "PT600S" is an ISO 8601 duration of 600 seconds. The event client is disposed
                // once the response has been read.
                var parameters = new CreatePullPointSubscriptionRequest(null, "PT600S", null, null);
                Response = client.CreatePullPointSubscription(parameters);
            }
        }
    }
}

public class SecurityHeaderInspector : IClientMessageInspector
{
    const string SecextUrl = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

    /// <summary> Список заголовков </summary>
    public List<MessageHeader> ExtraHeaders { get; set; }

    public SecurityHeaderInspector(params MessageHeader[] headers)
    {
        ExtraHeaders = new List<MessageHeader>();
        if (headers != null)
            ExtraHeaders.AddRange(headers);
    }

    public object BeforeSendRequest(ref Message request, IClientChannel channel)
    {
        // Walking backwards and inserting each header at index 0 keeps the list order at the
        // front. With [A, B], B is inserted first and then A, giving A, B followed by the existing
        // headers.
        for (int i = ExtraHeaders.Count - 1; i >= 0; --i)
            request.Headers.Insert(0, ExtraHeaders[i]);

        return request;
    }

    public void AfterReceiveReply(ref Message reply, object correlationState)
    {
        // Security headers in replies are marked as understood, so WCF does not reject them as
        // unhandled must-understand headers. This is skipped on Unix platforms.
        if (Environment.OSVersion.Platform != PlatformID.Unix)
        {
            foreach (var header in reply.Headers)
                if (header.Name == "Security" && header.Namespace.Contains(SecextUrl))
                    reply.Headers.UnderstoodHeaders.Add(header);
        }
    }
}
