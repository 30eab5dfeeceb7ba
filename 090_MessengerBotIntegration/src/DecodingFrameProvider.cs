using System;
using System.Text;
using Gardalor;

/// <summary>
/// One decoded frame of a channel as JPEG bytes (DecodingFrameHandler, ArchiveFrameHandler); disposing drops the bytes.
/// </summary>
internal class DecodingFrameSession : IDisposable
{
    private byte[] _frameBytes;

    public DecodingFrameSession(byte[] frameBytes, DateTime frameTime)
    {
        _frameBytes = frameBytes;
        FrameTime = frameTime;
    }

    public DateTime FrameTime { get; }

    public byte[] GetFrameBytes()
    {
        return _frameBytes;
    }

    public void Dispose()
    {
        _frameBytes = null;
    }
}

/// <summary>
/// Gets one decoded frame of a channel, live or from the archive at a time, from this server's own one-frame
/// request (the same request FrameSnapshotService sends); false when the server gives no frame.
/// </summary>
internal class DecodingFrameProvider : IService
{
    private readonly IDaemonService _daemonService;

    public DecodingFrameProvider(IDaemonService daemonService)
    {
        _daemonService = daemonService;
    }

    public bool TryGetFrame(Guid channelId, out DecodingFrameSession frameSession)
    {
        DateTime frameTime = DateTime.UtcNow;
        frameSession = Request($"&channelid={channelId}&mode=realtime", frameTime);
        return frameSession != null;
    }

    public bool TryGetFrame(Guid channelId, DateTime frameTimeUtc, ref DecodingFrameSession frameSession, ref DateTime frameTime)
    {
        frameSession = Request($"&channelid={channelId}&mode=archive&starttime={frameTimeUtc:dd.MM.yyyy HH:mm:ss.fff}", frameTimeUtc);
        if (frameSession == null)
            return false;
        frameTime = frameTimeUtc;
        return true;
    }

    private DecodingFrameSession Request(string query, DateTime frameTime)
    {
        var url = _daemonService.GetSettings().GetDaemonAddress("127.0.0.1") + "/mobile?oneframeonly=true&withcontenttype=true" + query;
        try
        {
            using (var response = new AuthContext().GetAsync(url).Result)
            {
                if (!response.IsSuccessStatusCode)
                    return null;
                var data = response.Content.ReadAsByteArrayAsync().Result;
                // The reply starts with a text header ending in a blank line; the image follows it.
                var header = Encoding.ASCII.GetString(data, 0, Math.Min(256, data.Length));
                var headerEnd = header.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var start = headerEnd < 0 ? 0 : headerEnd + 4;
                if (data.Length <= start)
                    return null;
                var frame = new byte[data.Length - start];
                Buffer.BlockCopy(data, start, frame, 0, frame.Length);
                return new DecodingFrameSession(frame, frameTime);
            }
        }
        catch (AggregateException)
        {
            return null;
        }
    }
}
