using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.CloudIntegration.PeerToPeer;

/// <summary>
/// The bytes a peer sends on one channel for one request (its <see cref="PeerFrameMessage"/>s), read as a stream: each
/// frame's bytes are kept in the memory manager's stretches until read; the stream ends at the frame marked last. A read
/// waits for the next frame up to <see cref="ReadTimeout"/> ms, then throws <see cref="TimeoutException"/>.
/// </summary>
internal class PeerReadStream : Stream
{
    private readonly IBytesMemoryManager _memoryManager;
    private readonly IPeerConnection _peer;
    private readonly int _channelId;
    private readonly Guid _requestId;
    private readonly Queue<IReferencedBytes> _frames = new Queue<IReferencedBytes>();
    private readonly object _syncRoot = new object();
    private int _headOffset;
    private bool _ended;
    private bool _disposed;

    public PeerReadStream(IBytesMemoryManager memoryManager, IPeerConnection peer, int channelId, Guid requestId)
    {
        _memoryManager = memoryManager;
        _peer = peer;
        _channelId = channelId;
        _requestId = requestId;
        ReadTimeout = Timeout.Infinite;
        _peer.MessageReceived += OnMessageReceived;
    }

    public override int ReadTimeout { get; set; }

    public override bool CanTimeout => true;

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => false;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        var frame = e.Message as PeerFrameMessage;
        if (frame == null || frame.ChannelId != _channelId || frame.RequestId != _requestId)
            return;
        lock (_syncRoot)
        {
            if (_disposed || _ended)
                return;
            if (frame.Data != null && frame.Data.Length > 0)
                _frames.Enqueue(_memoryManager.CreateReferencedBytesFrom(frame.Data));
            if (frame.IsLast)
                _ended = true;
            Monitor.PulseAll(_syncRoot);
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (count == 0)
            return 0;
        lock (_syncRoot)
        {
            var until = ReadTimeout == Timeout.Infinite ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(ReadTimeout);
            while (_frames.Count == 0 && !_ended && !_disposed)
            {
                var left = until == DateTime.MaxValue ? Timeout.Infinite : (int)Math.Max(0, (until - DateTime.UtcNow).TotalMilliseconds);
                if (left == 0 || !Monitor.Wait(_syncRoot, left))
                    throw new TimeoutException("No data from the peer in " + ReadTimeout + " ms");
            }
            if (_frames.Count == 0)
                return 0;
            var head = _frames.Peek();
            var read = Math.Min(count, head.Length - _headOffset);
            Buffer.BlockCopy(head.Buffer, head.Offset + _headOffset, buffer, offset, read);
            _headOffset += read;
            if (_headOffset == head.Length)
            {
                _frames.Dequeue().Dispose();
                _headOffset = 0;
            }
            return read;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _peer.MessageReceived -= OnMessageReceived;
            lock (_syncRoot)
            {
                _disposed = true;
                while (_frames.Count > 0)
                    _frames.Dequeue().Dispose();
                Monitor.PulseAll(_syncRoot);
            }
        }
        base.Dispose(disposing);
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }
}

/// <summary>One request's two-way tunnel over a peer link: the link, the channel and the request id its frames carry.</summary>
internal class PeerDuplexTunnelInfo
{
    public PeerDuplexTunnelInfo(IPeerConnection peer, int channelId, Guid requestId)
    {
        Peer = peer;
        ChannelId = channelId;
        RequestId = requestId;
    }

    public IPeerConnection Peer { get; }

    public int ChannelId { get; }

    public Guid RequestId { get; }

    public void SendFrame(byte[] data, bool isLast, int statusCode)
    {
        Peer.SendMessage(new PeerFrameMessage { ChannelId = ChannelId, RequestId = RequestId, Data = data, IsLast = isLast, StatusCode = statusCode });
    }
}

/// <summary>A network worker's request as a peer sent it: what it asks for and its body.</summary>
internal class PeerRequestReader
{
    public PeerRequestReader(Stream inputStream, PeerRequestData requestData)
    {
        InputStream = inputStream;
        RequestData = requestData;
    }

    public Stream InputStream { get; }

    public PeerRequestData RequestData { get; }
}

/// <summary>
/// A network worker's answer to a peer: what is written is gathered and goes to the peer as frames of at most
/// <see cref="MaxFrameSize"/> bytes on the request's tunnel (a full frame at once, the rest on Flush); closing sends the
/// last frame, with what is left and the status code.
/// </summary>
internal class PeerFrameAdapter : Stream
{
    /// <summary>Well under one datagram of the peer link with the message's own bytes.</summary>
    public const int MaxFrameSize = 32 * 1024;

    private readonly PeerDuplexTunnelInfo _tunnel;
    private readonly MemoryStream _pending = new MemoryStream();
    private bool _closed;

    public PeerFrameAdapter(PeerDuplexTunnelInfo tunnel)
    {
        _tunnel = tunnel;
        StatusCode = 200;
    }

    public int StatusCode { get; set; }

    public override bool CanRead => false;

    public override bool CanSeek => false;

    public override bool CanWrite => true;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            var size = (int)Math.Min(count, MaxFrameSize - _pending.Length);
            _pending.Write(buffer, offset, size);
            offset += size;
            count -= size;
            if (_pending.Length == MaxFrameSize)
                Flush();
        }
    }

    public override void Flush()
    {
        if (_pending.Length == 0)
            return;
        _tunnel.SendFrame(_pending.ToArray(), false, StatusCode);
        _pending.SetLength(0);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_closed)
        {
            _closed = true;
            _tunnel.SendFrame(_pending.Length == 0 ? null : _pending.ToArray(), true, StatusCode);
            _pending.SetLength(0);
        }
        base.Dispose(disposing);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }
}
