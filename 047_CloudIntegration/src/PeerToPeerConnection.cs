/*
 * Wraps a LiteNetLib NetManager as a connection to a single peer. The constructor configures the
 * manager and subscribes to the listener's events. Connect dials the remote external and internal
 * endpoints and starts a background thread that calls PollEvents every 10 ms, and the listener
 * handlers run from that call. The first peer that connects is kept and makes the connection
 * usable. Messages are serialized and sent reliable-ordered on their ChannelId, and their delivery
 * is reported back through the message object. Close sends a serialized close status to every
 * peer, and the receiving side decodes it in GetClosedReason.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.CloudIntegration.PeerToPeer;
using CloudIntegration.PeerToPeer;
using Gardalor.Util;

internal class PeerToPeerConnection : IPeerConnection
{
    #region Fields
    
    private readonly LiteNetLib.EventBasedNetListener m_listener;
    private readonly IReferencedBytesFactory m_collector;
    private readonly LiteNetLib.NetManager m_manager;
    private LiteNetLib.NetPeer m_connectedPeer;
    private bool m_pollEventsWorkFuncIsRunning;
    private bool m_needToPollEvents;
    private ThreadWrapper m_threadWrapper;
    /// <summary>
    /// Counts counted disconnect callbacks since the last Connect, which resets it, and
    /// OnPeerDisconnected uses it to skip the first one.
    /// </summary>
    private int m_countAttepmtToDisconnect;
    private readonly IMcLogger m_logger = Loggers.PeerToPeerLogger;
    
    /// <summary>
    /// Assigned to the manager's ChannelsCount, so a message's ChannelId must fall below this
    /// value.
    /// </summary>
    public const int MaxChannels = 2000;
    private const int m_reconnectDelay = 200;
    private const int m_maxConnectAttempts = 50;
    /// <summary>
    /// Sent by both Connect calls and required by OnConnectionRequest, so both ends must use the
    /// same key.
    /// </summary>
    private const string m_connectionkey = "McPeerToPeerConnectionKey";
    
    #endregion

    #region Public constructors
    
    public PeerToPeerConnection(LiteNetLib.NetManager manager, LiteNetLib.EventBasedNetListener listener,
    IChannelPool collection, IReferencedBytesFactory collector,
    IPEndPoint internalEndPoint, IPEndPoint externalEndPoint)
    {
        
        m_manager = manager;
        m_listener = listener;
        m_collector = collector;
        ChannelPool = collection;
        InternalEndPoint = internalEndPoint;
        ExternalEndPoint = externalEndPoint;   
        m_manager.ChannelsCount = MaxChannels;
        m_manager.ReconnectDelay = m_reconnectDelay;
        m_manager.MaxConnectAttempts = m_maxConnectAttempts; 

        // These handlers fire from m_manager.PollEvents, so they run on the poll thread that
        // Connect starts.
        m_listener.PeerConnectedEvent += OnPeerConnected;
        m_listener.ConnectionRequestEvent += OnConnectionRequest;
        m_listener.PeerDisconnectedEvent += OnPeerDisconnected;
        m_listener.NetworkReceiveEvent += OnNetworkReceive;
        m_listener.DeliveryEvent += OnDeliveryEvent;
    }
    #endregion

    #region Events

    public event EventHandler<MessageReceivedEventArgs> MessageReceived;
    public event EventHandler<MessageDeliveredEventArgs> MessageDelivered;
    public event EventHandler<PeerDisconnectedEventArgs> PeerDisconnected;
    public event EventHandler PeerConnected;

    #endregion

    #region Public properties

    public IChannelPool ChannelPool { get; }
    public IPEndPoint InternalEndPoint { get; }
    public IPEndPoint ExternalEndPoint { get; }
    
    public IPEndPoint RemoteEndPoint => GetConnectedPeerEndPoint();
    
    #endregion

    #region IPeerConnection methods

    public void Connect(IPEndPoint m_internalEndPoint, IPEndPoint m_externalEndPoint)
    {
        m_countAttepmtToDisconnect = 0;
        // Both endpoints are tried, and OnPeerConnected keeps only whichever connection succeeds
        // first.
        m_manager.Connect(m_externalEndPoint, m_connectionkey);
        m_manager.Connect(m_internalEndPoint, m_connectionkey);
        m_logger.LogInfo("Connecting: " +
                         $"ExternalEndPoint={m_externalEndPoint}, " +
                         $"InternalEndPoint={m_internalEndPoint}");
        // The flag is set before the thread starts, so the poll loop does not see false and exit
        // at once.
        m_pollEventsWorkFuncIsRunning = true;
        m_threadWrapper = ThreadWrapper.Run(PollEventsWorkFunc, "PeerPollEvents " +
                                                                $"ExternalEndPoint={m_externalEndPoint}, " +
                                                                $"InternalEndPoint={m_internalEndPoint}");
    }

    public void Close(PeerCloseStatusCode statusCode)
    {
        // Clearing this first makes SendMessage and RemoteEndPoint throw from now on.
        m_needToPollEvents = false;
        var peerCloseInformation = new PeerCloseInformation(statusCode);
        var buffer = MessageSerializer.Serialize(peerCloseInformation);
        // The serialized close status travels as disconnect data, and the remote side decodes it
        // in GetClosedReason.
        m_manager.DisconnectAll(
            buffer, 0, buffer.Length);
        // The poll loop stops after its current iteration, and the thread is not waited for.
        m_pollEventsWorkFuncIsRunning = false;
    }

    public void SendMessage(PeerMessageBase peerMessage)
    {
        // The peer is read once, so it stays non-null past this check even if the poll thread
        // clears m_connectedPeer.
        var connectedPeer = m_connectedPeer;
        if (!m_needToPollEvents || connectedPeer == null)
            throw new InvalidOperationException("Peer not connected");
        byte[] buffer = MessageSerializer.Serialize(peerMessage);
        IReferencedBytes data = m_collector.CreateReferenceFromBytes(buffer);
        // Passing peerMessage as user data returns it in OnDeliveryEvent, where it becomes
        // MessageDelivered's argument.
        connectedPeer.SendWithDeliveryEvent(data.Buffer, peerMessage.ChannelId, LiteNetLib.DeliveryMethod.ReliableOrdered, peerMessage);
        data.Dispose();
    }
    #endregion

    #region Private methods

    private void OnPeerConnected(LiteNetLib.NetPeer peer)
    {
        // Only the first connected peer is stored, and later PeerConnected callbacks are ignored
        // until a disconnect clears the flag.
        if (m_needToPollEvents)
            return;

        m_connectedPeer = peer;
        m_needToPollEvents = true;
        m_logger.LogInfo($"PeerConnected: EndPoint={peer.EndPoint}");

        PeerConnected?.Invoke(this, EventArgs.Empty);
    }

    private void OnConnectionRequest(LiteNetLib.ConnectionRequest request)
    {
        request.AcceptIfKey(m_connectionkey);
    }
    private void OnPeerDisconnected(LiteNetLib.NetPeer peer, LiteNetLib.DisconnectInfo disconnectInfo)
    {    
        // Disconnects with this reason are neither counted nor reported.
        if (disconnectInfo.Reason == LiteNetLib.DisconnectReason.PeerToPeerConnection)
            return;
        
        m_countAttepmtToDisconnect++;

        // The counter grows for any peer, but the event is raised only for the stored peer and
        // only from the second counted callback on. For example, after Connect the first callback
        // makes the count 1 and returns, and a later one for m_connectedPeer raises
        // PeerDisconnected.
        if (m_connectedPeer != peer || m_countAttepmtToDisconnect < 2)
            return;
        m_logger.LogInfo($"PeerDisconnected: EndPoint={peer.EndPoint}, " +
                         $"Reason={disconnectInfo.Reason}");

        m_needToPollEvents = false;
        m_connectedPeer = null;
        m_logger.LogInfo($"PeerDisconnected: EndPoint={peer.EndPoint} invoke");
        var peerDisconnectedEventArgs = new PeerDisconnectedEventArgs(GetClosedReason(disconnectInfo));
        PeerDisconnected?.Invoke(this, peerDisconnectedEventArgs);
        
    }

    /// <summary>
    /// Returns PeerCall unless the remote side closed the connection and sent data, and otherwise
    /// decodes the PeerCloseInformation that Close serialized.
    /// </summary>
    private PeerCloseStatusCode GetClosedReason(LiteNetLib.DisconnectInfo disconnectInfo)
    {
        if (disconnectInfo.Reason != LiteNetLib.DisconnectReason.RemoteConnectionClose
        || disconnectInfo.AdditionalData.IsNull)
            return PeerCloseStatusCode.PeerCall;

        var dataSize = disconnectInfo.AdditionalData.UserDataSize;

        var buffer = new byte[dataSize];
        var readerBuffer = disconnectInfo.AdditionalData.RawData;
        var offset = disconnectInfo.AdditionalData.UserDataOffset;
        // UserDataOffset and UserDataSize pick the payload out of the reader's RawData, so only
        // those bytes are deserialized.
        Buffer.BlockCopy(readerBuffer, offset, buffer, 0, dataSize);

        try
        {
            var peerCloseInformation = MessageSerializer.Deserialize<PeerCloseInformation>(buffer);
            return peerCloseInformation.PeerCloseStatusCode;
        }
        catch (Exception exc)
        {
            // A malformed payload is logged and falls back to PeerCall rather than throwing into
            // the poll thread.
            m_logger.LogException(exc, "Error during getting deserialized peer close status code.");
            return PeerCloseStatusCode.PeerCall;
        }
    }

    private void OnNetworkReceive(LiteNetLib.NetPeer peer, LiteNetLib.NetPacketReader reader, LiteNetLib.DeliveryMethod deliveryMethod)
    {
        var bytes = reader.GetRemainingBytes();
        // The reference is disposed in finally even if deserialization throws. The exception then
        // reaches the catch around PollEvents and is logged, and MessageReceived is not raised.
        var referencedBytes = m_collector.CreateReferenceFromBuffer(bytes);
        PeerMessageBase receivedMessage;
        try
        {
            receivedMessage = MessageSerializer.Deserialize<PeerMessageBase>(referencedBytes.Buffer);
        }
        finally
        {
            referencedBytes.Dispose();
        }
        var eventArgs = new MessageReceivedEventArgs(receivedMessage);
        MessageReceived?.Invoke(this, eventArgs);
    }

    private void OnDeliveryEvent(LiteNetLib.NetPeer peer, object userData)
    {
        // userData is the PeerMessageBase that SendMessage passed to SendWithDeliveryEvent.
        var eventArgs = new MessageDeliveredEventArgs((PeerMessageBase)userData);
        MessageDelivered?.Invoke(this, eventArgs);
    }

    private IPEndPoint GetConnectedPeerEndPoint()
    {
        // Throws before a peer connects and after Close or a reported disconnect.
        if (!m_needToPollEvents)
            throw new InvalidOperationException("Peer not connected");
        return m_connectedPeer.EndPoint;
    }
    
    
    private void PollEventsWorkFunc(ThreadArgs threadArgs)
    {
        try
        {
            // The flag is checked once per iteration, so Close takes effect within about one 10 ms
            // sleep.
            while (m_pollEventsWorkFuncIsRunning)
            {
                try
                {
                    m_manager.PollEvents();
                }
                catch(Exception exc)
                {
                    // Exceptions from PollEvents or the handlers it invokes are logged, and
                    // polling continues.
                    m_logger.LogException(exc, "Error on PollEvents in peer");
                }
                finally
                {   
                    //There is no reason to do it an infinite number of times per millisecond
                    Thread.Sleep(10);
                }
            }
        }
        catch (ThreadAbortException exc)
        {
            // Either exception ends the thread after being logged, and polling does not restart
            // until Connect runs again.
            m_logger.LogException(exc, "PollEventsWorkFunc aborted from peer");
        }
        catch (Exception exc)
        {
            m_logger.LogException(exc, "Error in PollEventsWorkFunc");
        }
    }

    #endregion
}
