/*
 * Drives a streaming session with a camera over HTTP-style requests, using three TCP connections:
 * a control GET connection, a tunnel POST connection and a downstream GET connection. OpenSession
 * runs four handshake steps in fixed order; each step stores values in Session (SessionId, Open,
 * SessionKey) that later requests need, and SequenceNumber is advanced as the CSeq counter. Write
 * and Read choose the socket from the command type, while SendCommand and ReadResponse do the
 * framing and reading on a stream. StartReceiving then gives the downstream stream to a
 * MediaReceiver, with SendKeepAlive as its keep-alive callback. CloseSession sends STOP and CLOSE,
 * then closes every socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor.DevCon.DLink.Models.DLink_3420_66xxCam.Video;

public class VcmStreamClient2
{
    #region PARAMETERS

    protected TcpClient ControlConnection;
    protected TcpClient TunnelConnection;
    protected TcpClient DownstreamConnection;
    protected string Host;
    protected int Port;
    protected string ControlPath;
    protected bool UseSecureChannel;
    protected bool TunnelOverHttpsProxyEnabled;
    protected NetworkCredential Credentials;

    /// <summary>
    /// Holds the values gathered during the handshake; later requests read them, so the handshake
    /// steps must run in order.
    /// </summary>
    protected VcmSessionState Session;
    /// <summary>
    /// Channel byte placed in SETUP frames. It is set from the stream type in the constructor and
    /// stays 0 for any other type.
    /// </summary>
    protected byte ChannelMarker;

    /// <summary>
    /// CSeq value for the next SETUP, START_STREAM or STOP_STREAM request; it rises after each
    /// successful step.
    /// </summary>
    protected int SequenceNumber = 1;
    /// <summary>
    /// Milliseconds ReadResponse waits for more data once the stream runs dry, before it treats the
    /// reply as complete.
    /// </summary>
    protected int ReadDelay = 200;
    protected string HttpVersion = "HTTP/1.1";
    /// <summary>
    /// CR LF CR LF, the blank line that ends an HTTP header block; ReadResponse looks for it when
    /// reading the START reply.
    /// </summary>
    protected byte[] EndMark = { 0x0d, 0x0a, 0x0d, 0x0a };

    #endregion


    #region CONSTRUCTORS

    /// <summary>
    /// Only stores settings; no socket is created or connected until OpenSession runs.
    /// </summary>
    public VcmStreamClient2(NetworkCredential pAuth, string pAddress, int pPort, bool pSslEnabled, VcmStreamType pType, string autoPlayspeed, bool pTunnelOverHttpsProxyEnabled)
    {
        Credentials = pAuth;
        Host = pAddress;
        Port = pPort;
        ControlPath = "/cgi-bin/control.cgi";
        UseSecureChannel = pSslEnabled;
        Session = new VcmSessionState();
        Session.StreamType = pType;
        Session.SpeedCapping = autoPlayspeed;
        // VideoAndAudio and VideoOnly each get their own marker byte. AudioOnly matches neither
        // branch, so ChannelMarker keeps its default of 0.
        if (pType == VcmStreamType.VideoAndAudio)
            ChannelMarker = 193;
        else if (pType == VcmStreamType.VideoOnly)
            ChannelMarker = 145;
        TunnelOverHttpsProxyEnabled = pTunnelOverHttpsProxyEnabled;
    }

    #endregion


    #region INITIALIZATION

    /// <summary>
    /// Each step depends on Session values set by the step before it, so the order cannot change.
    /// On the first failure the method returns false, and any sockets already opened stay open
    /// until CloseSession.
    /// </summary>
    public virtual bool OpenSession()
    {
        if (!ConnectToTheCamera())
            return false;

        if (!SetupChannels())
            return false;

        if (!ConnectToVidoeStream())
            return false;

        if (!StartReceivingVideo())
            return false;

        return true;
    }

    public virtual void CloseSession()
    {
        // A STOP failure throws, which skips CLOSE. Either failure is only logged, so the sockets
        // below are closed in every case.
        try
        {
            if (!StopReceivingVideo())
                throw new ApplicationException("STOP failed");

            if (!SendCloseCommand())
                throw new ApplicationException("CLOSE failed");
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
        }

        // Each socket has its own try block, so a failure on one does not stop the others from
        // closing. Setting the field to null means a second CloseSession call skips sockets that
        // are already closed.
        try
        {
            if (ControlConnection != null)
            {
                // One-millisecond timeouts keep any send or receive still pending on this socket
                // from holding up the close.
                ControlConnection.SendTimeout = 1;
                ControlConnection.ReceiveTimeout = 1;
                ControlConnection.Close();
                ControlConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
        }
        try
        {
            if (TunnelConnection != null)
            {
                TunnelConnection.SendTimeout = 1;
                TunnelConnection.ReceiveTimeout = 1;
                TunnelConnection.Close();
                TunnelConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
        }
        try
        {
            if (DownstreamConnection != null)
            {
                DownstreamConnection.SendTimeout = 1;
                DownstreamConnection.ReceiveTimeout = 1;
                DownstreamConnection.Close();
                DownstreamConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
        }
    }

    #endregion


    #region VIDEO

    /// <summary>
    /// Needs a successful OpenSession first, because it calls DownstreamConnection.GetStream(). The
    /// callbacks and token are passed to ReceiveChannel and MediaReceiver.
    /// </summary>
    public virtual void StartReceiving(
        Action<byte[], string> onVideoInfo,
      Action<byte[], string> onAudioInfo,
      Action<MediaPacket[]> onFrameReceived,
      Action<byte[]> OnExceptionalVerification,
      CancellationToken cancellationToken)
    {
        var connections = new List<ReceiveChannel>();

        // For VideoAndAudio both blocks run, so the list holds two channels with video first, then
        // audio.
        if (Session.StreamType == VcmStreamType.VideoAndAudio ||
            Session.StreamType == VcmStreamType.VideoOnly)
        {
            ReceiveChannel connection = new ReceiveChannel(
              onVideoInfo,
              Session.SpeedCapping);
            connections.Add(connection);
        }

        if (Session.StreamType == VcmStreamType.VideoAndAudio ||
            Session.StreamType == VcmStreamType.AudioOnly)
        {
            ReceiveChannel connection = new ReceiveChannel(
              onAudioInfo,
              Session.AudioParameter);
            connections.Add(connection);
        }

        // The list is empty only when StreamType is none of the three handled values; that case
        // throws instead of starting a receiver.
        if (connections.Count > 0)
        {
            MediaReceiver request = new MediaReceiver(
              DownstreamConnection.GetStream(),
              connections,
              new Func<bool>(SendKeepAlive),
              onFrameReceived,
              OnExceptionalVerification);

            request.StartReceiving(cancellationToken);
        }
        else
        {
            throw new ApplicationException("Failed to start receiving data on VCM");
        }
    }

    #endregion


    #region INITIALIZATION PROTECTED

    private bool ConnectToTheCamera()
    {
        try
        {
            // A Guid is 16 bytes, which gives a 24-character Base64 string ending in "==";
            // Remove(22) keeps the first 22 characters and drops the padding. The same cookie is
            // sent on both the GET and the POST.
            string uuid = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            uuid = uuid.Remove(22);

            ControlConnection = SocketFactory.CreateClient(UseSecureChannel, TunnelOverHttpsProxyEnabled);
            string firstMessage = String.Format("GET {0} {1}\r\nx-sessioncookie: {2}\r\nAccept: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nCache-Control: {6}\r\nAuthorization: Basic {7}\r\n\r\n",
              ControlPath,
              HttpVersion,
              uuid,
              "application/x-vvtk-tunnelled",
              QueryStringBuilder.UserAgent,
              Host,
              "no-cache",
              BasicAuthEncoder.Encode(Credentials.UserName, Credentials.Password));

            // The tunnel socket is created here but only connected after the GET reply has been
            // checked.
            TunnelConnection = SocketFactory.CreateClient(UseSecureChannel, TunnelOverHttpsProxyEnabled);
            string secondMessage = String.Format("POST {0} {1}\r\nx-sessioncookie: {2}\r\nContent-Type: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nContent-Length: {6}\r\nCache-Control: {7}\r\nAuthorization: Basic {8}\r\n\r\n",
              ControlPath,
              HttpVersion,
              uuid,
              "application/x-vvtk-tunnelled",
              QueryStringBuilder.UserAgent,
              Host,
              "37560",
              "no-cache",
              BasicAuthEncoder.Encode(Credentials.UserName, Credentials.Password));

            // Only the control socket is connected at this point; the GET must succeed before the
            // POST is tried.
            ControlConnection.Connect(Host, Port);
            Logger.WriteInfo("Getting start starts: " + System.Environment.NewLine + "Request: " + HideCredentials(firstMessage));

            if (!Write(firstMessage, VcmCommandType.Init1))
            {
                Logger.WriteInfo("Failure when sending the GET request to the camera.");
                return false;
            }

            string response;
            if ((response = Read(ReadDelay, VcmCommandType.Init1)) == null)
            {
                Logger.WriteInfo("Error reading a response to a get request.");
                return false;
            }

            Logger.WriteInfo("Received an answer to the Get-queue: " + System.Environment.NewLine + "Answer: " + response);

            // Takes the token after "HTTP/1.1" between spaces, for example "200" from "HTTP/1.1
            // 200 OK". A non-numeric token makes Convert.ToInt32 throw, which the catch turns into
            // false.
            string lineSatus = ResponseParser.GetValue(response, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
            if (lineSatus == string.Empty || Convert.ToInt32(lineSatus) != 200)
                return false;

            // Session id is the text after "SID" and its colon up to the line end, trimmed.
            // ConnectToVidoeStream later puts it in the downstream query string.
            Session.SessionId = ResponseParser.GetValue(response, "SID", new char[] { ':' }, new char[] { '\r', '\n' });
            Session.SessionId = Session.SessionId.Trim();

            Logger.WriteInfo("POST request begins: " + System.Environment.NewLine + "Request: " + HideCredentials(secondMessage));
            TunnelConnection.Connect(Host, Port);

            // Init2 is not one of Write's special cases, so this POST goes out on
            // TunnelConnection. Its reply is read back from ControlConnection.
            if (!Write(secondMessage, VcmCommandType.Init2))//post request bulid connection to camera
            {
                Logger.WriteInfo("Failure when sending a POST request to the camera.");
                return false;
            }

            if ((response = Read(ReadDelay, VcmCommandType.Init2)) == null)
            {
                Logger.WriteInfo("Error reading Open response.");
                return false;
            }

            Logger.WriteInfo("Object received OPEN: " + System.Environment.NewLine + "Answer: " + response);
            // The token after "OPEN" names the session in every later command line and prefixes
            // the status lines the later steps parse.
            Session.Open = ResponseParser.GetValue(response, "OPEN", new char[] { ' ' }, new char[] { ' ' });
        }

        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
            return false;
        }
        return true;
    }

    private bool SetupChannels()
    {
        try
        {
            // For AudioOnly both strings stay empty, so SETUP is sent with an empty ChNo and
            // Accept.
            string streamType = string.Empty;
            string streamTypeAccept = string.Empty;

            if (Session.StreamType == VcmStreamType.VideoAndAudio)
            {
                streamType = "avboth";
                streamTypeAccept = "audio/g7221,audio/g729,audio/aac,video/jpeg,video/mp4v,";
            }
            else if (Session.StreamType == VcmStreamType.VideoOnly)
            {
                streamType = "vonly";
                streamTypeAccept = "video/jpeg,video/mp4v,";
            }

            string message = String.Format("SETUP {0} \r\nCSeq: {1}\r\nChDir: downstream\r\nChNo: {2}\r\nAccept: {3}\r\nTransport: {4}\r\n\r\n",
                Session.Open,
                SequenceNumber,
                streamType,
                streamTypeAccept,
                "HTTP");

            // Tunnel commands are passed through Base64Encoder.CreateRequest before being framed
            // and written on the tunnel socket.
            message = Base64Encoder.CreateRequest(message);
            Logger.WriteInfo("Send request setup: " + System.Environment.NewLine + "Request: " + message);
            if (!Write(message, VcmCommandType.Setup))
            {
                Logger.WriteInfo("Failure when sending the SETUP camera.");
                return false;
            }

            // The counter advances as soon as the write succeeds, even if the reply check below
            // fails.
            SequenceNumber++;

            string response;
            if ((response = Read(ReadDelay, VcmCommandType.Setup)) == null)
            {
                Logger.WriteInfo("Error reading xsetup_syn_ack response.");
                return false;
            }

            Logger.WriteInfo("Received xsetup_syn_ack: " + System.Environment.NewLine + "Answer: " + response);
            // The status is the rest of the line after the Open token, for example "200 OK"; any
            // line that contains "200" passes.
            string status = ResponseParser.GetValue(response, Session.Open, new char[] { ' ' }, new char[] { '\r', '\n' });

            if (!status.Contains("200"))
            {
                Logger.WriteInfo("The server returned the code " + status + ".");
                return false;
            }
            // SessionKey comes from the "Session:" header and is sent in the later START_STREAM
            // and STOP_STREAM requests.
            Session.SessionKey = ResponseParser.GetValue(response, "Session", new char[] { ':' }, new char[] { '\r', '\n' }).Trim();
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Opens the third socket and asks for the downstream feed by SessionId. It then expects two
    /// replies: an acknowledgement carrying the Open token, and a plain HTTP status on the
    /// downstream socket.
    /// </summary>
    private bool ConnectToVidoeStream()
    {
        try
        {
            DownstreamConnection = SocketFactory.CreateClient(UseSecureChannel, TunnelOverHttpsProxyEnabled);
            string firstMessage = String.Format("GET {0}?SID={1} {2}\r\nAccept: {3}\r\nHost: {4}\r\nUser-Agent: {5}\r\nCache-Control: {6}\r\nAuthorization: Basic {7}\r\n\r\n",
                "/cgi-bin/downstream.cgi",
                Session.SessionId,
                HttpVersion,
                "*/*",
                Host,
                QueryStringBuilder.UserAgent,
                "no-cache",
                BasicAuthEncoder.Encode(Credentials.UserName, Credentials.Password));

            DownstreamConnection.Connect(Host, Port);
            Logger.WriteInfo("Getting start starts: " + System.Environment.NewLine + "Request: " + HideCredentials(firstMessage));

            // Init3_1 makes Write use DownstreamConnection. Read has no case for Init3_1, so the
            // acknowledgement below is read from ControlConnection.
            if (!Write(firstMessage, VcmCommandType.Init3_1))
            {
                Logger.WriteInfo("Failure when sending the GET request to the camera.");
                return false;
            }

            string response;

            if ((response = Read(ReadDelay, VcmCommandType.Init3_1)) == null)
            {
                Logger.WriteInfo("Error reading JMedia_ch_ack response.");
                return false;
            }
            Logger.WriteInfo("Received JMedia_ch_ack: " + System.Environment.NewLine + "Answer: " + response);

            string lineSatus = ResponseParser.GetValue(response, Session.Open, new char[] { ' ' }, new char[] { '\r', '\n' });

            if (!lineSatus.Contains("200"))
            {
                Logger.WriteInfo("The server returned the code " + lineSatus + "confirming Media message.");
                return false;
            }

            SequenceNumber++;
            // Init3_2 is the only command type Read takes from DownstreamConnection; this is the
            // HTTP reply to the downstream GET.
            if ((response = Read(ReadDelay, VcmCommandType.Init3_2)) == null)
            {
                Logger.WriteInfo("Error reading a response to a get request.");
                return false;
            }
            lineSatus = ResponseParser.GetValue(response, HttpVersion, new char[] { ' ' }, new char[] { ' ' });

            if (lineSatus == string.Empty || Convert.ToInt32(lineSatus) != 200)
                return false;
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
            return false;
        }
        return true;
    }

    private bool StartReceivingVideo()
    {
        try
        {
            // Uses the current CSeq, then advances it only after a reply containing "200" arrives.
            string message = String.Format("START_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n", this.Session.Open, this.Session.SessionKey, this.SequenceNumber);
            message = Base64Encoder.CreateRequest(message);

            Logger.WriteInfo("Starting start_stream begins: " + System.Environment.NewLine + "Request: " + message);
            if (!Write(message, VcmCommandType.Start))
            {
                Logger.WriteInfo("Failure when sending the Start camera.");
                return false;
            }

            string response;
            // The Start type makes ReadResponse read one byte at a time and stop at EndMark, so
            // bytes after the header block stay in the stream.
            if ((response = Read(ReadDelay, VcmCommandType.Start)) == null)
            {
                Logger.WriteInfo("Error reading the answer nstart_stream_ack.");
                return false;
            }
            Logger.WriteInfo("Received NSTART_STREAM_ACK: " + System.Environment.NewLine + "Answer: " + response);

            string lineSatus = ResponseParser.GetValue(response, Session.Open, new char[] { ' ' }, new char[] { '\r', '\n' });
            if (!lineSatus.Contains("200"))
            {
                Logger.WriteInfo("The server returned the code " + lineSatus + "When confirming the START message.");
                return false;
            }

            SequenceNumber++;
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Runs as the Func&lt;bool&gt; callback that MediaReceiver calls. It sends no CSeq and reads
    /// no reply; it only reports whether the write succeeded.
    /// </summary>
    private bool SendKeepAlive()
    {
        try
        {
            string message = String.Format("KEEP_ALIVE {0} \r\nRecReport: plf=0\r\n\r\n", this.Session.Open);
            message = Base64Encoder.CreateRequest(message);

            if (!Write(message, VcmCommandType.KeepAlive))
            {
                Logger.WriteInfo("Failure when sending the Keep-Alive camera.");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
            return false;
        }
    }
    #endregion


    #region FINALIZATION PROTECTED

    /// <summary>
    /// Sends STOP_STREAM without waiting for a reply; ReadResponse returns null for Stop anyway.
    /// </summary>
    private bool StopReceivingVideo()
    {
        try
        {
            string data = String.Format("STOP_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n",
                this.Session.Open, this.Session.SessionKey, this.SequenceNumber);
            data = Base64Encoder.CreateRequest(data);

            Logger.WriteInfo("Starting STOP: " + System.Environment.NewLine + "Request: " + data);
            if (!Write(data, VcmCommandType.Stop))
            {
                Logger.WriteInfo("Failure when sending the STOP camera.");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Like StopReceivingVideo, this only writes; success means the bytes were written.
    /// </summary>
    private bool SendCloseCommand()
    {
        try
        {
            string data = String.Format("CLOSE {0} \r\n\r\n",
                this.Session.Open);
            data = Base64Encoder.CreateRequest(data);

            Logger.WriteInfo("Begins Departure Close: " + System.Environment.NewLine + "Request: " + data);
            if (!Write(data, VcmCommandType.Close))
            {
                Logger.WriteInfo("Failure when sending Camera Close.");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Picks the socket by command type: Init1 goes on ControlConnection, Init3_1 on
    /// DownstreamConnection, and every other type on TunnelConnection. It returns false when the
    /// chosen socket is null. GetStream throws on an unconnected client, which the catch turns into
    /// false.
    /// </summary>
    private bool Write(string str, VcmCommandType opt)
    {
        try
        {
            if (opt == VcmCommandType.Init1)
            {
                if (ControlConnection != null && ControlConnection.GetStream() != null)
                    return SendCommand(ControlConnection.GetStream(), str, opt, ChannelMarker);
            }
            else if (opt == VcmCommandType.Init3_1)
            {
                if (DownstreamConnection != null && DownstreamConnection.GetStream() != null)
                    return SendCommand(DownstreamConnection.GetStream(), str, opt, ChannelMarker);
            }
            else
            {
                if (TunnelConnection != null && TunnelConnection.GetStream() != null)
                    return SendCommand(TunnelConnection.GetStream(), str, opt, ChannelMarker);
            }

            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "Error when sending data to the camera when establishing a connection.");
            return false;
        }
    }

    /// <summary>
    /// Every reply except Init3_2 is read from ControlConnection, including replies to commands
    /// written on the tunnel or downstream socket.
    /// </summary>
    private string Read(int delay, VcmCommandType opt)
    {
        try
        {
            if (opt == VcmCommandType.Init3_2)
            {
                if (DownstreamConnection != null && DownstreamConnection.GetStream() != null)
                    return ReadResponse(DownstreamConnection.GetStream(), EndMark, delay, opt);
                else
                    return null;
            }
            else
            {
                if (ControlConnection != null && ControlConnection.GetStream() != null)
                    return ReadResponse(ControlConnection.GetStream(), EndMark, delay, opt);
                else
                    return null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "Error reading data from a VCM camera when establishing a connection.");
            return null;
        }
    }
    #endregion


    #region STREAM

    /// <summary>
    /// Frame layout is [commandType][channelNo][ASCII bytes of str][sCommand]. For str "AB" the
    /// result is 5 bytes: commandType, channelNo, 'A', 'B', sCommand. Characters outside ASCII
    /// become '?' under Encoding.ASCII.
    /// </summary>
    public static byte[] BuildCommandFrame(string str, byte commandType, byte channelNo, byte sCommand)
    {
        var data = Encoding.ASCII.GetBytes(str);
        var res = new byte[data.Length + 3];
        res[0] = commandType;
        res[1] = channelNo;
        // The trailing byte is written before the copy. This order is harmless, because the copy
        // fills only positions 2 through data.Length+1.
        res[2 + data.Length] = sCommand;
        Buffer.BlockCopy(data, 0, res, 2, data.Length);
        return res;
    }

    /// <summary>
    /// Init1, Init2, Init3_1 and any other type without a branch are sent as raw ASCII text with no
    /// frame. The tunnel commands get the framed form, each with its own fixed channel byte; only
    /// Setup uses the caller's channelNo.
    /// </summary>
    public static bool SendCommand(NetworkStream stream, string str, VcmCommandType opt, byte channelNo)
    {
        try
        {
            // An empty or null command is refused before anything is written.
            if (stream == null || String.IsNullOrEmpty(str))
                return false;

            byte[] sendCommand;

            if (opt == VcmCommandType.Setup)
            {
                sendCommand = BuildCommandFrame(str, 0, channelNo, 61);
            }
            else if (opt == VcmCommandType.Start)
            {
                sendCommand = BuildCommandFrame(str, 0, 93, 61);
            }
            else if (opt == VcmCommandType.Location)
            {
                sendCommand = BuildCommandFrame(str, 0, 0, 61);
            }
            else if (opt == VcmCommandType.KeepAlive)
            {
                sendCommand = BuildCommandFrame(str, 0, 57, 61);
            }
            else if (opt == VcmCommandType.Stop)
            {
                sendCommand = BuildCommandFrame(str, 0, 93, 61);
            }
            else if (opt == VcmCommandType.Close)
            {
                sendCommand = BuildCommandFrame(str, 0, 25, 61);
            }
            else
            {
                sendCommand = Encoding.ASCII.GetBytes(str);
            }

            stream.Write(sendCommand, 0, sendCommand.Length);

            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "Error sending data Camera vcm: \n" + HideCredentials(str));
            return false;
        }
    }

    /// <summary>
    /// Reads until the peer closes, the idle wait expires, or, for Start only, the header end mark
    /// is seen. It returns everything read as ASCII. Stop and Close return null at once, because
    /// those commands expect no reply.
    /// </summary>
    public static string ReadResponse(NetworkStream stream, byte[] camEndMark, int dealy, VcmCommandType opt)
    {
        try
        {
            if (stream == null || opt == VcmCommandType.Stop || opt == VcmCommandType.Close)
                return null;

            // The buffer starts at 100 KB and grows as needed, so a reply of any size fits.
            var buf = new byte[1024 * 100];

            // Start reads one byte at a time so it can stop exactly at the end mark; other types
            // read in 5120-byte chunks.
            int nRowNo = 1;
            if (opt != VcmCommandType.Start)
                nRowNo = 1024 * 5;

            int resPos = -1;
            int bytesread = 0;
            int msgLength = 0;
            while ((msgLength = stream.Read(buf, bytesread, nRowNo)) > 0)
            {
                bytesread += msgLength;
                // Keeps room for the next chunk. Example: after 98000 bytes, 98000 + 5120 = 103120
                // is more than 102400, so the buffer doubles to 204800.
                while ((bytesread + nRowNo) > buf.Length)
                    Array.Resize(ref buf, buf.Length * 2);

                if (opt == VcmCommandType.Start)
                {
                    resPos = RtspResponseParser.ContainsEndingMark(buf, camEndMark, 0, bytesread);
                    if (resPos > 0)
                        break;
                }
                // With nothing buffered, the method sleeps once for the delay. If there is still
                // no data, the reply is treated as complete; this avoids a blocking Read on an
                // idle socket.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Sleep(dealy);

                    if (!stream.DataAvailable)
                        break;
                }
            }

            return Encoding.ASCII.GetString(buf, 0, bytesread);
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex, "Error reading data from a VCM camera when establishing a connection.");
            return null;
        }
    }

    /// <summary>
    /// Replaces only the first Basic credential value before it is logged. Example: "Authorization:
    /// Basic abc\r\n\r\n" becomes "Authorization: Basic ***\r\n\r\n". A request without the prefix,
    /// or a null or empty one, is returned unchanged.
    /// </summary>
    private static string HideCredentials(string request)
    {
        const string authorizationPrefix = "Authorization: Basic ";
        if (string.IsNullOrEmpty(request))
            return request;

        int start = request.IndexOf(authorizationPrefix, StringComparison.Ordinal);
        if (start < 0)
            return request;

        start += authorizationPrefix.Length;
        int end = request.IndexOf("\r\n", start, StringComparison.Ordinal);
        // With no CR LF after the credential, everything to the end of the string is masked.
        if (end < 0)
            end = request.Length;

        return request.Substring(0, start) + "***" + request.Substring(end);
    }

    #endregion
}
