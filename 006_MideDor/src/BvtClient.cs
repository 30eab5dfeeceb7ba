/*
 * Speaks a text request protocol over one TCP connection. OpenSession connects and logs in,
 * storing the user id that OpenTalk and SetupAlarm put into their requests. After OpenTalk,
 * SendSoundFrame streams audio as a fixed header plus the frame's bytes. After SetupAlarm,
 * ReadAlarmMessage pulls fixed-size messages and answers each with a keep-alive. The stream and
 * user id are set only by OpenSession, so it must run first, and CloseSocket releases the client
 * at the end.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.Frames.Sound;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;

class BvtClient
{
    /// <summary>
    /// Key into the connection's external port storage; the port actually dialled is the stored
    /// PortValue, not this number.
    /// </summary>
    public const int ApiPortKey = 6000;

    private NetworkStream _stream;
    private TcpClient _tcpClient;

    private string _userId;
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Full alarm message length. The first HeaderSize bytes are read first to tell keep-alives
    /// apart, and the remaining 183 (199 - 16) only for alarms.
    /// </summary>
    private const int BufferSize = 199;
    private const int HeaderSize = 16;

    private const string KeepHeader = "KEEP BVT/1.0\r\n";
    private const string KeepRequest = "KEEP BVT/1.0\r\ncseq: 0\r\n\r\n";

    private readonly byte[] _buffer = new byte[BufferSize];

    private readonly byte[] _soundHeader = new byte[]
                                                {
                                                    0xF0, 0xDE, 0xBC, 0xFA, 0x01, 0x00, 0x00, 0x04,
                                                };

    public BvtClient(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public bool OpenSession()
    {
        _tcpClient = SocketFactory.CreateTCPClient(_conParams.IsNarrow, _conParams.IsIpv6Enabled);
        var port = _conParams.ExternalNetworkPortStorage[ApiPortKey].PortValue;
        
        // Connect failures surface as exceptions; only a rejected login makes OpenSession return
        // false.
        _tcpClient.Connect(_conParams.Address, port);
        _stream = _tcpClient.GetStream();
        
        if (!Login())
        {
            return false;
        }
        
        return true;
    }

    private bool Login()
    {
        string loginPass = string.Format("LOGIN BVT/1.0\r\ncseq: 1\r\nusername: {0}\r\npassword: {1}\r\n\r\n", _conParams.Login, _conParams.Password);

        StreamHelper.WriteBytes(_stream, Encoding.ASCII.GetBytes(loginPass));
        var response = new byte[51];
        StreamHelper.ReadFully(_stream, response, 0, 51);

        // Only authentication failures are logged and turned into false; errors from the write or
        // read propagate to the caller.
        try
        {
            _userId = ParseUserId(response);
        }
        catch (BvtAuthException ex)
        {
            ErrorLogger.LogError(ex.Message);
            return false;
        }

        return true;
    }

    private string ParseUserId(byte[] response)
    {
        string str = Encoding.ASCII.GetString(response);

        // Case-insensitive match of "userid:", optional whitespace, then word characters; for a
        // reply containing "UserID: 42" the captured id is "42".
        var match = Regex.Match(str, @"userid:\s*(?<userId>\w*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (match.Success)
        {
            return match.Groups["userId"].Value;
        }
        throw new BvtAuthException("Ошибка авторизации");
    }

    public void OpenTalk()
    {
        string opentalk = string.Format("OPENTALK BVT/1.0\r\nuserid: {0} cseq: 1\r\n\r\n", _userId);
        StreamHelper.WriteBytes(_stream, Encoding.ASCII.GetBytes(opentalk));

        var response = new byte[540];
        StreamHelper.ReadFully(_stream, response, 0, 540);
    }

    public void SendSoundFrame(RawSoundFrame frame)
    {
        // Each frame goes out as two writes: the constant 8-byte header, then the frame's
        // referenced buffer segment.
        _stream.Write(_soundHeader, 0, _soundHeader.Length);
        _stream.Write(frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, frame.UndecodedRefData.Length);
    }

    public void SetupAlarm()
    {
        string alarm = string.Format("SETUPALARM BVT/1.0\r\nuserid: {0}\r\nlevel: 1\r\ncseq: 2\r\n\r\n", _userId);
        StreamHelper.WriteBytes(_stream, Encoding.ASCII.GetBytes(alarm));
        
        var response = new byte[17];
        StreamHelper.ReadFully(_stream, response, 0, 17);
    }

    public string ReadAlarmMessage()
    {
        try
        {
            StreamHelper.ReadFully(
                _stream,
                _buffer,
                0,
                HeaderSize);

            var answer = Encoding.ASCII.GetString(_buffer);

            // A keep-alive needs only the header read; the whole buffer is decoded and returned
            // without reading further.
            if (IntParser.StartsWith(answer, KeepHeader))
            {
                return answer;
            }

            StreamHelper.ReadFully(
                _stream,
                _buffer,
                HeaderSize,
                BufferSize - HeaderSize);

            answer = Encoding.ASCII.GetString(_buffer);

            return answer;
        }
        finally
        {
            // Runs after every call, including when a read throws, so each received message or
            // failure is followed by a KEEP request.
            SendKeepAlive();
        }
    }

    private void SendKeepAlive()
    {
        StreamHelper.WriteBytes(
            _stream, Encoding.ASCII.GetBytes(KeepRequest));
    }

    public void CloseSocket()
    {
        SocketCloser.ReleaseClient(_tcpClient);
    }
}
