/*
 * Opens a tunnelled streaming session with a camera over three TCP connections: a GET control
 * connection, a POST connection and a downstream connection, all created through SocketFactory
 * with the same SSL flags. Connect runs the init steps in a fixed order, and each step stores
 * values in Session that later steps put into their requests: SessionCookie, ClientSessionUid and
 * SessionIndicator. After the first HTTP requests, commands are Base64 text framed by BuildPacket
 * and written to the POST connection. Replies are read from the control connection, except the
 * downstream HTTP reply. StartReceiving hands the downstream stream to MediaReceiver with
 * VcmKeep_Alive as its callback, and Disconnect sends STOP and CLOSE before closing every socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video;

public class VcmStreamClient
{
    /// <summary>
    /// Carries the first GET and is where every reply except the downstream HTTP reply is read,
    /// including the replies to commands sent on PostConnection.
    /// </summary>
    protected TcpClient ControlConnection;
    /// <summary>
    /// Carries the POST request and then every framed command: SETUP, START_STREAM, KEEP_ALIVE,
    /// STOP_STREAM and CLOSE.
    /// </summary>
    protected TcpClient PostConnection;
    /// <summary>
    /// Opened by the downstream GET; after Connect succeeds its stream is the one StartReceiving
    /// passes to MediaReceiver.
    /// </summary>
    protected TcpClient DownstreamConnection;

    protected string Host;
    protected int Port;
    protected string CgiPath;
    protected bool UseSsl;
    protected bool _isTcpsPortUsed;
    protected NetworkCredential Credentials;
    protected StreamSession Session;
    /// <summary>
    /// Passed to SendRequest as the control byte, but only SETUP packets use it. The constructor
    /// that takes the boot time replaces the default set by the shorter constructor.
    /// </summary>
    protected Byte ChannelId;

    /// <summary>
    /// Sequence number written into SETUP, START_STREAM and STOP_STREAM. It starts at 1 and only
    /// advances after a successful step, so STOP_STREAM carries the value left by the last one.
    /// </summary>
    protected Int32 CSeq = 1;
    /// <summary>
    /// Given to VcmNetworkStreamReadData as the wait before its second DataAvailable check, which
    /// decides whether a reply is complete.
    /// </summary>
    protected Int32 ResponseTimeout = 200;
    protected string ProtocolVersion = "HTTP/1.1";
    protected byte[] _endOfHttpHeaders = { 0x0d, 0x0a, 0x0d, 0x0a }; //=> \r\n\r\n

    /// <summary>
    /// Returns false without writing when the stream is null or the text is empty. Framed command
    /// types wrap the ASCII text in a control byte chosen per type, and any other type (the Init
    /// requests) is written as plain ASCII. Any exception is logged with the Basic credentials
    /// masked, and false is returned.
    /// </summary>
    public static Boolean SendRequest(NetworkStream networkStream, string networkData, VcmCommandType vcmCommandType, byte vcmStreamProfileCmdCode)
    {
        try
        {
            if ((networkStream == null) || (String.IsNullOrEmpty(networkData))) { return false; }
            Byte[] data;

            // Setup is the only branch that takes its control byte from the caller; every other
            // framed type uses a fixed byte.
            if (vcmCommandType == VcmCommandType.Setup)
            { data = BuildPacket(networkData, 0x00, vcmStreamProfileCmdCode, 0x3d); }
            else if (vcmCommandType == VcmCommandType.Start)
            { data = BuildPacket(networkData, 0x00, 0x5d, 0x3d); }
            else if (vcmCommandType == VcmCommandType.Location)
            { data = BuildPacket(networkData, 0x00, 0x00, 0x3d); }
            else if (vcmCommandType == VcmCommandType.KeepAlive)
            { data = BuildPacket(networkData, 0x00, 0x39, 0x3d); }
            else if (vcmCommandType == VcmCommandType.Stop)
            { data = BuildPacket(networkData, 0x00, 0x5d, 0x3d); }
            else if (vcmCommandType == VcmCommandType.Close)
            { data = BuildPacket(networkData, 0x00, 0x19, 0x3d); }
            else { data = System.Text.Encoding.ASCII.GetBytes(networkData); }

            networkStream.Write(data, 0, data.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "Error sending data Camera vcm: \n" + HideCredentials(networkData));
            return false;
        }
    }

    /// <summary>
    /// Reads into a buffer that grows as needed and returns everything read as ASCII. It returns
    /// null at once for Stop and Close, because no reply is read for those commands, and it also
    /// returns null on any exception. Reading ends when Read returns 0, when a Start reply's header
    /// end is found, or when no data is available even after waiting readTimeout.
    /// </summary>
    public static string VcmNetworkStreamReadData(NetworkStream networkStream, byte[] endOfHeadersMarker, int readTimeout, VcmCommandType vcmCommandTask)
    {
        try
        {
            if ((networkStream == null) || ((vcmCommandTask == VcmCommandType.Stop) || (vcmCommandTask == VcmCommandType.Close))) { return null; }
            Byte[] receivedData = new Byte[1024 * 100]; //=> 100 K
            // A Start reply is read one byte per call. Once the loop breaks at the header end, no
            // byte past that point has been taken from the stream. Every other type reads up to 5
            // K per call.
            var byteCountIn = 1;
            if (vcmCommandTask != VcmCommandType.Start)
            {
                byteCountIn = 1024 * 5; //=> 5 K
            }
            Int32 headersByteNdx;
            headersByteNdx = -1;

            Int32 totalReadByteCount = 0;
            Int32 currentReadByteCount;

            while ((currentReadByteCount = networkStream.Read(receivedData, totalReadByteCount, byteCountIn)) > 0)
            {
                totalReadByteCount += currentReadByteCount;
                // Doubles the buffer until the next read of byteCountIn bytes fits after the data
                // already held. Example: with 5120-byte reads and 98000 bytes held, 98000 + 5120 =
                // 103120 exceeds 102400, so the buffer grows to 204800.
                while ((totalReadByteCount + byteCountIn) > receivedData.Length)
                {
                    Array.Resize(ref receivedData, receivedData.Length * 2);
                }
                if (vcmCommandTask == VcmCommandType.Start)
                {
                    headersByteNdx = RtspResponseParser.CalculateIndexOfEndOfHeadersMarker(receivedData, endOfHeadersMarker, 0, totalReadByteCount);
                    // The match must be at a positive index, so a marker found at index 0 does not
                    // end the read.
                    if (headersByteNdx > 0)
                    {
                        break;
                    }
                }

                // An empty receive buffer alone does not end the reply. The code waits once, and
                // stops only if data is still absent, so a reply arriving in pieces within the
                // wait is gathered whole.
                if (networkStream.DataAvailable == false)
                {
                    ThreadHelper.Sleep(readTimeout);

                    if (networkStream.DataAvailable == false)
                    {
                        break;
                    }
                }
            }
            return System.Text.Encoding.ASCII.GetString(receivedData, 0, totalReadByteCount);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "Error reading data from a VCM camera when establishing a connection.");
            return null;
        }
    }

    /// <summary>
    /// Runs the shorter constructor first, then records the boot-time value that StartReceiving
    /// gives to the audio channel, replaces the channel byte and sets the TCPS flag for
    /// SocketFactory.
    /// </summary>
    public VcmStreamClient(NetworkCredential vcmCameraCredential,
                         string vcmCameraHost,
                         Int32 vcmListeningPort,
                         Boolean doesConnectAsStunneledProxyClient,
                         VcmStreamType vcmConnectionStreamType,
                         string vcmCameraAuthentication,
                         string vcmCameraSystembootTime,
                         bool isTcpsPortUsed)
        : this(vcmCameraCredential, vcmCameraHost, vcmListeningPort, doesConnectAsStunneledProxyClient, vcmConnectionStreamType, vcmCameraAuthentication)
    {
        Session.SystemBootingElapsedTicks = vcmCameraSystembootTime;
        ChannelId = 0xc1;
        _isTcpsPortUsed = isTcpsPortUsed;
    }

    /// <summary>
    /// Sets up state only and opens no socket. The authentication code stored here is what
    /// StartReceiving gives to the video channel.
    /// </summary>
    public VcmStreamClient(NetworkCredential vcmCameraCredential,
                         string vcmCameraHost,
                         Int32 vcmListeningPort,
                         Boolean doesConnectAsStunneledProxyClient,
                         VcmStreamType vcmConnectionStreamType,
                         string vcmCameraAuthentication)
    {
        Credentials = vcmCameraCredential;
        Host = vcmCameraHost;
        Port = vcmListeningPort;
        CgiPath = "/cgi-bin/control.cgi";
        UseSsl = doesConnectAsStunneledProxyClient;

        Session = new StreamSession();
        Session.VcmStreamType = vcmConnectionStreamType;
        Session.AuthenticationCode = vcmCameraAuthentication;

        ChannelId = 145;
    }

    /// <summary>
    /// The steps are joined with &amp;&amp; so the first failure stops the chain and Connect
    /// returns false. Sockets opened by earlier steps stay assigned, and Disconnect is what closes
    /// them.
    /// </summary>
    public virtual Boolean Connect()
    {
        return VcmInit01()
               && VcmInit02()
               && VcmInit03_DataStreamInProgress()
               && VcmInit04_QuerieLensPosition()
               && VcmInit05();
    }

    /// <summary>
    /// A failed STOP throws, which skips CLOSE, but the exception is caught so the socket closing
    /// below still runs. Each socket is closed in its own try block, so a failure on one does not
    /// keep the others open, and each field is set to null after closing.
    /// </summary>
    public virtual void Disconnect()
    {
        try
        {
            if (!VcmStop01_StreamStopIndicator()) { throw new ApplicationException("STOP failed"); }
            if (!VcmStop02_CloseConnectionIndicator()) { throw new ApplicationException("CLOSE failed"); }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "");
        }
        try
        {
            if (ControlConnection != null)
            {
                ControlConnection.Close();
                ControlConnection = null;
            }
        }
        catch (Exception ex) { Logger.LogException(ex, ""); }
        try
        {
            if (PostConnection != null)
            {
                PostConnection.Close();
                PostConnection = null;
            }
        } catch (Exception ex) { Logger.LogException(ex, ""); }
        try
        {
            if (DownstreamConnection != null)
            {
                DownstreamConnection.Close();
                DownstreamConnection = null;
            }
        } catch (Exception ex) { Logger.LogException(ex, ""); }
    }

    /// <summary>
    /// Adds the video channel first, then the audio channel, according to the session's stream
    /// type, then starts MediaReceiver on the downstream stream with VcmKeep_Alive as its callback.
    /// This needs a successful Connect, because DownstreamConnection is dereferenced here.
    /// </summary>
    public virtual void StartReceiving(Action<byte[]> videoReader, Action<byte[]> audioReader, CancellationToken cancelationToken)
    {
        List<MediaChannel> RequestServices = new List<MediaChannel>();

        if ((Session.VcmStreamType == VcmStreamType.VideoAndAudio) || (Session.VcmStreamType == VcmStreamType.Video))
        {
            var vidioPacket = new MediaChannel(videoReader, Session.AuthenticationCode);
            RequestServices.Add(vidioPacket);
        }

        // For Video only the audio channel is skipped; for AudioOnly the video channel is skipped;
        // VideoAndAudio gets both.
        if ((Session.VcmStreamType == VcmStreamType.VideoAndAudio) || (Session.VcmStreamType == VcmStreamType.AudioOnly))
        {
            var audioPacket = new MediaChannel(audioReader, Session.SystemBootingElapsedTicks);
            RequestServices.Add(audioPacket);
        }

        // The list is empty only when the stream type matched none of the three cases above, and
        // that case throws instead of starting a receiver.
        if (RequestServices.Count > 0)
        {
            var tcpListenerService = new MediaReceiver(DownstreamConnection.GetStream(), RequestServices, new Func<bool>(VcmKeep_Alive));

            tcpListenerService.StartReceiving(cancelationToken);
        }
        else
        {
            throw new ApplicationException("Failed to start receiving data on B2");
        }
    }

    /// <summary>
    /// Opens the control and POST connections, which share one session cookie, and sends the GET
    /// and then the POST. From the replies it stores SessionCookie (from the SID header) and
    /// ClientSessionUid (the token after OPEN). Any exception, including a non-numeric status code,
    /// is logged and returns false.
    /// </summary>
    private Boolean VcmInit01()
    {
        try
        {
            // A GUID is 16 bytes, so its Base64 form is 24 characters ending in "==". Remove(22)
            // keeps the first 22 characters and drops the padding.
            string cookiePseudoUUId = Convert.ToBase64String(System.Guid.NewGuid().ToByteArray());
            cookiePseudoUUId = cookiePseudoUUId.Remove(22);

            ControlConnection = SocketFactory.CreateTcpClient(UseSsl, _isTcpsPortUsed);

            string init1RequestHeaders = String.Format("GET {0} {1}\r\nx-sessioncookie: {2}\r\nAccept: application/x-vvtk-tunnelled\r\nUser-Agent: {3}\r\nHost: {4}\r\nCache-Control: no-cache\r\nAuthorization: Basic {5}\r\n\r\n",
                                                        CgiPath,
                                                        ProtocolVersion,
                                                        cookiePseudoUUId,
                                                        QueryStringBuilder.UserAgent,
                                                        Host,
                                                        BasicAuthEncoder.EncodeUserInfoToBasic64String(Credentials.UserName, Credentials.Password));

            PostConnection = SocketFactory.CreateTcpClient(UseSsl, _isTcpsPortUsed);

            string init2RequestHeaders = String.Format("POST {0} {1}\r\nx-sessioncookie: {2}\r\nContent-Type: application/x-vvtk-tunnelled\r\nUser-Agent: {3}\r\nHost: {4}\r\nContent-Length: {5}\r\nCache-Control: no-cache\r\nAuthorization: Basic {6}\r\n\r\n",
                                                        CgiPath,
                                                        ProtocolVersion,
                                                        cookiePseudoUUId,
                                                        QueryStringBuilder.UserAgent,
                                                        Host,
                                                        "37560",
                                                        BasicAuthEncoder.EncodeUserInfoToBasic64String(Credentials.UserName, Credentials.Password));

            // The GET is sent and answered before the POST connection is even connected, because
            // SessionCookie comes from the GET reply.
            ControlConnection.Connect(Host, Port);
            Logger.Log("Getting start starts: " + Environment.NewLine + "Request: " + HideCredentials(init1RequestHeaders));
            if (!TrySend_VcmCameraClient(init1RequestHeaders, VcmCommandType.Init1))
            { Logger.Log("Failure when sending the GET request to the camera."); return false; }

            string init1ResponseReceived;
            if ((init1ResponseReceived = TryReceive_VcmCameraClient(ResponseTimeout, VcmCommandType.Init1)) == null)
            { Logger.Log("Error reading a response to a get request."); return false; }

            Logger.Log("Received an answer to the Get-queue: " + Environment.NewLine + "Answer: " + init1ResponseReceived);

            // Takes the token after "HTTP/1.1"; an empty token or any status other than 200 fails
            // the step without logging.
            string v1PortCode = ResponseParser.ParseTokenValueInResponseHeader(init1ResponseReceived, ProtocolVersion, new[] { ' ' }, new[] { ' ' });
            if (v1PortCode == String.Empty || Convert.ToInt32(v1PortCode) != 200)
            { return false; }

            Session.SessionCookie = ResponseParser.ParseTokenValueInResponseHeader(init1ResponseReceived, "SID", new[] { ':' }, new[] { '\r', '\n' });
            Session.SessionCookie = Session.SessionCookie.Trim();

            Logger.Log("POST request begins: " + Environment.NewLine + "Request: " + HideCredentials(init2RequestHeaders));

            PostConnection.Connect(Host, Port);
            if (TrySend_VcmCameraClient(init2RequestHeaders, VcmCommandType.Init2) == false)
            { Logger.Log("Failure when sending a POST request to the camera."); return false; }

            // The reply to the POST is read from the control connection, because
            // TryReceive_VcmCameraClient reads there for every type except Init3_2.
            if ((init1ResponseReceived = TryReceive_VcmCameraClient(ResponseTimeout, VcmCommandType.Init2)) == null)
            { Logger.Log("Error reading Open response."); return false; }

            Logger.Log("Object received OPEN: " + Environment.NewLine + "Answer: " + init1ResponseReceived);

            Session.ClientSessionUid = ResponseParser.ParseTokenValueInResponseHeader(init1ResponseReceived, "OPEN", new[] { ' ' }, new[] { ' ' });
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Sends SETUP on the POST connection and checks the reply on the control connection. On
    /// success it stores the Session header value that START_STREAM and STOP_STREAM send back.
    /// </summary>
    private Boolean VcmInit02()
    {
        try
        {
            String capabilitiesHeadersIndicator = string.Empty;
            String transportHeadersIndicator = string.Empty;

            // The stream type picks the channel and codec tokens. AudioOnly matches neither
            // branch, so both stay empty.
            if (Session.VcmStreamType == VcmStreamType.VideoAndAudio)
            {
                capabilitiesHeadersIndicator = "avboth";
                transportHeadersIndicator = "audio/g7221,audio/g729,audio/aac,video/jpeg,video/mp4v,";
            }
            else if (Session.VcmStreamType == VcmStreamType.Video)
            {
                capabilitiesHeadersIndicator = "vonly";
                transportHeadersIndicator = "video/jpeg,video/mp4v,";
            }

            // Format arguments fill the placeholders by position: the channel token fills ChNo,
            // the codec list fills Accept, and "HTTP" fills Transport.
            string requestHeaders = String.Format("SETUP {0} \r\nCSeq: {1}\r\nChDir: downstream\r\nChNo: {2}\r\nAccept: {3}\r\nTransport: {4}\r\n\r\n",
                                                        Session.ClientSessionUid,
                                                        CSeq,
                                                        capabilitiesHeadersIndicator,
                                                        transportHeadersIndicator,
                                                        "HTTP");

            // Text commands travel as Base64; SendRequest then frames the encoded text with the
            // control byte.
            requestHeaders = Base64Encoder.Encode(requestHeaders);

            Logger.Log("Send request setup: " + Environment.NewLine + "Request: " + requestHeaders);

            // CSeq advances only after the send succeeds, before the reply is checked.
            if (TrySend_VcmCameraClient(requestHeaders, VcmCommandType.Setup))
            {
                CSeq++;
            }
            else
            { Logger.Log("Failure when sending the SETUP camera."); return false; }

            string responseXSetUpAck;
            if ((responseXSetUpAck = TryReceive_VcmCameraClient(ResponseTimeout, VcmCommandType.Setup)) == null)
            { Logger.Log("Error reading xsetup_syn_ack response."); return false; }

            Logger.Log("Received xsetup_syn_ack: " + Environment.NewLine + "Answer: " + responseXSetUpAck);

            // The status is the text after the session UID up to the line end; the step fails
            // unless that text contains "200".
            string xsetupAckResponse = ResponseParser.ParseTokenValueInResponseHeader(responseXSetUpAck, Session.ClientSessionUid, new[] { ' ' }, new[] { '\r', '\n' });

            if (!xsetupAckResponse.Contains("200"))
            { Logger.Log("The server returned the code " + xsetupAckResponse + "confirming the setup message."); return false; }

            Session.SessionIndicator = ResponseParser.ParseTokenValueInResponseHeader(responseXSetUpAck, "Session", new[] { ':' }, new[] { '\r', '\n' }).Trim();

            return true;
        }
        catch (Exception ex) { Logger.LogException(ex, ""); return false; }
    }

    /// <summary>
    /// Opens the downstream connection with a GET that carries SessionCookie as SID. Two replies
    /// follow: an acknowledgement read on the control connection, then the HTTP status read on the
    /// downstream connection itself. Both must report 200.
    /// </summary>
    private Boolean VcmInit03_DataStreamInProgress()
    {
        try
        {
            DownstreamConnection = SocketFactory.CreateTcpClient(UseSsl, _isTcpsPortUsed);

            string requestHeaders = string.Format("GET {0}?SID={1} {2}\r\nAccept: */*\r\nHost: {3}\r\nUser-Agent: {4}\r\nCache-Control: no-cache\r\nAuthorization: Basic {5}\r\n\r\n",
                                     "/cgi-bin/downstream.cgi",
                                     Session.SessionCookie,
                                     ProtocolVersion,
                                     Host,
                                     QueryStringBuilder.UserAgent,
                                     BasicAuthEncoder.EncodeUserInfoToBasic64String(Credentials.UserName, Credentials.Password));

            Logger.Log("Getting start starts: " + Environment.NewLine + "Request: " + HideCredentials(requestHeaders));

            DownstreamConnection.Connect(Host, Port);
            // Init3_1 routes the send to DownstreamConnection, but the reply read below comes from
            // the control connection.
            if (TrySend_VcmCameraClient(requestHeaders, VcmCommandType.Init3_1) == false)
            { Logger.Log("Failure when sending the GET request to the camera."); return false; }

            string responseHeadersJMedia_ch_ack;
            if ((responseHeadersJMedia_ch_ack = TryReceive_VcmCameraClient(ResponseTimeout, VcmCommandType.Init3_1)) == null)
            { Logger.Log("Error reading JMedia_ch_ack response."); return false; }

            Logger.Log("Received JMedia_ch_ack: " + Environment.NewLine + "Answer: " + responseHeadersJMedia_ch_ack);

            string responseSuccessIndicator = ResponseParser.ParseTokenValueInResponseHeader(responseHeadersJMedia_ch_ack, Session.ClientSessionUid, new[] { ' ' }, new[] { '\r', '\n' });

            if (!responseSuccessIndicator.Contains("200"))
            { Logger.Log("The server returned the code " + responseSuccessIndicator + "confirming Media message."); return false; }

            // CSeq advances after the acknowledgement even though no request in this step carries
            // it.
            CSeq++;

            // Init3_2 is the only type whose reply is read from DownstreamConnection.
            if ((responseHeadersJMedia_ch_ack = TryReceive_VcmCameraClient(ResponseTimeout, VcmCommandType.Init3_2)) == null)
            { Logger.Log("Error reading a response to a get request."); return false; }

            string v3LensPosition04Code = ResponseParser.ParseTokenValueInResponseHeader(responseHeadersJMedia_ch_ack, ProtocolVersion, new[] { ' ' }, new[] { ' ' });
            if (v3LensPosition04Code == String.Empty || Convert.ToInt32(v3LensPosition04Code) != 200)
            { return false; }

            return true;
        }
        catch (Exception ex) { Logger.LogException(ex, ""); return false; }
    }

    /// <summary>
    /// Sends START_STREAM with the session UID, the Session value from SETUP and the current CSeq.
    /// The reply is read in Start mode, one byte at a time until the header end, and must contain
    /// "200" after the session UID.
    /// </summary>
    private Boolean VcmInit04_QuerieLensPosition()
    {
        try
        {
            string requestHeaders = string.Format("START_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n",
                                                        Session.ClientSessionUid,
                                                        Session.SessionIndicator,
                                                        CSeq);
            requestHeaders = Base64Encoder.Encode(requestHeaders);

            Logger.Log("Starting start_stream begins: " + Environment.NewLine + "Request: " + requestHeaders);

            if (TrySend_VcmCameraClient(requestHeaders, VcmCommandType.Start) == false)
            { Logger.Log("Failure when sending the Start camera."); return false; }

            string v4ResponsePortCode;
            if ((v4ResponsePortCode = TryReceive_VcmCameraClient(ResponseTimeout, VcmCommandType.Start)) == null)
            { Logger.Log("Error reading the answer nstart_stream_ack."); return false; }

            Logger.Log("Received NSTART_STREAM_ACK: " + Environment.NewLine + "Answer: " + v4ResponsePortCode);

            string success = ResponseParser.ParseTokenValueInResponseHeader(v4ResponsePortCode, Session.ClientSessionUid, new[] { ' ' }, new[] { '\r', '\n' });
            if (!success.Contains("200"))
            { Logger.Log("The server returned the code " + success + "When confirming the START message."); return false; }

            CSeq++;

            return true;
        }
        catch (Exception ex) { Logger.LogException(ex, ""); return false; }
    }

    /// <summary>
    /// Does nothing and always returns true, so it never stops the Connect chain.
    /// </summary>
    private Boolean VcmInit05()
    {
        try
        {
            return true;
        }
        catch (Exception ex) { Logger.LogException(ex, ""); return false; }
    }

    /// <summary>
    /// Sends a framed KEEP_ALIVE on the POST connection and reads no reply. The result is what
    /// MediaReceiver gets back from its callback.
    /// </summary>
    private Boolean VcmKeep_Alive()
    {
        try
        {
            string request = string.Format("KEEP_ALIVE {0} \r\nRecReport: plf=0\r\n\r\n", Session.ClientSessionUid);

            request = Base64Encoder.Encode(request);

            if (TrySend_VcmCameraClient(request, VcmCommandType.KeepAlive) == false)
            { Logger.Log("Failure when sending the Keep-Alive camera."); return false; }

            return true;
        }
        catch (Exception ex) { Logger.LogException(ex, ""); return false; }
    }

    /// <summary>
    /// Sends STOP_STREAM with the current CSeq and reads no reply; VcmNetworkStreamReadData would
    /// return null for Stop in any case.
    /// </summary>
    private Boolean VcmStop01_StreamStopIndicator()
    {
        try
        {
            string stop_stream_request = string.Format("STOP_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n",
                                                        Session.ClientSessionUid,
                                                        Session.SessionIndicator,
                                                        CSeq);

            stop_stream_request = Base64Encoder.Encode(stop_stream_request);

            Logger.Log("Starting STOP: " + Environment.NewLine + "Request: " + stop_stream_request);

            if (TrySend_VcmCameraClient(stop_stream_request, VcmCommandType.Stop) == false)
            { Logger.Log("Failure when sending the STOP camera."); return false; }

            return true;
        }
        catch (Exception ex) { Logger.LogException(ex, ""); return false; }
    }

    /// <summary>
    /// Sends CLOSE with only the session UID; no reply is read.
    /// </summary>
    private Boolean VcmStop02_CloseConnectionIndicator()
    {
        try
        {
            string closeConnectionRequestHeaders = string.Format("CLOSE {0} \r\n\r\n", Session.ClientSessionUid);

            closeConnectionRequestHeaders = Base64Encoder.Encode(closeConnectionRequestHeaders);

            Logger.Log("Begins Departure Close: " + Environment.NewLine + "Request: " + closeConnectionRequestHeaders);

            if (TrySend_VcmCameraClient(closeConnectionRequestHeaders, VcmCommandType.Close) == false)
            { Logger.Log("Failure when sending Camera Close."); return false; }

            return true;
        }
        catch (Exception ex) { Logger.LogException(ex, ""); return false; }
    }

    /// <summary>
    /// Routes by command type: Init1 to the control connection, Init3_1 to the downstream
    /// connection, and every other type to the POST connection. A null connection gives false.
    /// TcpClient.GetStream throws on a client that is not connected; that exception is caught here
    /// and also gives false.
    /// </summary>
    private Boolean TrySend_VcmCameraClient(string data, VcmCommandType vcmCommandTask)
    {
        try
        {
            if (vcmCommandTask == VcmCommandType.Init1)
            {
                if (ControlConnection != null && ControlConnection.GetStream() != null)
                { return SendRequest(ControlConnection.GetStream(), data, vcmCommandTask, ChannelId); }
            }
            else if (vcmCommandTask == VcmCommandType.Init3_1)
            {
                if (DownstreamConnection != null && DownstreamConnection.GetStream() != null)
                { return SendRequest(DownstreamConnection.GetStream(), data, vcmCommandTask, ChannelId); }
            }
            else if (PostConnection != null && PostConnection.GetStream() != null)
            { return SendRequest(PostConnection.GetStream(), data, vcmCommandTask, ChannelId); }

            return false;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "Error when sending data to the camera when establishing a connection.");
            return false;
        }
    }

    /// <summary>
    /// Init3_2 reads from the downstream connection and every other type reads from the control
    /// connection; a missing connection or an exception gives null.
    /// </summary>
    private string TryReceive_VcmCameraClient(Int32 readTimeout, VcmCommandType vcmCommandTask)
    {
        try
        {
            if (vcmCommandTask == VcmCommandType.Init3_2)
            {
                if (DownstreamConnection != null && DownstreamConnection.GetStream() != null)
                { return VcmNetworkStreamReadData(DownstreamConnection.GetStream(), _endOfHttpHeaders, readTimeout, vcmCommandTask); }
                return null;
            }

            if (ControlConnection != null && ControlConnection.GetStream() != null)
            { return VcmNetworkStreamReadData(ControlConnection.GetStream(), _endOfHttpHeaders, readTimeout, vcmCommandTask); }
            return null;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "Error reading data from a VCM camera when establishing a connection.");
            return null;
        }
    }

    /// <summary>
    /// Lays out the packet as status byte, control byte, the ASCII data, then the end byte, three
    /// bytes longer than the data. Example: "AB" becomes 5 bytes: status, control, 'A', 'B', end
    /// byte.
    /// </summary>
    public static Byte[] BuildPacket(string vcmData, Byte status_code, Byte vcm_ctl_code, Byte vcm_eof_code)
    {
        Byte[] _dataPacket = Encoding.ASCII.GetBytes(vcmData);
        Byte[] packet = new Byte[_dataPacket.Length + 3];
        packet[0] = status_code;
        packet[1] = vcm_ctl_code;
        packet[_dataPacket.Length + 2] = vcm_eof_code;
        Buffer.BlockCopy(_dataPacket, 0, packet, 2, _dataPacket.Length);
        return packet;
    }

    /// <summary>
    /// Replaces everything after "Authorization: Basic " up to the line end with "***", so logged
    /// requests show the header but not the encoded user and password; null input returns null.
    /// </summary>
    private static string HideCredentials(string request)
    {
        if (request == null) { return null; }
        return Regex.Replace(request, "Authorization: Basic [^\r\n]*", "Authorization: Basic ***");
    }
}
