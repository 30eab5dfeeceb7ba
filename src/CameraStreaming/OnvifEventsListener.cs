/*
 * Keeps an ONVIF pull-point event subscription running on a background worker and turns the pulled
 * notifications into motion-region, state and digital-input events. Start launches ListenEvents on
 * a named thread. Each pass subscribes, rewrites the returned subscription address to this
 * connection's device address and HTTP port, and attaches any reference-parameter header to both
 * clients. It then pulls messages until cancellation or an error. DetectionProcessor and
 * DigitalInputEventSource receive each filtered batch and call back into the Raise methods, which
 * fire the public events. After each pass the worker waits a random 500–1000 ms and subscribes
 * again, while Dispose detaches all handlers and stops the worker.
 */
using Gardalor.IpDevices.Debug;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Runtime;
using Basic.Utils.Network;
using Basic.Utils.Time;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows;
using System.Xml;

namespace CameraStreaming
{
    internal class OnvifEventsListener : OnvifDeviceConnectionBase, IDisposable
    {
        /// <summary>
        /// Volatile because ListenEvents writes it on the worker thread while other threads read
        /// ConnectionStatus.
        /// </summary>
        private volatile ConnectionStatus connectionStatus;
        #region 

        /// <summary>
        /// Passed unchanged as the timeout of the PullMessagesRequest built in ReceiveEvents.
        /// </summary>
        private readonly string pullTimeout;
        /// <summary>
        /// Forwarded to the DetectionProcessor that ReceiveEvents creates for each subscription.
        /// </summary>
        private readonly bool useDetectionRegions;

        #endregion

        public OnvifEventsListener(StreamRequestOptions options) : base(
            options.ConnectionParameters, options.SubStreams, options.UseAlternativeProfile, options.SkipPortLookup)
        {
            useDetectionRegions = options.UseDetectionRegions;
            pullTimeout = options.PullTimeout;
        }

        #region 

        /// <summary>
        /// Both clients are replaced on every successful Subscribe and closed in ReceiveEvents'
        /// finally block, so they always refer to the latest subscription address.
        /// </summary>
        private PullPointService pullPointClient;
        private SubscriptionManagerService subscriptionManagerClient;
        private StreamHelpers.ThreadHelper eventsThread;

        public void Start()
        {
            // The port only labels the thread name, and 80 is the default handed to GetPort.
            var port = StreamHelpers.ConnectionInfoProvider.GetPort(connectionParameters, 80);
            var threadName = $"OnvifEventsThread_{connectionParameters.Address}:{port}";
            eventsThread = StreamHelpers.ThreadHelper.StartWorker(
                new StreamHelpers.WorkerStart(ListenEvents), threadName);
        }

        #endregion

        #region Events 

        private event EventHandler stateChanged;

        public event EventHandler StateChanged
        {
            // Lock-free add: combines the handler with a snapshot and publishes it with
            // CompareExchange, retrying with the newer value whenever another thread changed the
            // field in between, so concurrent subscriptions are not lost.
            add
            {
                EventHandler current = stateChanged;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref stateChanged, combined, original);
                } while (current != original);
            }

