/*
 * Wraps the stream of an opened audio output connection and writes sound frames to it; instances
 * come only from the Try factory, which returns false instead of throwing when the connection
 * can't be opened.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Protocols.Http;

internal class OutputSoundClient : IDisposable
{
    private readonly System.IO.Stream _stream;

    private OutputSoundClient(System.IO.Stream stream)
    {
        _stream = stream;
    }

    public static bool TryCreateOutputSoundClient(
      ConnectionParameters conParams,
      string requestUri,
      string userAgent,
      ITcpClientFactory tcpClientFactory,
      System.Threading.CancellationToken cancellationToken,
      out OutputSoundClient soundClient)
    {
        if (conParams == null)
            throw new ArgumentNullException("conParams");
        if (tcpClientFactory == null)
            throw new ArgumentNullException("tcpClientFactory");
        // Set before the open attempt so that a failed open leaves the out value null.
        soundClient = null;
        var connection = new AudioOutputConnection(conParams, requestUri, userAgent, tcpClientFactory, cancellationToken);
        System.IO.Stream stream;
        if (!connection.TryOpen(out stream))
            return false;
        soundClient = new OutputSoundClient(stream);
        return true;
    }

    /// <summary>
    /// Writes the frame's byte slice straight to the stream, with no buffering or framing of its
    /// own.
    /// </summary>
    public void WriteFrame(IReferencedBytes frame)
    {
        _stream.Write(frame.Buffer, frame.Offset, frame.Length);
    }

    public void Dispose()
    {
        if (_stream != null)
            _stream.Dispose();
    }
}
