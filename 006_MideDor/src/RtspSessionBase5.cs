/// <summary>
/// Drives an RTSP client handshake whose request text, transport and response checks come from a
/// derived class. StartSession runs OPTIONS, DESCRIBE, one SETUP per media kind in StreamType, and
/// then PLAY. Each step builds a request, logs it, exchanges it through SendRequestAndReceive and
/// validates the reply, and the run stops at the first false. The static helpers write a request to
/// a NetworkStream and read the reply until the stream goes quiet. SessionState is never set here,
/// so a derived class must assign it before State or StreamType is used.
/// </summary>
public abstract class RtspSessionBase5 {
    /// <summary>
    /// Encodes the request as ASCII and writes it in a single call. It returns false for a null
    /// stream or empty request, and it logs the request text and returns false on any exception.
    /// </summary>
    public static bool WriteRequest(System.Net.Sockets.NetworkStream stream, string request, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType) {
        try {
            if (stream == null || string.IsNullOrEmpty(request)) {
                return false;
            }
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        } catch (System.Exception ex) {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + request);
            return false;
        }
    }

    /// <summary>
    /// Returns null for a null stream, for Teardown without reading anything, and for any
    /// exception. Otherwise it returns whatever was read, which can be empty.
    /// </summary>
    public static string ReadResponse(System.Net.Sockets.NetworkStream stream, byte[] terminator, int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType) {
        try {
            if (stream == null || commandType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Teardown) {
                return null;
            }
            byte[] buffer = new byte[102400];
            // For Play it reads one byte per call, so the loop can stop right at the header
            // terminator and leave the bytes after it unread in the stream. Other commands read up
            // to 5120 bytes per call.
            int chunkSize = 1;
            if (commandType != MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Play) {
                chunkSize = 5120;
            }
            int terminatorIndex = -1;
            int totalRead = 0;
            int read = 0;
            while ((read = stream.Read(buffer, totalRead, chunkSize)) > 0) {
                totalRead += read;
                // Keeps room for the next chunk: with a 102400-byte buffer and 5120-byte chunks,
                // the buffer doubles once totalRead passes 97280.
                while (totalRead + chunkSize > buffer.Length) {
                    System.Array.Resize(ref buffer, buffer.Length * 2);
                }
                if (commandType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Play) {
                    // Searches all bytes received so far after each read. The loop stops only on a
                    // match that starts after position 0.
                    terminatorIndex = ByteSearch.IndexOf2(buffer, terminator, 0, totalRead);
                    if (terminatorIndex > 0) {
                        break;
                    }
                }
                // When nothing is buffered it waits once for the timeout and stops if the stream
                // is still empty, so a reply ends at the first quiet gap of that length.
                if (!stream.DataAvailable) {
                    ThreadHelper.Wait(timeout);
                    if (!stream.DataAvailable) {
                        break;
                    }
                }
            }
            return System.Text.Encoding.ASCII.GetString(buffer, 0, totalRead);
        } catch (System.Exception ex) {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    public RtspParserBase6 State {
        get {
            return SessionState;
        }
    }

    public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType StreamType {
        get {
            return SessionState.StreamType;
        }
        set {
            SessionState.StreamType = value;
        }
    }

    /// <summary>
    /// The timeout that every handshake step passes to SendRequestAndReceive, which hands it on to
    /// ReceiveResponse.
    /// </summary>
    protected int ReadTimeout = 200;
    /// <summary>
    /// CR LF CR LF, the blank line that ends an RTSP header block; ReadResponse can be given it as
    /// the terminator.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[]{13, 10, 13, 10};
    protected string Host;
    protected int Port;
    protected string Path;
    protected bool EnableKeepAlive;
    protected bool EnableAuthentication;
    protected string Url;
    protected string ControlUrl;
    protected RtspParserBase6 SessionState;

    /// <summary>
    /// Stores the connection settings only. The streamType argument is not applied, and StreamType
    /// reads through SessionState.
    /// </summary>
    public RtspSessionBase5(string url, string controlUrl, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool enableKeepAlive, bool enableAuthentication) {
        Url = url;
        ControlUrl = controlUrl;
        Host = host;
        Port = port;
        Path = path;
        EnableKeepAlive = enableKeepAlive;
        EnableAuthentication = enableAuthentication;
    }

    public bool HasEndpoint {
        get {
            // True when either URL is non-empty.
            return !string.IsNullOrEmpty(Url) || !string.IsNullOrEmpty(ControlUrl);
        }
    }

    /// <summary>
    /// StreamType is checked only after DESCRIBE has succeeded, and a value of None ends the
    /// handshake with false.
    /// </summary>
    public virtual bool StartSession() {
        if (!SendOptions()) {
            return false;
        }
        if (!SendDescribe()) {
            return false;
        }
        if (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.None) {
            return false;
        }
        // VideoAndAudio sends both setups, video first, and a failed video setup skips the audio
        // setup.
        if (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly) {
            if (!SendSetupVideo()) {
                return false;
            }
        }
        if (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly) {
            if (!SendSetupAudio()) {
                return false;
            }
        }
        return SendPlay();
    }

    /// <summary>
    /// Exceptions thrown during teardown are logged and reported as false.
    /// </summary>
    public virtual bool StopSession() {
        try {
            return SendTeardown();
        } catch (System.Exception ex) {
            Logger.LogError2(ex, "");
            return false;
        }
    }

    public abstract void StartStreaming(System.Action<byte[], bool> videoHandler, System.Action<byte[], bool> audioHandler, System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// Returns true only if the exchange succeeds and ValidateOptionsResponse accepts the reply;
    /// the &amp;&amp; operator skips validation when the exchange fails. Unlike the other steps, it
    /// logs nothing.
    /// </summary>
    protected bool SendOptionsRequest() {
        string request = CreateOptionsRequest();
        string response = string.Empty;
        return SendRequestAndReceive(request, out response, ReadTimeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Options) && ValidateOptionsResponse(response);
    }

    /// <summary>
    /// The response is logged and validated only after the exchange succeeds.
    /// </summary>
    protected bool SendDescribe() {
        string request = CreateDescribeRequest();
        Logger.Log("Начинается отправление DESCRIBE." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        if (!SendRequestAndReceive(request, out response, ReadTimeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Describe)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос DESCRIBE." + System.Environment.NewLine + "Ответ: " + response);
        return ValidateDescribeResponse(response);
    }

    protected bool SendSetupVideo() {
        string request = CreateSetupVideoRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        if (!SendRequestAndReceive(request, out response, ReadTimeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.SetupVideo)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос SETUP VIDEO." + System.Environment.NewLine + "Ответ: " + response);
        return ValidateSetupVideoResponse(response);
    }

    protected bool SendSetupAudio() {
        string request = CreateSetupAudioRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        if (!SendRequestAndReceive(request, out response, ReadTimeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.SetupAudio)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос SETUP AUDIO." + System.Environment.NewLine + "Ответ: " + response);
        return ValidateSetupAudioResponse(response);
    }

    protected bool SendPlay() {
        string request = CreatePlayRequest();
        Logger.Log("Начинается отправление PLAY." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        if (!SendRequestAndReceive(request, out response, ReadTimeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Play)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос PLAY." + System.Environment.NewLine + "Ответ: " + response);
        return ValidatePlayResponse(response);
    }

    /// <summary>
    /// If the derived ReceiveResponse delegates to ReadResponse, which returns null for Teardown,
    /// this returns false even after the request has been sent.
    /// </summary>
    protected bool SendTeardown() {
        string request = CreateTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        if (!SendRequestAndReceive(request, out response, ReadTimeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Teardown)) {
            return false;
        }
        Logger.Log("Принят ответ на запрос TEARDOWN." + System.Environment.NewLine + "Ответ: " + response);
        return ValidateTeardownResponse(response);
    }

    protected abstract bool SendRequest(string request, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType);

    protected abstract string ReceiveResponse(int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType);

    protected abstract bool SendOptions();

    protected abstract string CreateOptionsRequest();

    protected abstract bool ValidateOptionsResponse(string response);

    protected abstract string CreateDescribeRequest();

    protected abstract bool ValidateDescribeResponse(string response);

    protected abstract string CreateSetupVideoRequest();

    protected abstract bool ValidateSetupVideoResponse(string response);

    protected abstract string CreateSetupAudioRequest();

    protected abstract bool ValidateSetupAudioResponse(string response);

    protected abstract string CreatePlayRequest();

    protected abstract bool ValidatePlayResponse(string response);

    protected abstract string CreateTeardownRequest();

    protected abstract bool ValidateTeardownResponse(string response);

    /// <summary>
    /// On a send failure or an exception before the receive, response stays empty. When
    /// ReceiveResponse returns null, response is null, and both cases return false. Exceptions from
    /// either abstract step are logged.
    /// </summary>
    protected bool SendRequestAndReceive(string request, out string response, int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType) {
        response = string.Empty;
        try {
            if (!SendRequest(request, commandType)) {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }
            if ((response = ReceiveResponse(timeout, commandType)) == null) {
                Logger.Log("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }
        } catch (System.Exception exception) {
            Logger.LogError2(exception, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
            return false;
        }
        return true;
    }
}