            // Same compare-exchange loop as add; removing a handler that was never added leaves
            // the invocation list unchanged.
            remove
            {
                EventHandler current = stateChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var reduced = (EventHandler)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref stateChanged, reduced, original);
                } while (current != original);
            }
        }

        private event EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> motionRegionsChanged;

        /// <summary>
        /// Uses the same lock-free add and remove loops as StateChanged.
        /// </summary>
        public event EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> MotionRegionsChanged
        {
            add
            {
                EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> current = motionRegionsChanged;
                EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> original;
                do
                {
                    original = current;
                    EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> combined =
                        (EventHandler<StreamHelpers.ValueEventArgs<Rect[]>>) Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref motionRegionsChanged, combined, original);
                } while (current != original);
            }

            remove
            {
                EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> current = motionRegionsChanged;
                EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> original;
                do
                {
                    original = current;
                    EventHandler<StreamHelpers.ValueEventArgs<Rect[]>> reduced =
                        (EventHandler<StreamHelpers.ValueEventArgs<Rect[]>>) Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref motionRegionsChanged, reduced, original);
                } while (current != original);
            }
        }

        private event EventHandler<InputChangedEventArgs> inputChanged;

        /// <summary>
        /// Uses the same lock-free add and remove loops as StateChanged.
        /// </summary>
        public event EventHandler<InputChangedEventArgs> InputChanged
        {
            add
            {
                EventHandler<InputChangedEventArgs> current = inputChanged;
                EventHandler<InputChangedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<InputChangedEventArgs> combined =
                        (EventHandler<InputChangedEventArgs>) Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref inputChanged, combined, original);
                } while (current != original);
            }

            remove
            {
                EventHandler<InputChangedEventArgs> current = inputChanged;
                EventHandler<InputChangedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<InputChangedEventArgs> reduced =
                        (EventHandler<InputChangedEventArgs>) Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref inputChanged, reduced, original);
                } while (current != original);
            }
        }

        #endregion

        public ConnectionStatus ConnectionStatus
        {
            get { return connectionStatus; }
            private set { connectionStatus = value; }
        }

        /// <summary>
        /// Handlers are cleared before the worker is stopped, so events raised while it winds down
        /// reach no subscriber.
        /// </summary>
        public void Dispose()
        {
            motionRegionsChanged = null;
            stateChanged = null;
            inputChanged = null;
            Stop();
        }

        /// <summary>
        /// Only exceptions escaping Subscribe, or the cleanup in ReceiveEvents' finally block,
        /// reach the inner catch and set Failure. Errors while pulling are logged inside
        /// ReceiveEvents, which then returns normally and leaves the status Connected.
        /// </summary>
        public void ListenEvents(StreamHelpers.WorkerContext context)
        {
            try
            {
                var cancellationToken = context.CancellationToken;
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        Subscribe();
                        ConnectionStatus = ConnectionStatus.Connected;
                        ReceiveEvents(cancellationToken);
                    }
                    catch (Exception exception)
                    {
                        ConnectionStatus = ConnectionStatus.Failure;
                        StreamHelpers.Logger.Error(exception,
                            "Error receiving events", "{D90C760E-A792-4BE6-8036-4B051CAD4D0B}");
                    }

                    // The random pause also runs when cancellation was requested during
                    // ReceiveEvents. The jitter spreads out the retries of listeners that fail at
                    // the same moment.
                    Thread.Sleep(StreamHelpers.RandomHelper.Next(500, 1000));
                }
            }
            catch (Exception ex)
            {
                // Anything caught here ends the worker for good, with no further resubscription.
                StreamHelpers.Logger.Error(ex,
                    "Error in the flow of events", "{293BD1BA-7905-46EA-BAE3-C0246CEA0356}");
            }
        }

        private void Subscribe()
        {
            // Runs on every reconnect, not only on the first subscription.
            InitializeServicePaths();
            PullPointSubscriptionResponse response = null;
            // InvokeWithRetry already handles port lookup and password-type switching, and its
            // false result becomes an OnvifException so that ListenEvents marks Failure and tries
            // again. PT600S is an ISO 8601 duration requesting a 600-second initial termination
            // time.
            if (!deviceClient.InvokeWithRetry(
                factory => { 
                    using (var eventsClient = factory.CreateEventsClient())
                    { var request = new CreatePullPointSubscriptionRequest(null, "PT600S", null, null); response = eventsClient.CreatePullPointSubscription(request); }
                }))
                throw new OnvifException("Failed to subscribe to events");
            // The endpoint reported by the device is rewritten by ReplaceAddress to the address
            // and HTTP port that this connection uses, and the clients are created for the
            // rewritten address.
            var originalAddress = response.SubscriptionReference.Address.Value;
            var address = ReplaceAddress(originalAddress, connectionParameters, skipPortLookup);
            StreamHelpers.Logger.Info($"Got ONVIF events address " +
                                      $"{originalAddress}. Changed to {address}");
            pullPointClient = serviceFactory.CreatePullPointClient(address);

            subscriptionManagerClient = serviceFactory.CreateSubscriptionManagerClient(address);

            // Only the first reference-parameter element is used, and only its InnerText, so any
            // nested markup inside it is sent as plain text. When there are none, both clients
            // keep running without an extra header.
            var referenceParameters = response.SubscriptionReference.ReferenceParameters;
            if (referenceParameters?.Any == null || referenceParameters.Any.Length == 0)
                return;
            var element = referenceParameters.Any[0];
            var text = element.InnerText;
            var header = new ReferenceParameterHeader(element.LocalName, element.NamespaceURI, text);
            // Both clients need the header because WS-Addressing requires reference parameters to
            // be echoed in every message sent to the subscription endpoint.
            AddHeader(pullPointClient.Endpoint, header);
            AddHeader(subscriptionManagerClient.Endpoint, header);
        }

        internal static string ReplaceAddress(string address, ConnectionParameters parameters, bool skipLookup = false)
        {
            var schemeIndex = address.IndexOf("http://", StringComparison.InvariantCultureIgnoreCase);
            var start = schemeIndex == -1 ? 0 : schemeIndex + "http://".Length;
            var hostAndPath = address.Substring(start);
            var port = StreamHelpers.NetworkAddressHelper.GetAddressPart(hostAndPath, AddressPart.Port, null);
            var host = StreamHelpers.NetworkAddressHelper.GetAddressPart(hostAndPath, AddressPart.Host, null);
            var original = port == null ? host : $"{host}:{port}";
            var httpPort = GetHttpPort(parameters, skipLookup);
            var deviceAddress = StreamHelpers.ConnectionInfoProvider.GetAddress(parameters);
            var replacement = $"{deviceAddress}:{httpPort}";
            // string.Replace swaps every occurrence of the host or host:port text, including any
            // in the path. When the original had no port, only the host is matched and the result
            // gains an explicit port.
            address = address.Replace(original, replacement);
            return address;
        }

        private static void AddHeader(ServiceEndpoint endpoint, MessageHeader header)
        {
            // If the endpoint has no EndpointHeaderSource behavior, the header is dropped without
            // error.
            var headerSource = EndpointBehaviors.GetBehaviors(endpoint).OfType<EndpointHeaderSource>().FirstOrDefault();
            headerSource?.GetHeaderProvider().GetHeaders().Add(header);
        }

        /// <summary>
        /// Carries one subscription reference parameter as a SOAP header on outgoing requests.
        /// </summary>
        public class ReferenceParameterHeader : MessageHeader
        {
            public ReferenceParameterHeader(string name, string headerNamespace, string value)
            {
                this.name = name;
                this.headerNamespace = headerNamespace;
                this.value = value;
            }

            public override string Name => name;

            public override string Namespace => headerNamespace;

            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                // Marks the header with the WS-Addressing IsReferenceParameter attribute before
                // writing the stored text.
                writer.WriteAttributeString("a", "IsReferenceParameter",
                    "http://www.w3.org/2005/08/addressing", "true");
                writer.WriteString(value);
                writer.Flush();
            }

            private readonly string value;
            private readonly string name;
            private readonly string headerNamespace;
        }

        private void ReceiveEvents(CancellationToken cancellationToken)
        {
            try
            {
                // Both consumers are built anew for every subscription and only live as long as
                // this pull loop.
                var inputSource = new DigitalInputEventSource(RaiseInputChanged);
                var detectionProcessor = new DetectionProcessor(connectionParameters, RaiseMotionRegionsChanged,
                    RaiseStateChanged, useDetectionRegions);
                detectionProcessor.Initialize();
                // The same request is reused for every pull, with pullTimeout as the wait and at
                // most 10 messages per pull.
                var request = new PullMessagesRequest(pullTimeout, 10, null);
                var throttle = new StreamHelpers.CommandThrottle(250);
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Notifications without a Message or Topic are dropped before either consumer
                    // sees the batch. PullMessages can block up to pullTimeout, so cancellation is
                    // noticed only after it returns.
                    var messages = pullPointClient.PullMessages(request).NotificationMessage.Where(m =>
                        m.Message != null && m.Topic != null).ToList();
                    detectionProcessor.ProcessDetectionData(messages);
                    inputSource.ProcessAlarmInData(messages);
                    throttle.Wait();
                }
            }
            catch (Exception exception)
            {
                // Any pull error ends this subscription, and ListenEvents resubscribes after its
                // pause.
                StreamHelpers.Logger.Warning(exception, "Catched in listen thread");
            }
            finally
            {
                try
                {
                    // Close failures are only logged so that unsubscribing still runs.
                    pullPointClient.Close();
                }
                catch (Exception exception)
                {
                    StreamHelpers.Logger.Warning(exception, "Closing the pull point client failed");
                }
                // The inner finally closes the manager client even if Unsubscribe throws. That
                // exception then propagates to ListenEvents, which sets Failure.
                try
                {
                    subscriptionManagerClient.Unsubscribe(new UnsubscribeRequest(new Unsubscribe()));
                }
                finally
                {
                    subscriptionManagerClient.Close();
                }
            }
        }

        private void Stop()
        {
            eventsThread?.Stop();
            eventsThread = null;
        }

        /// <summary>
        /// Each Raise method copies the delegate into a local before the null check, so a
        /// concurrent unsubscribe cannot null the field between the check and the call.
        /// </summary>
        private void RaiseMotionRegionsChanged(Rect[] regions)
        {
            var handler = motionRegionsChanged;
            handler?.Invoke(this, new StreamHelpers.ValueEventArgs<Rect[]>(regions));
        }

        internal void RaiseStateChanged()
        {
            var handler = stateChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseInputChanged(int input, int state)
        {
            var handler = inputChanged;
            handler?.Invoke(this, new InputChangedEventArgs(input, state));
        }
    }
}
