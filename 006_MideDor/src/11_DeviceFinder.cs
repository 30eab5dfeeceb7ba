/*
 * Runs repeated WS-Discovery find requests for one contract type on a background task and relays
 * each found endpoint through an event. OnvifDiscoveryProbe keeps find criteria with no result or
 * time limit. StartSearchAsync opens a UDP discovery client whose binding Create_DiscoveryClient
 * marks as multicast with MulticastBindingElement, then issues the find again each time the
 * previous one completes, until the token is cancelled. Progress events go to FindProgressChanged
 * subscribers, and results are not replayed to handlers attached later.
 */
using Basic;

using Gardalor.IpDevices.Discovery;

using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml;

class OnvifDiscoveryProbe
{
    readonly FindCriteria _criteria;

    public OnvifDiscoveryProbe(XmlQualifiedName type)
    {
        // Both limits are set to their largest values, so a find is not bounded by result count or
        // elapsed time.
        _criteria = new FindCriteria
        {
            MaxResults = int.MaxValue,
            Duration = TimeSpan.MaxValue
        };

        _criteria.ContractTypeNames.Add(type);
    }

    public System.Threading.Tasks.Task StartSearchAsync(System.Threading.CancellationToken cancelationToken)
    {
        // LongRunning asks for a dedicated thread because the body blocks in WaitAny for the whole
        // search; if the token is already cancelled, the body never runs.
        return System.Threading.Tasks.Task.Factory.StartNew(() =>
        {
            try
            {
                using (System.Threading.AutoResetEvent foundEvent = new System.Threading.AutoResetEvent(false))

                using (DiscoveryClient discoveryClient = Create_DiscoveryClient())
                {
                    discoveryClient.FindProgressChanged += new System.EventHandler<FindProgressChangedEventArgs>(OnFindProgressChanged);
                    // A find cancelled while the client closes reports its completion later, on a
                    // pool thread, when the event may already be disposed.
                    discoveryClient.FindCompleted += (s, e) =>
                    {
                        try { foundEvent.Set(); }
                        catch (ObjectDisposedException) { }
                    };
                    using (new OperationContextScope(discoveryClient.InnerChannel))
                    {
                        // One uuid message id is set before the loop, not once per find.
                        OperationContext.Current.OutgoingMessageHeaders.MessageId = new UniqueId(string.Format("uuid:{0}", Guid.NewGuid()));

                        // Cancellation wakes WaitAny, the condition then fails, and the using
                        // blocks dispose the client and the event.
                        while (!cancelationToken.IsCancellationRequested)
                        {
                            discoveryClient.FindAsync(_criteria);

                            System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { cancelationToken.WaitHandle, foundEvent });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the returned task completes normally even
                // when the search failed.
                Logger.WriteExceptionInfo(ex, "Произошла ошибка при поиске устройств методом DiscoveryClient");
            }
        }, cancelationToken, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
    }

    private static DiscoveryClient Create_DiscoveryClient()
    {
        UdpDiscoveryEndpoint endpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
        var discoveryBindingElement = endpoint.Binding as System.ServiceModel.Channels.CustomBinding;

        if (discoveryBindingElement != null)
            discoveryBindingElement.Elements.Insert(0, new MulticastBindingElement(true));

        var discoveryClient = new DiscoveryClient(endpoint);
        return discoveryClient;
    }

    public event EventHandler<FindProgressChangedEventArgs> FindProgressChanged;
    protected void OnFindProgressChanged(object sender, FindProgressChangedEventArgs e)
    {
        EventHandler<FindProgressChangedEventArgs> handler = this.FindProgressChanged;
        if (handler != null)
            handler(this, e);
    }
}


/// <summary>
/// Its only role is to answer queries for IBindingMulticastCapabilities; every other property query
/// is passed down to the inner binding elements.
/// </summary>
public class MulticastBindingElement : System.ServiceModel.Channels.BindingElement, System.ServiceModel.Channels.IBindingMulticastCapabilities
{
    private readonly bool _isMulticast;

    public MulticastBindingElement(bool isMulticast)
    {
        _isMulticast = isMulticast;
    }

    /// <summary>
    /// The multicast capability is answered before the null check, so that query succeeds even with
    /// a null context, while any other type with a null context throws.
    /// </summary>
    public override T GetProperty<T>(System.ServiceModel.Channels.BindingContext context)
    {
        if (typeof(T) == typeof(System.ServiceModel.Channels.IBindingMulticastCapabilities))
            return (T)(object)this;

        if (context == null)
            throw new ArgumentNullException("context");

        return context.GetInnerProperty<T>();
    }

    #region IBindingMulticastCapabilities Members

    bool System.ServiceModel.Channels.IBindingMulticastCapabilities.IsMulticast
    {
        get { return _isMulticast; }
    }

    #endregion IBindingMulticastCapabilities Members

    /// <summary>
    /// Returns this same instance rather than a copy, so every cloned binding shares the one
    /// element and its flag.
    /// </summary>
    public override System.ServiceModel.Channels.BindingElement Clone()
    {
        return this;
    }
}
