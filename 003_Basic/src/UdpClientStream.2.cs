/*
 * Presents a UdpClient's socket as a non-seekable Stream. Read receives from the socket into the
 * caller's buffer, and Write sends in a loop until every byte has gone out. Seek, SetLength,
 * Length and Position throw NotSupportedException. With a null UdpClient, Read returns 0, Write
 * does nothing and LocalPort is 0.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

public class UdpClientStream : Stream
{
    private UdpClient _udp;
    private int _localPort;

    public UdpClientStream(UdpClient udp)
    {
        _udp = udp;
        // The port is captured once at construction and is 0 when there is no client or no local
        // endpoint.
        _localPort = ((IPEndPoint) _udp?.Client.LocalEndPoint)?.Port ?? 0;
    }


    public int LocalPort => _localPort;


    /// <summary>
    /// True when the socket has received bytes that have not yet been read.
    /// </summary>
    public bool DataAvailable => (_udp?.Available ?? 0) != 0;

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

    public override int Read(byte[] buffer, int offset, int count)
    {
        // On a datagram socket each call returns the bytes of one received datagram.
        return _udp?.Client.Receive(buffer, offset, count, SocketFlags.None) ?? 0;


    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        while (count > 0 && _udp != null)
        {
                          var sent =_udp.Client.Send(buffer, offset,count, SocketFlags.None);
            // A send that reports zero bytes is treated as the end of the stream, so the loop
            // cannot spin forever.
            if (sent == 0)
                throw new EndOfStreamException();
            count -= sent;
            offset += sent;
        }
    }

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => true;

    public override long Length => throw new NotSupportedException();

    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
}
