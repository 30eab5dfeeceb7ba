/*
 * Runs a worker thread that subscribes to a camera's ONVIF events through a pull-point
 * subscription, pulls notification batches and passes them to detection and alarm-input helpers,
 * which call back into this class to raise its events. Each failure is logged and marks the status
 * as Failure. After every session ends, the loop waits briefly and subscribes again until the
 * thread is cancelled. The two WCF clients are created by CreateAndSubscribeOnvifInfo and then
 * used and closed by ListenOnvifFacts, both on the same worker thread. Dispose detaches the
 * handlers and stops that thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Basic.Utils.Events;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifEvents;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.RealTimeFrameProviding;

internal partial class OnvifClient2 : OnvifCameraBase, IDisposable
{
    /// <summary>
    /// It is volatile because the worker thread writes it while other threads read
    /// ConnectionStatus.
    /// </summary>
    private volatile ConnectionStatus _connectionStatus;

    public event EventHandler DetectionRaised;
    public event EventHandler<EventArg<Rect[]>> MotionDetected;
    public event EventHandler<PairEventArgs> AlarmInputChanged;

    public ConnectionStatus ConnectionStatus
    {
        get => _connectionStatus;
        private set => _connectionStatus = value;
    }

    /// <summary>
    /// This string is passed as the timeout of every PullMessages request.
    /// </summary>
    private readonly string _pullMessagesTimeout;
    private readonly bool _resetMotionStateOnTimeout;

    private PullPointSubscriptionClient _eventsClient;
    private SubscriptionManagerClient _subscriptionManagerClient;
    private WorkerThread _onvifEventsThreadRunner;

    public OnvifClient2(StreamProviderBase3 runParams)
        : base(runParams.ConnectionParameters, runParams.SubStreamsParameters, runParams.IsAlternativeStream,
            runParams.IsUsingOnlyExternalPort)
    {
        _resetMotionStateOnTimeout = runParams.ResetMotionStateOnTimeout;
        _pullMessagesTimeout = runParams.EventNotificationTimeout;
    }

    public void RunListenOnvifFacts()
    {
        var externalPort = ConnectionParametersExtensions.GetNetworkPortFromAddress(ConParams, 80);
        // The address and port are used here only in the thread's name.
        var threadName = $"OnvifEventsThread_{ConParams.Address}:{externalPort}";
        _onvifEventsThreadRunner = WorkerThread.Start(ListenLoop, threadName);
    }

    public void Dispose()
    {
        // Once these fields are null, the null-conditional Invoke calls do nothing, so no handler
        // is reached while the thread is stopping.
        MotionDetected = null;
        DetectionRaised = null;
        AlarmInputChanged = null;
        DisposeThread();
    }

    public void ListenLoop(WorkerContext runInfo)
    {
        try
        {
            var cancellationToken = runInfo.Token;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Connected is set only after the subscription succeeds. ListenOnvifFacts then
                    // blocks until cancellation or a pull error.
                    CreateAndSubscribeOnvifInfo();
                    ConnectionStatus = ConnectionStatus.Connected;
                    ListenOnvifFacts(cancellationToken);
                }
                catch (Exception e)
                {
                    // This is reached by subscription failures and by exceptions from Unsubscribe
                    // or Close in ListenOnvifFacts's finally block. Pull errors are caught inside
                    // that method, so in that case the status stays Connected.
                    ConnectionStatus = ConnectionStatus.Failure;
                    ErrorLogger.LogError(e, "Ошибка при получении событий");
                }

                // The random 500 to 1000 ms pause runs after every session, whether it failed or
                // not, before the next subscription attempt.
                Thread.Sleep(RandomSource.NextRandom(500, 1000));
            }
        }
        catch (Exception e)
        {
            // An exception that gets here ends the loop, and the worker stops listening for good.
            ErrorLogger.LogError(e, "Ошибка в потоке получения событий");
        }
    }

    private void CreateAndSubscribeOnvifInfo()
    {
        LoadCapabilities();
        CreatePullPointSubscriptionResponse subscriptionResult = null;
        // ExecuteWithRetry reports failure by returning false; on success, subscriptionResult has
        // been set inside the lambda.
        if (!RequestExecutor.ExecuteWithRetry(context =>
            {
                using (var eventClient = context.CreateEventClient())
                {
                    // PT600S is an ISO 8601 duration of 600 seconds, requested as the
                    // subscription's initial termination time.
                    var request = new CreatePullPointSubscriptionRequest(null, "PT600S", null, null);
                    subscriptionResult = eventClient.CreatePullPointSubscription(request);
                }
            }))
        {
            throw new OnvifException("Не удалось подписаться на события");
        }

        var subscriptionReferenceUri = subscriptionResult.SubscriptionReference.Address.Value;
        // The host and port in the address the camera returned are replaced with the configured IP
        // and ONVIF port, so pulls go to the same endpoint the client is configured for.
        var newSubRefUri = ReplaceUriIpAddressAndPort(subscriptionReferenceUri, ConParams, UsingOnlyExternalPort);
        Logger.WriteInfo($"Got ONVIF events address {subscriptionReferenceUri}. Changed to {newSubRefUri}");

        // Creating PullPointSubscriptionClient
        _eventsClient = ClientFactory.CreatePullPointClient(newSubRefUri);

        // Creating SubscriptionManagerClient
        _subscriptionManagerClient = ClientFactory.CreateSubscriptionManagerClient(newSubRefUri);

        // Without reference parameters, both clients are used with no extra header.
        var refParams = subscriptionResult.SubscriptionReference.ReferenceParameters;
        if (refParams?.Any == null || refParams.Any.Length == 0)
        {
            return;
        }

        // Only the first reference parameter is copied. It is re-sent as a SOAP header with the
        // same local name, namespace and text on both clients, as WS-Addressing requires, so pull
        // and unsubscribe requests both carry it.
        var refParam = refParams.Any[0];
        var val = refParam.InnerText;
        var msgHeader = MessageHeader.CreateHeader(refParam.LocalName, refParam.NamespaceURI, val);
        AddHeaderToClientEndpoint(_eventsClient.Endpoint, msgHeader);
        AddHeaderToClientEndpoint(_subscriptionManagerClient.Endpoint, msgHeader);
    }

    internal static string ReplaceUriIpAddressAndPort(
        string subscriptionReferenceUri,
        ConnectionParameters conParams,
        bool isUsingOnlyExternalPort = false)
    {
        // Check http protocol has passed in url or not
        const string httpProtocol = "http://";
        var pos = subscriptionReferenceUri.IndexOf(httpProtocol, StringComparison.InvariantCultureIgnoreCase);
        var pos1 = pos == -1 ? 0 : pos + httpProtocol.Length;
        var str = subscriptionReferenceUri.Substring(pos1);
        var host = AddressParser.GetAddressPart(str, AddressPart.Port, null);
        var extAddr = AddressParser.GetAddressPart(str, AddressPart.Host, null);
        var extAddrWithPort = host == null ? extAddr : $"{extAddr}:{host}";

        var incomeOnvifPort = OnvifCameraBase.GetOnvifPort(conParams, isUsingOnlyExternalPort);
        var ipAddress = ConnectionParametersExtensions.GetIpAddress(conParams);
        var newHost = $"{ipAddress}:{incomeOnvifPort}";
        subscriptionReferenceUri = subscriptionReferenceUri.Replace(extAddrWithPort, newHost);
        return subscriptionReferenceUri;
    }


    private static void AddHeaderToClientEndpoint(ServiceEndpoint endpoint, MessageHeader msgHeader)
    {
        // Only the first SecurityHeaderBehavior is used. If the endpoint has none, the header is
        // not added, and nothing reports it.
        var proxCtx = ServiceEndpointExtensions.GetBehaviours(endpoint).OfType<SecurityHeaderBehavior>().FirstOrDefault();
        proxCtx?.Inspector.Headers.Add(msgHeader);
    }

    /// <summary>
    /// Эта функция бесконечно слушает события видеокамер
    /// </summary>
    private void ListenOnvifFacts(CancellationToken cancellationToken)
    {
        try
        {
            var ioHelper = new OnvifIOHelper(OnIO);
            // The callbacks connect the helpers to this class's events: motion rectangles go to
            // MotionDetected, detections to DetectionRaised, and alarm inputs (through OnIO) to
            // AlarmInputChanged.
            var detHelper = new OnvifDetectionHelper(
                ConParams, ReportRecognitionData, OnDetectionRaised, _resetMotionStateOnTimeout);


            detHelper.Initialize();

            // Each pull asks for at most 10 messages.
            var maxCount = 10;
            XmlElement[] usedNotificationMessageChilds = null;
            var pullMessage = new PullMessagesRequest(_pullMessagesTimeout, maxCount, usedNotificationMessageChilds);
            var pacer = new FramePacer2(250);
            while (!cancellationToken.IsCancellationRequested)
            {
                PullMessagesResponse pullMessagesResponse = _eventsClient.PullMessages(pullMessage);
                // Messages without a Message or a Topic are dropped, and both helpers then get the
                // same filtered list, detection first.
                var data = pullMessagesResponse.NotificationMessage.Where(
                    m => m.Message != null && m.Topic != null).ToList();
                
                detHelper.ProcessDetectionData(data);
                ioHelper.ProcessAlarmInData(data);

                pacer.WaitIfNeeded();
            }
            
        }
        catch (Exception e)
        {
            // Logging here and returning normally means a pull error skips ListenLoop's Failure
            // status; the loop just waits and subscribes again.
            ErrorLogger.LogError(e, "Catched in listen thread");
        }
        finally
        {
            // Cleanup runs on both cancellation and error. It is wrapped in try/finally so the
            // manager client is closed even if Unsubscribe throws. That exception then reaches
            // ListenLoop. A faulted pull client is aborted, since closing it would throw, and so is one
            // whose close throws.
            if (_eventsClient.State == System.ServiceModel.CommunicationState.Faulted)
                _eventsClient.Abort();
            else
            {
                try
                {
                    _eventsClient.Close();
                }
                catch (Exception)
                {
                    _eventsClient.Abort();
                }
            }
            try
            {
                _subscriptionManagerClient.Unsubscribe(new UnsubscribeRequest(new Unsubscribe()));
            }
            finally
            {
                _subscriptionManagerClient.Close();
            }
        }
    }

    /// <summary>
    /// Остановка обработки событий.
    /// </summary>
    private void DisposeThread()
    {
        // Setting the field to null makes a second Dispose a no-op.
        _onvifEventsThreadRunner?.Stop();
        _onvifEventsThreadRunner = null;
    }

    private void ReportRecognitionData(Rect[] rects)
    {
        var args = new EventArg<Rect[]>(rects);
        MotionDetected?.Invoke(this, args);
    }

    internal void OnDetectionRaised()
    {
        DetectionRaised?.Invoke(this, EventArgs.Empty);
    }

    private void OnIO(int number, int state)
    {
        var args = new PairEventArgs(number, state);
        AlarmInputChanged?.Invoke(this, args);
    }
}
