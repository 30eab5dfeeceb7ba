/*
 * Shares one FramesReceiver among RTSP sessions. The constructor builds the receiver and
 * subscribes to its event, and CreateSession adds PacketsReader connections that read from it.
 * Closing the last connection stops the receiver until ResetState starts it again.
 * CanReceiveChannel decides whether a new request may join this source, with stricter rules for
 * archive playback. One lock guards the connection list, the disposal flag and the share checks,
 * and receiver events are re-raised through EventRaised with this source as the argument.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Exceptions;
using Gardalor.Interfaces;

internal class RtspSource : IDisposable
{
    public event Action<RtspSource> EventRaised;

    private readonly IChannelRepository _channelRepository;
    private bool _isDisposed;
    private readonly List<IBinaryStreamReader> _connections = new List<IBinaryStreamReader>();
    private readonly object _syncRoot = new object();
    private readonly FramesReceiver _framesReceiver;
    private readonly Guid _producerId;
    private readonly bool _isArchiveMode;

    public EventFrame CurrentState { get { return _framesReceiver.SourceInfo; } }

    public RtspSource(
        RtspRequestParams rtspQueryParams,
        IChannelRepository rtspServerConfigsProvider,
        IBytesMemoryManager bytesMemoryManager,
        _5k7Dznhs7emphlO5hSH9eAz6UPP archiveFramesReceiverFabric,
        FrameDecodingService frameDecodingService,
        int rtspSourceNumber,
        Guid producerId,
        uint? audioStreamSetId,
        ushort? int16ChannelsSetNum
        )
    {
        // Only the five reference arguments are validated, and the producer id and the optional
        // set numbers are passed through unchecked.
        if (rtspQueryParams == null)
            throw new ArgumentNullException("rtspQueryParams");
        if (rtspServerConfigsProvider == null)
            throw new ArgumentNullException("rtspServerConfigsProvider");
        if (bytesMemoryManager == null)
            throw new ArgumentNullException("bytesMemoryManager");
        if (archiveFramesReceiverFabric == null)
            throw new ArgumentNullException("archiveFramesReceiverFabric");
        if (frameDecodingService == null)
            throw new ArgumentNullException("frameDecodingService");
        _channelRepository = rtspServerConfigsProvider;
        _producerId = producerId;
        _isArchiveMode = rtspQueryParams.IsArchiveMode;
        _framesReceiver = new FramesReceiver(
            rtspQueryParams,
            rtspServerConfigsProvider,
            bytesMemoryManager,
            archiveFramesReceiverFabric,
            frameDecodingService,
            rtspSourceNumber,
            audioStreamSetId,
            int16ChannelsSetNum
            );
        // This subscription is removed in Dispose before the receiver itself is disposed.
        _framesReceiver._T5nUcDalteNiaOpGNQrxv1AGDOL0L2PG += ShortyEventsRaising;
    }

    public bool IsArchiveMode { get { return _isArchiveMode; } }

    public void Dispose()
    {
        try
        {
            // The flag check under the lock makes repeated or concurrent Dispose calls do the work
            // once, and any exception is logged and swallowed.
            lock (_syncRoot)
            {
                if (_isDisposed)
                {
                    return;
                }


                _isDisposed = true;

                _framesReceiver._T5nUcDalteNiaOpGNQrxv1AGDOL0L2PG -= ShortyEventsRaising;
                _framesReceiver.Dispose();
                EventRaised = null;
                // Iterating a copy keeps the loop valid if closing a connection removes it through
                // OnConnectionClosed, which can re-enter this lock on the same thread.
                foreach (var rtspConnection in _connections.ToList())
                {
                    rtspConnection.Dispose();
                }
                _connections.Clear();
            }
        }
        catch (Exception ex)                          
        {
            Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "RtspSource->Dispose");
        }
    }
    public bool CanReceiveChannel(RtspRequestParams rtspQueryParams, Guid producerId)
    {
        try
        {
            // A request for an unknown channel, or for a different channel or stream type, cannot
            // join.
            IChannelDescription channel = ChannelResolver.ResolveChannel(rtspQueryParams, _channelRepository);
            if (channel == null)
            {
                return false;
            }

            var connectionKey = _framesReceiver.SourceInfo;
            if (!IsSameStream(connectionKey, rtspQueryParams, channel))
            {
                return false;
            }
            lock (_syncRoot)
            {
                // If either side is in archive mode the archive rules apply, and the request must
                // also come from the same producer, while live sharing ignores the producer.
                if (connectionKey.IsArchiveMode || rtspQueryParams.IsArchiveMode)
                {
                    return CanShareArchiveStream(connectionKey, rtspQueryParams, channel) && _producerId == producerId;
                }
                return CanShareLiveStream(connectionKey, rtspQueryParams, channel);
            }
        }
        catch (Exception ex)                          
        {
            Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "RtspSource9");
            return false;
        }
    }

    public void UpdateSsrc(int ssrc)
    {
        // The value is forwarded to the receiver without taking the lock.
        _framesReceiver._iBMmdlDzsl80rf06fsFs68taipo(ssrc);
    }

    public IBinaryStreamReader CreateSession(ReadOnlyCollection<ConfiguredMediaTrack> states, IBytesMemoryManager bytesMemoryManager)
    {
        lock (_syncRoot)
        {
            // Checking under the lock ensures no connection is added after Dispose has cleared the
            // list.
            ThrowIfDisposed();                
            var connection = new PacketsReader(
                    states,
                    bytesMemoryManager,
                    _framesReceiver
                );
            // The closed handler lets the last closing connection stop the receiver.
            connection.AddClosedHandler(OnConnectionClosed);

            _connections.Add(connection);
            return connection;
        }
    }

    private static bool CanShareArchiveStream(ChannelStreamInfo c, RtspRequestParams rt, IChannelDescription withSoundChannel)
    {
        if (!rt.IsArchiveMode)
        {
            return false;
        }

        if (c.IsLive)
        {
            return false;
        }
        // Sound flags must match only when the channel has sound with recording on.
        if (withSoundChannel.IsSoundOn && withSoundChannel.IsSoundRecOn && c.IsSoundOn != rt.IsSoundOn)
        {                
            return false;
        }
        // The request must play at the same speed within 0.001, start exactly at the source's
        // ArchiveEnd, and have IsForward equal to IsSubscribed.
        if (!(Math.Abs(c.PlaybackSpeed - rt.Speed) <= 0.001 && c.ArchiveEnd == rt.StartTime && c.IsSubscribed == rt.IsForward))
        {
            return false;
        }
        // This check mutates the shared state: each accepted join increments SequenceNumber.
        // Starting from 0, silent requests join at counts 1 to 3 and the fourth is refused, while
        // requests with sound allow one more. Setting IsLive makes every later archive check fail
        // early.
        c.SequenceNumber += 1;
        if (!rt.IsSoundOn && c.SequenceNumber > 3)
        {
            c.IsLive = true;
            return false;
        }
        if (c.SequenceNumber > 4)
        {
            c.IsLive = true;
            return false;
        }
        return true;
    }

    private static bool CanShareLiveStream(ChannelStreamInfo c, RtspRequestParams connection, IChannelDescription channel)
    {
        // When the channel has sound, a live request must ask for the same sound setting as the
        // source.
        if (channel.IsSoundOn && c.IsSoundOn != connection.IsSoundOn)
        {
            return false;
        }
        return true;
    }

    private static bool IsSameStream(ChannelStreamInfo c, RtspRequestParams rt, IChannelDescription channel)
    {
        // A source with no stream info yet matches nothing.
        if (c == null)
            return false;
        if (c.ChannelId != channel.Id)
        {
            return false;
        }
        if (c.StreamType != rt.StreamType)
        {
            return false;
        }
        return true;
    }


    public void ResetState()
    {
        lock (_syncRoot)
        {
            _framesReceiver.Start();
        }
    }

    private void ShortyEventsRaising()
    {
        // Copying the delegate into a local before the null check keeps a concurrent Dispose that
        // clears EventRaised from causing a null invocation.
        Action < RtspSource > action = ar =>
        {
            var rr = EventRaised;
            if (rr != null)
            {
                rr.Invoke(ar);
            }
        };

        action(this);
    }

    private void ThrowIfDisposed()
    {            
        if (_isDisposed)
        {
            throw new RtspDisposedException("RtspSource");
        }
    }

    private void OnConnectionClosed(IBinaryStreamReader rtspConnection)
    {
        lock (_syncRoot)
        {
            _connections.Remove(rtspConnection);
            // When the last connection leaves, the receiver is stopped, and ResetState restarts
            // it.
            if (_connections.Count == 0)
            {
                StopReceiver();
            }
        }
    }

    private void StopReceiver()
    {
        _framesReceiver.Stop();
    }

}
