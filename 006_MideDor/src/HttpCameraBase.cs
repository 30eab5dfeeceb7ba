/*
 * Base class for cameras reached over plain HTTP on a TcpClient. SendRequest opens a fresh
 * connection, writes a hand-built GET with Basic authorization and leaves the resulting
 * NetworkStream in Stream for subclasses to read. Host, Port and Path must be set before
 * SendRequest runs. CloseConnections releases the stream and then the client.
 */
using System;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpCameraBase : FrameProviderBase2
{
    protected TcpClient Connection = null;
    protected NetworkStream Stream = null;
    protected int ReadTimeoutMs = 15 * 1000;

    public HttpCameraBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Emulated cameras get three times the timeout: 45 000 ms instead of 15 000.
        if (IsCameraEmulated())
            ReadTimeoutMs *= 3;
    }

    protected override bool SendRequest()
    {
        // CloseHttp closes any previous client and connects a new one to Host:Port. If that fails
        // it leaves Connection null, so the check below returns false.
        CloseHttp();
        string request = string.Format("GET {0} HTTP/1.1\r\n" +
                                       "Host: {1}\r\n" +
                                       "Accept: */*\r\n" +
                                       "User-Agent: {2}\r\n" +
                                       "Connection: Keep-Alive\r\n" +
                                       "Authorization: Basic {3}\r\n\r\n",
                                       Path,
                                       Host,
                                       QueryStringBuilder.UserAgent,
                                       BasicAuthEncoder.ToBase64CredentialString(CameraCredentials.UserName, CameraCredentials.Password));

        byte[] buf = System.Text.Encoding.ASCII.GetBytes(request);
        if (Connection == null)
            return false;
        Stream = Connection.GetStream();
        Stream.Write(buf, 0, buf.Length);

        Logger.WriteLine(@"Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
        return true;
    }

    void CloseHttp()
    {
        try
        {
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }

            Connection = SocketFactory.TCPClientThatTrySetPacketInformation(conParams.IsNarrow, conParams.IsIpv6Enabled);
            Connection.Connect(Host, Port);
        }
        catch (Exception x)
        {
            // Connect may throw after the client was created, so the half-made client is closed
            // and cleared. The error is only logged, never rethrown.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            Logger.WriteLine(
                string.Format("Неудачное установление соединения с камерой.\n{0}",
                x.ToString()));
        }
    }

    protected override void CloseConnections()
    {
        if (Stream != null)
        {
            Stream.Close();
            Stream = null;
        }
        if (Connection != null)
        {
            Connection.Close();
            Connection = null;
        }
    }

}
