/*
 * Wraps the socket of a UdpClient as a non-seekable Stream: Read receives from the socket, and
 * Write sends until every byte is gone. With a null client, reads return 0, writes do nothing and
 * LocalPort is 0.
 */
using System;
using System.IO;
using System.Net.Sockets;

public class UdpClientStream : Stream {
    private readonly UdpClient _localUdpClient;
    private readonly int _localPort;
    public int LocalPort {
        get { return _localPort; }
    }

    /// <summary>
    /// True when the socket has received bytes that have not been read yet.
    /// </summary>
    public bool DataAvailable {
        get { return (_localUdpClient?.Available ?? 0) != 0; }
    }

    public UdpClientStream(UdpClient udpClient) {
        _localUdpClient = udpClient;
        _localPort = ((System.Net.IPEndPoint) _localUdpClient?.Client.LocalEndPoint)?.Port ?? 0;
    }

    public override void Flush() { }

    public override long Seek(long offset, SeekOrigin origin) {
        throw new NotSupportedException();
    }

    public override void SetLength(long value) {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Receive on a datagram socket delivers at most one datagram per call, so the return value can
    /// be smaller than count.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {
        return _localUdpClient?.Client.Receive(buffer, offset, count, SocketFlags.None) ?? 0;
    }

    public override void Write(byte[] buffer, int offset, int count) {
        while (count > 0 && _localUdpClient != null) {

            int currentWrite = _localUdpClient.Client.Send(buffer, offset, count, SocketFlags.None);
            // A send that reports zero bytes would make the loop repeat forever, so it ends the
            // write with an exception.
            if (currentWrite == 0) {
                throw new System.IO.EndOfStreamException();
            }

            count -= currentWrite;
            offset += currentWrite;
        }
    }
    public override bool CanRead {
        get { return true; }
    }
    public override bool CanSeek {
        get { return false; }
    }
    public override bool CanWrite {
        get { return true; }
    }
    public override long Length {
        get { throw new NotSupportedException(); }
    }

    public override long Position
    {
        get { throw new NotSupportedException(); }
        set { throw new NotSupportedException(); }
    }
}
