/*
 * Sends raw sound frames to a camera by opening a TCP connection, writing an HTTP/1.0 POST header
 * for the transmit CGI path, and then writing frame bytes straight onto the same socket.
 * OpenStream clears any earlier authorization and sends the first request. Before each frame,
 * ProcessFrame checks for a pending reply from the device. On a first 401 it parses the digest
 * challenge, reconnects and resends the header with an Authorization line. A 401 that arrives
 * after authorization throws. Connection and DataStream are shared by SendRequest,
 * HandleUnauthorized and ProcessFrame.
 */
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

public class AxisAudioSender : AlarmSubStreamBase
{
    protected TcpClient Connection;
    protected Stream DataStream;

    private DigestAuthenticator _digestAuthenticator;
    private DigestAuthorization _authorization;
    /// <summary>
    /// Captures the numeric status that follows the HTTP version token, e.g. "HTTP/1.0 401
    /// Unauthorized" yields httpCode 401.
    /// </summary>
    private readonly Regex _httpStatusRegex = new Regex("HTTP/1.\\d\\s*(?<httpCode>\\d+)");

    public AxisAudioSender(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected virtual string AudioPath
    {
        get { return "/axis-cgi/audio"; }
    }

    private string BuildRequestHeader()
    {
        string header = string.Empty;
        if (_authorization != null)
        {
            header = string.Format("Authorization: {0}\r\n", _authorization.GetAuthorizationHeader("POST"));
        }
        // Content-Length is 0 and the header ends with an empty line, so audio bytes written later
        // follow on the same stream with no length framing; the Authorization line, when present,
        // sits just before that empty line.
        return string.Format("POST {0} HTTP/1.0\r\nUser-Agent: {1}\r\nHost: {2}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\nContent-Type: audio/basic\r\nContent-Length: 0\r\n{3}\r\n", Path, QueryStringBuilder.UserAgent, Host, header);
    }

    protected void HandleUnauthorized()
    {
        // Reads only when the device has already sent data, so a normal frame write does not block
        // waiting for a reply.
        if (Connection.Available == 0)
        {
            return;
        }
        StreamReader reader = new StreamReader(DataStream);
        string line = string.Empty;
        string text = reader.ReadLine();
        // Header lines are joined without separators up to the first empty line; the status regex
        // and the digest challenge parser both work on this joined text.
        while (!string.IsNullOrEmpty(text))
        {
            line += text;
            text = reader.ReadLine();
        }
        Match match = _httpStatusRegex.Match(line);
        if (!match.Success)
        {
            throw new ParsingException("Не удалось получить статус запроса");
        }
        int httpCodeStatus = int.Parse(match.Groups["httpCode"].Value);
        if (httpCodeStatus == 401)
        {
            // Only the first 401 leads to a retry: the challenge is parsed, a new connection
            // replaces the old one, and the header is resent with authorization.
            if (_authorization == null)
            {
                _authorization = _digestAuthenticator.ParseChallenge(line);
                SendRequest();
                return;
            }
            throw new UnauthorizedException("Не удалось пройти авторизацию на камере для передачи звука");
        }
    }

    private void SendRequest()
    {
        // A retry after 401 replaces the existing connection, so the old one is closed first.
        if (Connection != null)
        {
            ResponseReader.CloseClient(Connection);
        }
        Connection = SocketFactory.CreateTcpClient(IsSlowConnection(), conParams.IsIpv6Enabled);
        Connection.Connect(Host, Port);
        DataStream = Connection.GetStream();
        string str = BuildRequestHeader();
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        DataStream.Write(bytes, 0, bytes.Length);
    }

    protected override bool OpenStream()
    {
        base.SetDefaultPort(80);
        // Path is set before the authenticator is built because it is passed to it and is also
        // used in the POST line.
        Path = AudioPath + "/transmit.cgi";
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
        _digestAuthenticator = new DigestAuthenticator(GetCredentials(), Path);
        // Cleared so that a reopened stream starts without authorization and can answer one
        // challenge again.
        _authorization = null;
        SendRequest();
        return true;
    }

    protected override void ReleaseResources()
    {
        ResponseReader.CloseClient(Connection);
    }

    protected override void ProcessFrame(RawSoundFrame frame)
    {
        // Runs before each write, so a challenge sent in reply to the header is handled before
        // more audio goes onto the stream.
        HandleUnauthorized();
        DataStream.Write(frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, frame.UndecodedRefData.Length);
    }
}
