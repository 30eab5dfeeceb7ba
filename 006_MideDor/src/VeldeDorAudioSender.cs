/*
 * Streams raw sound frames to a device through a PUT request on a kept-alive TCP connection.
 * OpenAudioChannel first switches the device into sound mode, then connects and sends a PUT to the
 * channel's audioData path; on a 401 it answers the digest challenge over a new connection. After
 * a 200 the open stream is kept, and SendSoundFrame writes frame bytes straight into it. Dispose
 * closes the connection and then switches sound mode off.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;


internal class VeldeDorAudioSender : IDisposable
{
    public VeldeDorAudioSender(ConnectionParameters connParams, ITcpClientFactory tcpClientFactory)
    {
        if (connParams == null)
            throw new ArgumentNullException(nameof(connParams));

        if (tcpClientFactory == null)
            throw new ArgumentNullException(nameof(tcpClientFactory));

        _connParams = connParams;
        this._tcpClientFactory = tcpClientFactory;

        _isapiStreamController = new SoundCodecFactory(connParams);
    }

    public bool OpenAudioChannel()
    {
        try
        {
            _isapiStreamController.SendSoundModeRequest(true);

            this.ConnectToDevice();

            string path = String.Format("{0}/{1}/{2}", _isapiStreamController.IsapiAudioStr, _isapiStreamController.IsapiChannelStr, "audioData");
            HttpAuthResult response = this.DoRequestAndGetResponse(path, string.Empty);

            // Status codes are compared as strings. On a 401, a digest header for PUT is built
            // from the reply's FieldValue and the connection's credentials.
            if (response.StatusCode == "401")
            {
                NetworkCredential nc = CameraNetworkInfo.GetCredential(_connParams);
                DigestAuthenticator wwwAuthenticateHeader = new DigestAuthenticator(nc, path);
                DigestParameters digestParameters = wwwAuthenticateHeader.GetDigestParameters(response.FieldValue);
                string header = digestParameters.GetHeaderStringFor("PUT");

                // ConnectToDevice disposes the connection that got the challenge and opens a new
                // one, so the authenticated PUT goes out on a fresh socket.
                this.ConnectToDevice();

                response = this.DoRequestAndGetResponse(path, header);
            }

            // Both the first reply and the retried reply reach this check, so a second 401 also
            // ends here and returns false.
            if (response.StatusCode != "200")
            {
                Logger.Warn("VeldeDor output sound error. {B97AA4C9-08E3-4482-BB97-CD84CD9C0DC0}", String.Format("A remote host returned error code {0}.", response.StatusCode));
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, String.Format("{0}. An error occurred while connection was establishing.", "VeldeDor output sound error. {B97AA4C9-08E3-4482-BB97-CD84CD9C0DC0}"));
            return false;
        }

        return true;
    }

    public void SendSoundFrame(RawSoundFrame audioPacket)
    {
        // Only the frame's undecoded byte range is written, with no header and no flush. This
        // needs a prior successful OpenAudioChannel, since _networkStream stays null until a
        // connection is made.
        var referencedBytes = audioPacket.UndecodedRefData;
        _networkStream.Write(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
    }

    public void Dispose()
    {
        _tcpClient?.Dispose();
        _isapiStreamController.SendSoundModeRequest(false);
    }

    private HttpAuthResult DoRequestAndGetResponse(string path, string digestString)
    {
        string request = BuildPutRequest(path, _connParams.Address, digestString);
        byte[] requestBytes = Encoding.UTF8.GetBytes(request);
        SendRequest(requestBytes);

        byte[] responseBytes;
        int readBytesCount = ReadResponse(out responseBytes);
        // Only the bytes actually read are decoded, not the whole buffer.
        string response = System.Text.Encoding.UTF8.GetString(responseBytes, 0, readBytesCount);

        HttpAuthResult httpResponse = HttpResponseParser.ParseResponse(response);
        return httpResponse;
    }


    private void ConnectToDevice()
    {
        int port = CameraNetworkInfo.GetNetworkPortFromAddress(_connParams, 80);
        string ipAddress = CameraNetworkInfo.GetIpAddress(_connParams);

        // Any earlier client is disposed first, so each call leaves one live connection.
        _tcpClient?.Dispose();
        _tcpClient = _tcpClientFactory.CreateTcpClient(_connParams);
        _tcpClient.Connect(ipAddress, port);
        _networkStream = _tcpClient.GetStream();
    }

    private void SendRequest(byte[] requestBytes)
    {
        _networkStream.Write(requestBytes, 0, requestBytes.Length);
        _networkStream.Flush();
    }

    private int ReadResponse(out byte[] responseBytes)
    {
        // Reading continues only while a read exactly fills the remaining space, doubling the
        // buffer each time. The first read that leaves room ends the loop, and so does a read of
        // 0. For example, 10240 bytes fill the buffer, it grows to 20480, a next read of 300
        // leaves 9940 free, and 10540 is returned.
        responseBytes = new byte[10240];

        // read first response packet
        int bytesReadSum = 0;
        int bytesLeftCount = responseBytes.Length;
        while (true)
        {
            int bytesReadCount = _networkStream.Read(responseBytes, bytesReadSum, bytesLeftCount);
            bytesReadSum += bytesReadCount;
            bytesLeftCount -= bytesReadCount;
            if (bytesLeftCount > 0)
                break;

            if (bytesLeftCount == 0)
            {
                // More than 10 Kb response
                int newArrayLength = responseBytes.Length * 2;
                Array.Resize(ref responseBytes, newArrayLength);
                bytesLeftCount = newArrayLength - bytesReadSum;
            }
        }

        return bytesReadSum;
    }

    internal static string BuildPutRequest(string path, string host, string digestString)
    {
        StringBuilder sb = new StringBuilder();
        // For path /a, host h and an empty digest, this builds the PUT line followed by Host,
        // User-Agent, Connection, Content-Length and Content-Type lines, each ending in CRLF. An
        // empty line closes the header block, and frame bytes follow later on the same stream.
        sb.Append(string.Format("PUT {0} HTTP/1.1{1}", path, CRLF));
        sb.Append(string.Format("Host: {0}{1}", host, CRLF));
        sb.Append(string.Format("User-Agent: VELDEDOR-HTTP/1.0{0}", CRLF));
        // The Authorization line is added only for a non-empty digest string, so the first attempt
        // goes out without it.
        if (!String.IsNullOrEmpty(digestString))
            sb.Append(string.Format("Authorization: {0}{1}", digestString, CRLF));

        sb.Append(string.Format("Connection: keep-alive{0}", CRLF));
        sb.Append(string.Format("Content-Length: 0{0}", CRLF));
        sb.Append(string.Format("Content-Type: application/octet-stream{0}", CRLF));
        sb.Append("\r\n");
        return sb.ToString();
    }


    private const string CRLF = "\r\n";

    private readonly ConnectionParameters _connParams = null;
    private readonly ITcpClientFactory _tcpClientFactory;
    private readonly SoundCodecFactory _isapiStreamController;

    /// <summary>
    /// These two fields are replaced together on every ConnectToDevice call.
    /// </summary>
    private ITcpClient _tcpClient;
    private NetworkStream _networkStream;
}
