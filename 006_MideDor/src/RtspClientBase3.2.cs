/*
 * Runs the client side of an RTSP session handshake, leaving request text, reply parsing and
 * transport to subclasses. Start opens the socket, sends DESCRIBE, then one SETUP for each track
 * that StreamType names, then PLAY, and it stops at the first step that fails. Every Request
 * method follows one pattern: build the text, log it, pass it to SendAndReceive (which calls
 * SendCommand and then ReceiveResponse), then give the reply to the matching parser. SessionState
 * carries the query string, content base and resolved stream type between steps, so it must be set
 * before Start. The static SendRequest and ReadResponse do the raw writes and reads on a
 * NetworkStream.
 */
using System.Text;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspClientBase3
{
    protected string Host;
    protected int Port;
    protected string Path;
    protected bool UseTcp;
    protected bool KeepAlive;
    protected string UserName;
    protected string Password;
    protected RtspParserBase2 SessionState;
    protected AuthenticationType Authentication;
    /// <summary>
    /// Every Request method passes this value as the wait for ReceiveResponse.
    /// </summary>
    protected int ResponseTimeout = 200;
    /// <summary>
    /// The four bytes form CR LF CR LF, the blank line that ends an RTSP header block.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[]
    {
        13,
        10,
        13,
        10
    };
    public RtspParserBase2 Session
    {
        get
        {
            return this.SessionState;
        }
    }
    /// <summary>
    /// Reads and writes SessionState directly, so it needs SessionState to be set.
    /// </summary>
    public RtspStreamType StreamType
    {
        get
        {
            return this.SessionState.ResolvedStreamType;
        }
        set
        {
            this.SessionState.ResolvedStreamType = value;
        }
    }
    /// <summary>
    /// b is the user name, c the password, f the host, m the port, p the path, s the TCP flag and t
    /// the keep-alive flag.
    /// </summary>
    public RtspClientBase3(string b, string c, RtspStreamType e, string f, int m, string p, bool s, bool t)
    {
        this.UserName = b;
        this.Password = c;
        this.Host = f;
        this.Port = m;
        this.Path = p;
        this.UseTcp = s;
        this.KeepAlive = t;
    }
    public bool HasCredentials
    {
        get
        {
            // False only when both are empty; a user name alone or a password alone counts as
            // credentials.
            if (string.IsNullOrEmpty(this.UserName) && string.IsNullOrEmpty(this.Password))
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// The order is socket, DESCRIBE, SETUPs, PLAY. For example, VideoAndAudio sets up video and
    /// then audio; VideoAndMetadata sets up video and then metadata; AudioOnly sets up audio only.
    /// </summary>
    public virtual bool Start()
    {
        bool socketOpened = this.OpenSocket();
        bool result;
        if (!socketOpened)
        {
            result = false;
        }
        else
        {
            bool described = this.RequestDescribe();
            if (!described)
            {
                result = false;
            }
            else
            {
                // StreamType is read after DESCRIBE, so its resolved value must be in place by the
                // time DESCRIBE finishes; None ends Start before any SETUP.
                if (this.StreamType == RtspStreamType.None)
                {
                    result = false;
                }
                else
                {
                    // Each group of types gets its own test, so one type can trigger several
                    // SETUPs, and any SETUP failure returns at once without PLAY.
                    if (this.StreamType == RtspStreamType.VideoAndAudio || this.StreamType == RtspStreamType.VideoOnly || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata || this.StreamType == RtspStreamType.VideoAndMetadata)
                    {
                        if (!this.RequestSetupVideo())
                        {
                            return false;
                        }
                    }
                    if (this.StreamType == RtspStreamType.VideoAndAudio || this.StreamType == RtspStreamType.AudioOnly || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
                    {
                        if (!this.RequestSetupAudio())
                        {
                            return false;
                        }
                    }
                    if (this.StreamType == RtspStreamType.VideoAndMetadata || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
                    {
                        if (!this.RequestSetupMetadata())
                        {
                            return false;
                        }
                    }
                    if (!this.RequestPlay())
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
        }
        return result;
    }
    public virtual bool Stop()
    {
        try
        {
            // An exception from the teardown exchange is logged and turned into false, so Stop
            // never throws from here.
            return this.RequestTeardown();
        }
        catch (System.Exception e)
        {
            Logger.LogError2(e, "");
        }
        return false;
    }
    /// <summary>
    /// Encodes the request text as UTF-8 and writes all of it in one call. A null stream or an
    /// empty request returns false without writing, and a write exception is logged and returns
    /// false.
    /// </summary>
    public static bool SendRequest(NetworkStream b, string c, RtspCommandType e)
    {
        try
        {
            if (b == null || string.IsNullOrEmpty(c))
            {
                return false;
            }
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(c);
            b.Write(requestBytes, 0, requestBytes.Length);
            return true;
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + c);
        }
        return false;
    }
    /// <summary>
    /// Reads one reply from the stream. It returns null for Teardown without reading, and null
    /// after a logged exception; it can return an empty string if the stream closes before any data
    /// arrives.
    /// </summary>
    public static string ReadResponse(NetworkStream b, byte[] c, int e, RtspCommandType f)
    {
        try
        {
            if (b == null || f == RtspCommandType.Teardown)
            {
                return null;
            }

            // Starts at 102400 bytes. With 5120-byte reads, the buffer first doubles to 204800
            // once more than 97280 bytes have arrived.
            byte[] buffer = new byte[102400];
            int readSize = 1;
            // For Play the read goes one byte at a time, so the loop can stop as soon as the
            // terminator c is complete and the bytes after it stay unread in the stream.
            if (f != RtspCommandType.Play)
            {
                readSize = 5120;
            }
            int terminatorIndex = -1;
            int received = 0;
            int bytesRead;
            // The loop ends when the stream reports end of data, when Play finds its terminator,
            // or when there is still nothing to read after one wait of e.
            while ((bytesRead = b.Read(buffer, received, readSize)) > 0)
            {
                received += bytesRead;
                // The buffer doubles until the next read of readSize bytes fits after what is already
                // held.
                while (received + readSize > buffer.Length)
                {
                    System.Array.Resize<byte>(ref buffer, buffer.Length * 2);
                }

                if (f == RtspCommandType.Play)
                {
                    terminatorIndex = ByteSearch.IndexOf2(buffer, c, 0, received);
                    // The check is terminatorIndex > 0, so a match at index 0 does not end the read.
                    if (terminatorIndex > 0)
                    {
                        break;
                    }
                }
                if (!b.DataAvailable)
                {
                    ThreadHelper.Wait(e);
                    if (!b.DataAvailable)
                    {
                        break;
                    }
                }
            }
            // Decodes every byte received as UTF-8, including the terminator when Play found one.
            return Encoding.UTF8.GetString(buffer, 0, received);
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
        }
        return null;
    }
    /// <summary>
    /// Builds, sends and parses OPTIONS; a failed exchange returns false without calling the
    /// parser.
    /// </summary>
    protected bool RequestOptions()
    {
        string request = this.BuildOptionsRequest();
        string response = string.Empty;
        bool sendFailed = !this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.Options);
        bool result;
        if (sendFailed)
        {
            result = false;
        }
        else
        {
            result = this.ParseOptionsResponse(response);
        }
        return result;
    }
    protected bool RequestDescribe()
    {
        bool described = false;
        string response = string.Empty;
        string request = string.Empty;
        // Everything from the first '?' onward, '?' included, is kept: "/live?ch=1" gives "?ch=1".
        // A '?' at index 0 is treated as no query.
        int queryStart = this.Path.IndexOf("?");
        if (queryStart > 0)
        {
            this.SessionState.QueryString = this.Path.Substring(queryStart);
        }
        else
        {
            this.SessionState.QueryString = "";
        }
        request = this.BuildDescribeRequest();
        Logger.Log("Начинается отправление DESCRIBE." + System.Environment.NewLine + "Запрос: " + request);
        bool sendFailed = !this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.Describe);
        bool result;
        if (sendFailed)
        {
            result = false;
        }
        else
        {
            Logger.Log("Принят ответ на запрос DESCRIBE." + System.Environment.NewLine + "Ответ: " + response);
            described = this.ParseDescribeResponse(response);
            // One retry at most. The request is rebuilt after parsing so that the second DESCRIBE
            // uses whatever session state the first reply produced.
            if (!described && this.Authentication != AuthenticationType.None)
            {
                request = this.BuildDescribeRequest();
                Logger.Log("Начинается отправление DESCRIBE." + System.Environment.NewLine + "Запрос: " + request);
                if (!this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.Describe))
                {
                    return false;
                }
                Logger.Log("Принят ответ на запрос DESCRIBE." + System.Environment.NewLine + "Ответ: " + response);
                described = this.ParseDescribeResponse(response);
            }
            result = described;
        }
        return result;
    }
    protected bool RequestSetupVideo()
    {
        if (!this.SessionState.HasContentBase)
        {
            int queryStart = this.Path.IndexOf("?");
            if (queryStart > 0)
            {
                this.SessionState.ContentBase = string.Format("rtsp://{0}{1}", this.Host, this.Path.Substring(0, queryStart));
            }
            else
            {
                this.SessionState.ContentBase = string.Format("rtsp://{0}{1}", this.Host, this.Path);
            }
        }

        string request = this.BuildSetupVideoRequest();
        Logger.Log("Начинается отправление SETUP VIDEO." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        bool sendFailed = !this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.SetupVideo);
        bool result;
        if (sendFailed)
        {
            result = false;
        }
        else
        {
            Logger.Log("Принят ответ на запрос SETUP VIDEO." + System.Environment.NewLine + "Ответ: " + response);
            result = this.ParseSetupVideoResponse(response);
        }
        return result;
    }
    /// <summary>
    /// Same pattern as the video SETUP, but with no content-base fallback, so it relies on the
    /// state left by the earlier steps.
    /// </summary>
    protected bool RequestSetupAudio()
    {
        string request = this.BuildSetupAudioRequest();
        Logger.Log("Начинается отправление SETUP AUDIO." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        bool sendFailed = !this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.SetupAudio);
        bool result;
        if (sendFailed)
        {
            result = false;
        }
        else
        {
            Logger.Log("Принят ответ на запрос SETUP AUDIO." + System.Environment.NewLine + "Ответ: " + response);
            result = this.ParseSetupAudioResponse(response);
        }
        return result;
    }
    protected bool RequestSetupMetadata()
    {
        string request = this.BuildSetupMetadataRequest();
        Logger.Log("Начинается отправление SETUP METADATA." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        bool sendFailed = !this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.SetupMetadata);
        bool result;
        if (sendFailed)
        {
            result = false;
        }
        else
        {
            Logger.Log("Принят ответ на запрос SETUP METADATA." + System.Environment.NewLine + "Ответ: " + response);
            result = this.ParseSetupMetadataResponse(response);
        }
        return result;
    }
    /// <summary>
    /// Start runs PLAY only after every SETUP that StreamType calls for has succeeded.
    /// </summary>
    protected bool RequestPlay()
    {
        string request = this.BuildPlayRequest();
        Logger.Log("Начинается отправление PLAY." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        bool sendFailed = !this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.Play);
        bool result;
        if (sendFailed)
        {
            result = false;
        }
        else
        {
            Logger.Log("Принят ответ на запрос PLAY." + System.Environment.NewLine + "Ответ: " + response);
            result = this.ParsePlayResponse(response);
        }
        return result;
    }
    /// <summary>
    /// Returns false if the exchange fails, so Stop reports false as well.
    /// </summary>
    protected bool RequestTeardown()
    {
        string request = this.BuildTeardownRequest();
        Logger.Log("Начинается отправление TEARDOWN." + System.Environment.NewLine + "Запрос: " + request);
        string response = string.Empty;
        bool sendFailed = !this.SendAndReceive(request, out response, this.ResponseTimeout, RtspCommandType.Teardown);
        bool result;
        if (sendFailed)
        {
            result = false;
        }
        else
        {
            Logger.Log("Принят ответ на запрос TEARDOWN." + System.Environment.NewLine + "Ответ: " + response);
            result = this.ParseTeardownResponse(response);
        }
        return result;
    }
    /// <summary>
    /// c is set to empty first so it has a value on every failure path; a null or empty reply
    /// counts as failure, and any exception from the subclass transport is logged and returns
    /// false.
    /// </summary>
    protected bool SendAndReceive(string b, out string c, int e, RtspCommandType f)
    {
        c = string.Empty;
        try
        {
            bool sendFailed = !this.SendCommand(b, f);
            bool result;
            if (sendFailed)
            {
                Logger.Log("Неудача при посылке сообщения " + f.ToString() + " камере по протоколу RTSP.");
                result = false;
            }
            else
            {
                if (string.IsNullOrEmpty(c = this.ReceiveResponse(e, f)))
                {
                    Logger.Log("Неудача при приеме сообщения " + f.ToString() + " с камеры по протоколу RTSP.");
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
        }
        return false;
    }
    /// <summary>
    /// Each parser's result decides whether the Request method that called it, and so the Start
    /// sequence, continues.
    /// </summary>
    protected abstract bool ParseOptionsResponse(string c);
    protected abstract bool ParsePlayResponse(string c);
    protected abstract bool ParseDescribeResponse(string c);
    protected abstract bool ParseSetupAudioResponse(string c);
    protected abstract bool ParseSetupVideoResponse(string c);
    protected abstract bool ParseSetupMetadataResponse(string c);
    protected abstract bool ParseTeardownResponse(string c);
    /// <summary>
    /// The transport primitives that SendAndReceive calls: send the text, then return the reply,
    /// with null or empty meaning failure.
    /// </summary>
    protected abstract bool SendCommand(string b, RtspCommandType e);
    protected abstract string ReceiveResponse(int e, RtspCommandType f);
    protected abstract string BuildSetupVideoRequest();
    protected abstract string BuildSetupAudioRequest();
    protected abstract string BuildSetupMetadataRequest();
    protected abstract string BuildOptionsRequest();
    protected abstract string BuildDescribeRequest();
    protected abstract string BuildPlayRequest();
    protected abstract string BuildTeardownRequest();
    /// <summary>
    /// Called first by Start; false ends Start before any request is sent.
    /// </summary>
    protected abstract bool OpenSocket();
    public abstract void StartReceiving(System.Action<byte[], bool> c, System.Action<byte[], bool> e, System.Action<byte[], bool> f, System.Action<byte[]> m, System.Threading.CancellationToken p);
}
