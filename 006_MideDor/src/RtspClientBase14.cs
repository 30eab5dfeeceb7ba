/*
 * Drives an RTSP handshake with a camera. Connect runs OPTIONS, DESCRIBE, the SETUP steps the
 * stream type calls for, then PLAY, and stops at the first step that fails. Each step builds its
 * request, passes it through SendAndReceive and judges the reply, with building, checking and
 * transport all left to a subclass. SessionData carries state between steps, including the query
 * string, the content base and the stream type that picks the SETUPs. Requests are logged with the
 * Authorization header masked. The static SendData and ReceiveData work on a NetworkStream without
 * using instance state.
 */
using MideDor.DevCon.Acumen.Basic;
using MideDor.DevCon.Acumen.Basic.RTP;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public abstract class RtspClientBase14
{
    //##################################################################################
    protected string Host;
    protected int Port;
    /// <summary>
    /// Passed as the timeout to every ReadResponse call made by the handshake steps.
    /// </summary>
    protected int ReceiveTimeout = 200;
    protected string Path;
    protected bool UseTcp;
    protected bool AutoReconnect;
    /// <summary>
    /// CRLF CRLF is the blank line that ends an RTSP header block. ReceiveData uses such a
    /// terminator to stop reading a PLAY reply.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[] { (byte)13, (byte)10, (byte)13, (byte)10 };
    protected string UserName;
    protected string Password;
    protected AuthenticationType AuthMode;

    protected RtspSessionState4 SessionData;
    /// <summary>
    /// The constructor does not set SessionData, and StreamType and the handshake steps all read
    /// it, so it must be assigned before either is used.
    /// </summary>
    public RtspSessionState4 Session { get { return SessionData; } }
    //##################################################################################
    public RtspStreamType StreamType { get { return SessionData.StreamType; } set { SessionData.StreamType = value; } }

    //##################################################################################
    public RtspClientBase14(string userName, string password, RtspStreamType streamType, string host, int port, string path, bool useTcp, bool autoReconnect)
    {
        UserName = userName;
        Password = password;

        Host = host;
        Port = port;
        Path = path;
        UseTcp = useTcp;
        AutoReconnect = autoReconnect;
    }
    //##################################################################################
    public bool HasCredentials { get { if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password)) { return false; } else { return true; } } }
    //##################################################################################
    public abstract void StartReceiving(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, Action<byte[], bool> metadataHandler, Action<byte[]> rawHandler, CancellationToken token);

    //##################################################################################

    protected static string HideCredentials(string request)
    {
        if (string.IsNullOrEmpty(request)) return request;
        // Keeps "Authorization:", its spacing and the first word after it, and replaces the rest
        // of that line with " ***". For example, "Authorization: Digest username=..." becomes
        // "Authorization: Digest ***". The multiline and case-insensitive flags mask every such
        // header line in the request.
        return Regex.Replace(request, @"(?im)^(Authorization:[ \t]*\S+)[^\r\n]*", "$1 ***");
    }

    /// <summary>
    /// Sends the text as UTF-8 and reports failure instead of throwing. A null stream or empty text
    /// returns false without writing. The commandType argument is not used.
    /// </summary>
    public static bool SendData(NetworkStream stream, string packet, RtspCommandType commandType)
    {
        try
        {
            if (stream == null || string.IsNullOrEmpty(packet)) return false;
            byte[] request = System.Text.Encoding.UTF8.GetBytes(packet);
            stream.Write(request, 0, request.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + HideCredentials(packet));
            return false;
        }
    }

    /// <summary>
    /// Returns null without reading when the command is Teardown or the stream is null.
    /// </summary>
    public static string ReceiveData(NetworkStream stream, byte[] terminator, int timeout, RtspCommandType commandType)
    {
        try
        {
            if (stream == null || commandType == RtspCommandType.Teardown) return null;

            byte[] buffer = new byte[1024 * 100];
            int chunkSize;
            // The PLAY reply is read one byte at a time and reading stops as soon as the
            // terminator appears, so bytes after the header block stay in the stream. Other
            // replies are read in 5 KB chunks.
            if (commandType == RtspCommandType.Play)
            {
                chunkSize = 1;
            }
            else
            {
                chunkSize = 1024 * 5;
            }
            int terminatorIndex = -1;

            int totalRead = 0;
            int bytesRead = 0;
            while ((bytesRead = stream.Read(buffer, totalRead, chunkSize)) > 0)
            {
                // After counting the new bytes, the next line doubles the buffer until another
                // chunkSize read fits. For example, with a 102400-byte buffer and 5120-byte
                // chunks, reaching 97281 bytes read grows the buffer to 204800.
                totalRead += bytesRead;
                while (totalRead + chunkSize > buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
                if (commandType == RtspCommandType.Play)
                {
                    terminatorIndex = ByteSearch.IndexOf2(buffer, terminator, 0, totalRead);
                    // A match at index 0 does not count, so the terminator must follow at least
                    // one byte.
                    if (terminatorIndex > 0)
                    {
                        break;
                    }
                }
                // When nothing is buffered, the method waits once for the timeout and stops if
                // still nothing has arrived. Everything read so far is then decoded as UTF-8.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Wait(timeout);
                    if (!stream.DataAvailable) break;
                }
            }
            return Encoding.UTF8.GetString(buffer, 0, totalRead);
        }
        catch (Exception ex)
        {
            // Read errors are logged and turned into a null result.
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    //##################################################################################
    public virtual bool Connect()
    {

        // Each step returns false at the first failure, so later requests are not sent. The
        // connection opened by OpenTunnel is not closed here.
        if (!OpenTunnel())
        {
            return false;
        }
        if (!SendOptions())
        {
            return false;
        }
        if (!SendDescribe())
        {
            return false;
        }

        // StreamType is read after DESCRIBE, so its value at this point decides which SETUP steps
        // run. None ends the handshake with false.
        if (StreamType == RtspStreamType.None)
        {
            return false;
        }

        // Video SETUP runs for every type that includes video, and audio SETUP runs for the three
        // types with audio. VideoAndMetadata therefore sets up video only, and no metadata SETUP
        // is sent here.
        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly || StreamType == RtspStreamType.VideoaAndAudioAndMetadata || StreamType == RtspStreamType.VideoAndMetadata)
        {
            if (!SendSetupVideo())
            {
                return false;
            }
        }

        if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly || StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            if (!SendSetupAudio())
            {
                return false;
            }
        }

        if (!SendPlay())
        {
            return false;
        }

        return true;
    }

    //##################################################################################
    public virtual bool CloseConnections()
    {
        // Any exception from TEARDOWN is logged with an empty message and reported as false.
        try { return SendTeardown(); } catch (Exception ex) { Logger.LogError2(ex, ""); return false; }
    }

    //##################################################################################
    protected bool SendOptions()
    {
        string request = BuildOptionsRequest();

        string response = string.Empty;

        if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.Options)) { return false; }

        return CheckOptionsResponse(response);

    }

    //##################################################################################
    protected bool SendDescribe()
    {
        bool result = false;

        string request = string.Empty;
        string response = string.Empty;


        // Takes everything from the first '?' onward, so "/live?ch=1" gives "?ch=1". A '?' at
        // position 0 is ignored and the query stays empty.
        int queryIndex = Path.IndexOf("?");
        SessionData.QueryString = queryIndex > 0 ? Path.Substring(queryIndex) : "";

        request = BuildDescribeRequest();
        Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.Describe)) { return false; }
        Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

        result = CheckDescribeResponse(response);

        // One retry is made only when the first reply fails the check and AuthMode is not None.
        // The request is built again rather than resent, so the retry reflects the state after the
        // first check.
        if (!result && AuthMode != AuthenticationType.None)
        {
            request = BuildDescribeRequest();

            Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideCredentials(request));
            if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.Describe)) { return false; }
            Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

            result = CheckDescribeResponse(response);
        }
        return result;
    }

    //##################################################################################
    protected bool SendSetupVideo()
    {
        if (!SessionData.HasContentBase)
        {
            int index = Path.IndexOf("?");
            SessionData.ContentBaseUrl = string.Format("rtsp://{0}{1}", Host, index > 0 ? Path.Substring(0, index) : Path);
        }

        string request = BuildSetupRequest();

        Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        string response = string.Empty;

        if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.SetupVideo)) { return false; }
        Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);

        return CheckSetupResponse(response);

    }

    //##################################################################################
    protected bool SendSetupAudio()
    {
        string request = BuildSessionSetupRequest();

        Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string response = string.Empty;

        if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.SetupAudio)) { return false; }
        Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);

        return CheckSessionSetupResponse(response);
    }

    //##################################################################################
    protected bool SendSetupMetadata()
    {
        // Uses the second-setup builder and checker. Connect does not call this step.
        string request = BuildSecondSetupRequest();

        Logger.Log("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string response = string.Empty;

        if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.SetupMetadata)) { return false; }
        Logger.Log("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + response);

        return CheckSecondSetupResponse(response);
    }

    //##################################################################################
    protected bool SendPlay()
    {
        string request = BuildPlayRequest();

        Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string response = string.Empty;

        if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.Play)) { return false; }
        Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);

        return CheckPlayResponse(response);
    }

    //##################################################################################
    protected bool SendTeardown()
    {
        string request = BuildTeardownRequest();

        Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string response = string.Empty;

        // TEARDOWN goes through the same send-and-read path, so a failed read makes
        // CloseConnections report false.
        if (!SendAndReceive(request, out response, ReceiveTimeout, RtspCommandType.Teardown)) { return false; }
        Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);

        return CheckTeardownResponse(response);
    }

    //##################################################################################
    protected bool SendAndReceive(string request, out string response, int timeout, RtspCommandType commandType)
    {
        // Set first so the out value is empty, not null, on every failure path.
        response = string.Empty;
        try
        {
            if (!SendRequest(request, commandType))
            {
                Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }

            // Only a null reply counts as a read failure. An empty string passes here and is left
            // to the step's check method.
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
    /// Subclasses supply the transport, and every handshake step reaches the peer only through this
    /// pair.
    /// </summary>
    protected abstract bool SendRequest(string request, RtspCommandType commandType);
    protected abstract string ReadResponse(int timeout, RtspCommandType commandType);

    /// <summary>
    /// Called first by Connect. A false result stops the handshake before any request is sent.
    /// </summary>
    protected abstract bool OpenTunnel();
    protected abstract string BuildOptionsRequest();

    protected abstract bool CheckOptionsResponse(string response);
    protected abstract string BuildDescribeRequest();

    protected abstract bool CheckDescribeResponse(string response);
    protected abstract string BuildSetupRequest();

    protected abstract bool CheckSetupResponse(string response);
    protected abstract string BuildSessionSetupRequest();

    protected abstract bool CheckSessionSetupResponse(string response);
    protected abstract string BuildSecondSetupRequest();

    protected abstract bool CheckSecondSetupResponse(string response);
    protected abstract string BuildPlayRequest();

    protected abstract bool CheckPlayResponse(string response);
    protected abstract string BuildTeardownRequest();

    protected abstract bool CheckTeardownResponse(string response);
}
