/*
 * Drives an RTSP session handshake through abstract transport and message hooks that subclasses
 * implement. StartSession runs DESCRIBE, then SETUP for video and/or audio depending on
 * StreamType, then PLAY, stopping at the first step that returns false; StopSession sends
 * TEARDOWN. Each step builds a request, logs it with Authorization values masked, exchanges it
 * through SendAndReceive, and passes the reply to the matching Parse method. State shared by the
 * steps lives in ConnectionState. Static helpers write a request to a NetworkStream and read the
 * reply back until no more data arrives.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;


public abstract class RtspClientBase2  {



    protected string Host;
    protected int Port;
    protected string UrlSuffix;
    protected bool RequiresAuthentication;
    protected bool KeepAliveEnabled;
    /// <summary>
    /// Each request sent by the methods in this class passes this value to ReadResponse.
    /// </summary>
    protected int ResponseTimeout = 200; //in milliseconds
    protected string Username;
    protected string Password;
    protected AuthenticationType AuthType;
    protected Byte[] HeaderTerminator = { 0x0D, 0x0A, 0x0D, 0x0A };
    protected RtspSessionBase2 ConnectionState;



    public abstract void StartStreaming(Action<Byte[], Boolean> onVideoData, Action<Byte[], Boolean> onAudioData, Action<Byte[]> onRawData, CancellationToken cancellationToken);
    /// <summary>
    /// Subclasses supply the transport (send, read, connection check) and, per command, the request
    /// text and the reply parsing; each Parse method returns whether the reply was accepted, and
    /// this class only sequences the calls.
    /// </summary>
    protected abstract bool SendRequest(String request, RtspCommandType commandType);
    protected abstract String ReadResponse(Int32 timeout, RtspCommandType commandType);
    protected abstract bool IsConnected();
    protected abstract String BuildOptionsRequest();
    protected abstract bool ParseOptionsResponse(String response);
    protected abstract String BuildDescribeRequest();
    protected abstract bool ParseDescribeResponse(String response);
    protected abstract String BuildVideoSetupRequest();
    protected abstract bool ParseVideoSetupResponse(String response);
    protected abstract String BuildAudioSetupRequest();
    protected abstract bool ParseAudioSetupResponse(String response);
    protected abstract String BuildPlayRequest();
    protected abstract bool ParsePlayResponse(String response);
    protected abstract String BuildTeardownRequest();
    protected abstract bool ParseTeardownResponse(String response);
    
    public RtspClientBase2(
        String username,
        String password,
        RtspStreamType streamType,
        String host,
        Int32 port,
        String urlSuffix,
        bool requiresAuthentication,
        bool keepAliveEnabled)
        {
            Username = username;
            Password = password;
            Host = host;
            Port = port;
            UrlSuffix = urlSuffix;
            RequiresAuthentication = requiresAuthentication;
            KeepAliveEnabled = keepAliveEnabled;
    }

    /// <summary>
    /// False only when both Username and Password are null or empty; either one alone is enough for
    /// true.
    /// </summary>
    public bool HasCredentials {
        get
        {
            if (string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password)) {
                return false;
            }

            return true;
        }
    }



    /// <summary>
    /// Stops at the first failure and returns false without sending TEARDOWN. The StreamType checks
    /// come after DESCRIBE, so that parse can set the type first. For example, AudioOnly skips the
    /// video SETUP and runs only the audio SETUP before PLAY.
    /// </summary>
    public virtual bool StartSession() {

        if (!IsConnected()) {
            return false;
        }

        if (!DescribeStream()) {
            return false;
        }

        // StreamType reads ConnectionState, so ConnectionState must be assigned before this point.
        if (StreamType == RtspStreamType.NotSpecified) {
            return false;
        }

        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly) {
            if (!SetupVideo()) {
                return false;
            }
        }

        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly) {
            if (!SetupAudio()) {
                return false;
            }
        }

        if (!PlayStream()) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Any exception from the teardown exchange is logged and reported as false rather than thrown.
    /// </summary>
    public virtual bool StopSession() {
        try
        {
            return TeardownStream();
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
    }

   

    
    protected bool CheckOptions() {
        String sBuffer = BuildOptionsRequest();

        string response = string.Empty;

        if (!SendAndReceive(sBuffer, out response, ResponseTimeout , RtspCommandType.Options)) {
            return false;
        }

        if (!ParseOptionsResponse(response)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// AuthType is read only after the first ParseDescribeResponse call, so that parse can change
    /// it. A second DESCRIBE is sent only when the first parse fails and AuthType is anything other
    /// than NotRequired. There is a single retry, and the second parse result is returned as it is.
    /// </summary>
    protected bool DescribeStream() {
        bool auth = false;
        string response = string.Empty;
        string request = string.Empty;

        request = BuildDescribeRequest();

        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + MaskCredentials(request));
        if (!SendAndReceive(request, out response, ResponseTimeout, RtspCommandType.Describe)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
        auth = ParseDescribeResponse(response);

        if (!auth && AuthType != AuthenticationType.NotRequired) {
            request = BuildDescribeRequest();

            Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + MaskCredentials(request));
            if (!SendAndReceive(request, out response, ResponseTimeout, RtspCommandType.Describe)) {
                return false;
            }
            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
            auth = ParseDescribeResponse(response);
        }

        return auth;
    }

    protected bool SetupVideo() {
        if (!ConnectionState._L9e3R1K2VY4ORx60HAS7LkJCVbf) {
            ConnectionState.ContentBase = String.Format("rtsp://{0}{1}", this.Host, this.UrlSuffix);
        }

        string request = BuildVideoSetupRequest();

        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + MaskCredentials(request));
        string response = string.Empty;
        if (!SendAndReceive(request, out response, ResponseTimeout, RtspCommandType.SetupVideo)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);

        return ParseVideoSetupResponse(response);
    }

    protected bool SetupAudio() {
        string request = BuildAudioSetupRequest();

        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + MaskCredentials(request));
        string response = string.Empty;
        if (!SendAndReceive(request, out response, ResponseTimeout, RtspCommandType.SetupAudio)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);

        return ParseAudioSetupResponse(response);
    }

    protected bool PlayStream() {
        string request = BuildPlayRequest();

        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + MaskCredentials(request));
        string response = string.Empty;
        if (!SendAndReceive(request, out response, ResponseTimeout, RtspCommandType.Play)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);

        return ParsePlayResponse(response);
    }

    protected bool TeardownStream() {
        string request = BuildTeardownRequest();

        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + MaskCredentials(request));
        string response = string.Empty;
        if (!SendAndReceive(request, out response, ResponseTimeout, RtspCommandType.Teardown)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);
        
        return ParseTeardownResponse(response);
    }

    /// <summary>
    /// Returns false if sending fails, if ReadResponse returns null (which leaves response null),
    /// or if either call throws. Exceptions are logged here rather than passed to the step methods.
    /// </summary>
    protected bool SendAndReceive(String request, out string response, Int32 timeout, RtspCommandType commandType) {
        response = string.Empty;
        try
        {
            if (!SendRequest(request, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            if ((response = ReadResponse(timeout, commandType)) == null)
            {
                Logger.Log("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false without writing when the stream is null or the request is null or empty. The
    /// request is encoded as UTF-8, and write errors are logged with the request masked.
    /// </summary>
    public static bool SendCommand(NetworkStream stream, string request, RtspCommandType commandType) {
        try {
            if (stream == null || string.IsNullOrEmpty(request)) {
                return false;
            }

            byte[] requestBuffer = Encoding.UTF8.GetBytes(request);

            stream.Write(requestBuffer, 0, requestBuffer.Length);

            return true;
        } catch (Exception ex) {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + MaskCredentials(request));

            return false;
        }
    }

    /// <summary>
    /// Returns null without reading for Teardown or a null stream, and also on any exception. If
    /// the first Read returns 0, the result is an empty string, not null.
    /// </summary>
    public static string ReadCommandResponse(NetworkStream stream, byte[] pattern, int incBufferSize, RtspCommandType commandType) {
        try {
            if (stream == null) {
                return null;
            }

            if (commandType == RtspCommandType.Teardown) {
                return null;
            }

            // Each Read asks for 1 byte for PLAY and 5120 bytes for every other command.
            Byte[] buffer = new Byte[102400];
            Int32 iTestDataAvailableTimes = 1;
            if (commandType != RtspCommandType.Play) {
                iTestDataAvailableTimes = 10 * 512;
            }
            Int32 iFound = -1;
            Int32 iCurrentBufferPosition = 0;
            Int32 iCurrentReadBytes = 0;

            while ((iCurrentReadBytes = stream.Read(buffer, iCurrentBufferPosition, iTestDataAvailableTimes)) > 0) {
                iCurrentBufferPosition += iCurrentReadBytes;

                // Doubles the buffer until the next Read has room for a full chunk; for example,
                // with a position of 100000 and chunks of 5120, the 102400-byte buffer grows to
                // 204800.
                while (iCurrentBufferPosition + iTestDataAvailableTimes > buffer.Length) {
                    Array.Resize(ref buffer, buffer.Length * 2);
                }

                // Because PLAY reads one byte per call and searches everything read so far, the
                // loop can stop as soon as the pattern appears, at any index above 0.
                if (commandType == RtspCommandType.Play) { //bruteforce
                    iFound = ByteSearch.IndexOf2(buffer, pattern, 0, iCurrentBufferPosition);
                    if (iFound > 0) {
                        break;
                    }
                }

                // When no data is pending, the loop pauses for incBufferSize and stops only if
                // nothing has arrived by then, so a reply split across packets is still collected.
                if (!stream.DataAvailable) {
                    ThreadHelper.Wait(incBufferSize); //we test here for getting all parts of response
                    if (!stream.DataAvailable) {
                        break;
                    }
                }
            }

            // Only the bytes actually read are decoded, not the rest of the buffer.
            return Encoding.UTF8.GetString(buffer, 0, iCurrentBufferPosition);
        } catch (Exception ex) {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    private static string MaskCredentials(string request) {
        if (string.IsNullOrEmpty(request)) {
            return request;
        }

        // Keeps the header name and any spaces or tabs after it, and replaces the rest of the
        // line; for example, "Authorization: Basic abc" becomes "Authorization: ***". The match
        // ignores case.
        return Regex.Replace(request, @"(Authorization:[ \t]*)[^\r\n]*", "$1***", RegexOptions.IgnoreCase);
    }



    public RtspSessionBase2 Connection {
        get { return ConnectionState; }
    }

    /// <summary>
    /// Reads and writes ConnectionState.ActualStreamType directly, so it throws if ConnectionState
    /// is unset.
    /// </summary>
    public RtspStreamType StreamType {
        get { return ConnectionState.ActualStreamType; }
        set { ConnectionState.ActualStreamType = value; }
    }
}
