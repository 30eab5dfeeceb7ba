using System;
using System.Threading;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
/// <summary>
/// RTSP Connection class, it performs all the processing of the Cameras via the RTSP protocol.
/// </summary>
public abstract class RtspConnection
{
    protected string Host;
    protected int Port;
    protected string Path;
    protected bool KeepAliveEnabled;
    protected bool AlternateMode;
    protected string ServerAddress;
    protected string ServerUrl;
    /// <summary>
    /// Dynamic Authentication Type - basic or digest.
    /// </summary>
    protected AuthenticationType AuthenticationMethod;
    protected int TimeoutMs = 1000;
    /// <summary>
    /// The blank line that ends an RTSP header block.
    /// </summary>
    protected byte[] HeaderTerminator = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A }; // mark \r\n\r\n
    /// <summary>
    /// This constructor never assigns Session. It must be set before StreamType, DispatchDescribe
    /// or SendSetupVideo are used, or they throw NullReferenceException.
    /// </summary>
    protected RtspSessionState Session;
    /// <summary>
    /// It performs the task of receiving and processing data from Cameras in the form of streams for the Adapter via available transports.
    /// </summary>
    public abstract void StartReceiving(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, Action<byte[], bool> metadataHandler, Action<byte[]> rawDataHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Sends messages to the cameras per RTSP.
    /// </summary>
    protected abstract bool SendCommand(string request, RtspCommandType commandType);

    /// <summary>
    /// Reads messages from cameras via RTSP.
    /// </summary>
    protected abstract string ReceiveResponse(int timeout, RtspCommandType commandType);

    /// <summary>
    /// Trying to send an OPTIONS Rtsp command to the camera.
    /// </summary>
    protected abstract bool Connect();
    protected abstract string BuildOptionsRequest();
    protected abstract bool ProcessOptionsAnswer(string answer);
    protected abstract string BuildDescribeRequest();
    protected abstract bool ProcessDescribeAnswer(string answer);
    protected abstract string BuildSetupVideoRequest();
    protected abstract bool ProcessSetupVideoAnswer(string answer);
    protected abstract string BuildSetupAudioRequest();
    protected abstract bool ProcessSetupAudioAnswer(string answer);
    protected abstract string BuildSetupMetadataRequest();
    protected abstract bool ProcessSetupMetadataAnswer(string answer);
    protected abstract string BuildPlayRequest();
    protected abstract bool ProcessPlayAnswer(string answer);
    protected abstract string BuildTeardownRequest();
    protected abstract bool ProcessTeardownAnswer(string answer);

    /// <summary>
    /// Sends messages to the cameras via a stream. The main method that sends messages. 
    /// </summary>
    /// <param name="stream">The channel through which the message will be transmitted.</param>
    /// <param name="message">The text of the message.</param>
    public static bool WriteRequest(NetworkStream stream, string message, RtspCommandType commandType)
    {
        try
        {
            // Nothing is written for a null stream or an empty message, and the caller just gets
            // false.
            if (stream == null || string.IsNullOrEmpty(message))
            {
                return false;
            }
            byte[] data = Encoding.UTF8.GetBytes(message);
            stream.Write(data, 0, data.Length);

            return true;
        }
        catch (Exception exc)
        {
            // The request is redacted before logging because it may carry an Authorization header.
            Logger.Error(exc, "Error When sending data to the RTSP: \n protocol" + RedactCredentials(message));
            return false;
        }
    }
    /// <summary>
    /// Reads messages from the cameras per stream.
    /// </summary>
    /// <param name="stream">The channel from which we will get the message.</param>
    /// <param name="terminator">The byte sequence that ends the answer to PLAY.</param>
    /// <param name="timeout">How long will we wait for the message?</param>
    /// <param name="commandType">What kind of message. </param>
    public static string ReadResponse(NetworkStream stream, byte[] terminator, int timeout, RtspCommandType commandType)
    {
        try
        {
            // No TEARDOWN reply is read here, and the caller gets null.
            if (stream == null || commandType == RtspCommandType.Teardown)
            {
                return null;
            }
            byte[] buffer = new byte[1024 * 100]; // 100kb
            // PLAY replies are read one byte at a time so the loop can stop right after the header
            // terminator. Bytes the camera sends after the PLAY reply stay in the stream instead
            // of landing in this string. Other replies use 5120-byte reads.
            int chunkSize = 1;
            if (commandType != RtspCommandType.Play)
            {
                chunkSize = 1024 * 5;
            }
            int terminatorIndex = -1;
            int totalRead = 0;
            int bytesRead = 0;
            while ((bytesRead = stream.Read(buffer, totalRead, chunkSize)) > 0)
            {
                totalRead += bytesRead;
                // Keeps room for one more full chunk before the next Read. With 5120-byte chunks,
                // the 102400-byte buffer doubles to 204800 once more than 97280 bytes have been
                // read.
                while (totalRead + chunkSize > buffer.Length)
                {
                    Array.Resize(ref buffer, buffer.Length * 2);
                }
                if (commandType == RtspCommandType.Play)
                {
                    terminatorIndex = RtspResponseParser.IndexOf(buffer, terminator, 0, totalRead);
                    // A match ends the read only when it starts after the first byte of the
                    // buffer.
                    if (terminatorIndex > 0)
                    {
                        break;
                    }
                }
                
                // A reply counts as complete when nothing is buffered and still nothing is
                // buffered after waiting timeout ms once more. Every reply that ends cleanly costs
                // at least one full wait, 1000 ms with TimeoutMs. For non-PLAY commands this, or a
                // closed stream, is the only way the loop ends.
                if (!stream.DataAvailable)
                {
                    ThreadHelper.Sleep(timeout);
                    if (!stream.DataAvailable)
                    {
                        break;
                    }
                }
            }
            // Only the bytes actually read are decoded. If the first Read returns 0, the result is
            // an empty string, which SendAndReceive treats as a failed exchange.
            return Encoding.UTF8.GetString(buffer, 0, totalRead);
        }
        catch (Exception exc)
        {
            // Any read error, including a closed socket, is logged and returned as null rather
            // than thrown.
            Logger.Error(exc, "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
            return null;
        }
    }
    /// <summary>
    /// The main setting of the RTSP connection. Connect to the camera via the RTSP protocol, contains all the data for interacting with the cameras.
    /// </summary>
    public RtspSessionState Session2
    {
        get
        {
            return Session;
        }
    }
    /// <summary>
    /// The type of stream received from the camera via the RTSP protocol.
    /// </summary>
    public NetworkStreamType StreamType
    {
        get
        {
            return Session.StreamType;
        }
        set
        {
            Session.StreamType = value;
        }
    }
    /// <summary>
    /// Main class constructor RtspConnection. Just init some standard variables.
    /// </summary>
    public RtspConnection(string serverAddress, string serverUrl, NetworkStreamType streamType, string host, Int32 port, string path, bool keepAliveEnabled, bool alternateMode)
    {
        ServerAddress = serverAddress;
        ServerUrl = serverUrl;
        Host = host;
        Port = port;
        Path = path;
        KeepAliveEnabled = keepAliveEnabled;
        AlternateMode = alternateMode;
    }
    /// <summary>
    /// Returns true if the server address or the server URL is set.
    /// </summary>
    public bool HasAddress
    {
        get
        {
            if (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ServerUrl))
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// It performs the entire sequence of commands for sending to the cameras via the RTSP protocol (OPTIONS -> DESCRIBE - > SETUP -> PLAY).
    /// </summary>
    public virtual bool ValidateSetup()
    {
        // VI-Options
        if (!Connect())
        {
            return false;
        }

        // VII-Describe
        if (!DispatchDescribe())
        {
            return false;
        }

        // VIII-Setup
        if (StreamType == NetworkStreamType.Undefined)
        {
            return false;
        }

        // VIII-Video && VII-Describe.Options
        if ((StreamType == NetworkStreamType.VideoAndAudio) || (StreamType == NetworkStreamType.VideoOnly)
            || (StreamType == NetworkStreamType.VideoaAndAudioAndMetadata) || (StreamType == NetworkStreamType.VideoAndMetadata))
        {
            if (!SendSetupVideo())
            {
                return false;
            }
        }

        // VIII-Audio && VII-Describe.Options
        if ((StreamType == NetworkStreamType.VideoAndAudio) || (StreamType == NetworkStreamType.AudioOnly)
           || (StreamType == NetworkStreamType.VideoaAndAudioAndMetadata))
        {
            if (!SendSetupAudio()) 
            {
                return false;
            }
        }

        // VIII-Metadata && VII-Describe.Options
        if ((StreamType == NetworkStreamType.VideoAndMetadata) || (StreamType == NetworkStreamType.VideoaAndAudioAndMetadata))
        {
            if (!SendSetupMetadata()) 
            {
                return false;
            }
        }

        // IX-Play
        if (!SendPlay())
        {
            return false;
        }
        
        return true;
    }
    /// <summary>
    /// It closes the stream with the camera via the RTSP protocol.
    /// </summary>
    public virtual bool TryTeardown()
    {
        try
        {
            return SendTeardown();            
        }
        catch (Exception exc)
        {
            // Any exception from building, sending or processing TEARDOWN ends here as false.
            Logger.Error(exc, "");
            return false;
        }
    }
    /// <summary>
    /// Performs sending of an OPTION request and reads the RTSP response for OPTION.
    /// </summary>
    protected bool SendOptions()
    {
        string request = BuildOptionsRequest();
        Logger.Info($"It begins the administration of Options.{Environment.NewLine}Request: {RedactCredentials(request)}");

        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.Options))
        {
            return false;
        }

        Logger.Info($"Accepted an answer to the Options request.{Environment.NewLine}Answer: {answer}");

        return ProcessOptionsAnswer(answer);
    }
    /// <summary>
    /// Sends a DESCRIBE request and reads the RTSP response for DESCRIBE.
    /// </summary>
    protected bool DispatchDescribe()
    {
        bool isValid = false;
        string answer = string.Empty;
        string request = string.Empty;

        // Path must not be null. The query keeps its leading '?', so "/stream1?ch=2" gives
        // "?ch=2". A '?' at index 0 is not taken as a query, so "?ch=2" gives "".
        int queryIndex = Path.IndexOf("?");
        Session.QueryString = queryIndex > 0 ? Path.Substring(queryIndex) : "";

        request = BuildDescribeRequest();
        Logger.Info($"It begins the dispatch of Describe.{Environment.NewLine}Request: {RedactCredentials(request)}");

        if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.Describe))
        {
            return false;
        }

        Logger.Info($"Accepted the answer to the Describe request.{Environment.NewLine}Answer: {answer}");
        isValid = ProcessDescribeAnswer(answer);

        // Test for new authentication method (Basic or Digest). The camera has requested a reauthentication.
        if (!isValid && AuthenticationMethod != AuthenticationType.NotSet)
        {
            request = BuildDescribeRequest();
            Logger.Info($"It begins the dispatch of Describe.{Environment.NewLine}Request: {RedactCredentials(request)}");

            if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.Describe))
            {
                return false;
            }

            Logger.Info($"Accepted the answer to the Describe request.{Environment.NewLine}Answer: {answer}");
            isValid = ProcessDescribeAnswer(answer);
        }
        return isValid;
    }
    /// <summary>
    /// Sends a SETUP Video request per RTSP and reads the RTSP SETUP Video response.
    /// </summary>
    protected bool SendSetupVideo()
    {
        if (!Session.HasControlUrl)
        {

            int queryIndex = Path.IndexOf("?");
            Session.ControlUrl = string.Format("rtsp://{0}{1}", Host, queryIndex > 0 ? Path.Substring(0, queryIndex) : Path);
        }
        
        string request = BuildSetupVideoRequest();
        Logger.Info($"The send of Setup Video begins.{Environment.NewLine}Request: {RedactCredentials(request)}");

        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.SetupVideo))
        {
            return false;
        }

        Logger.Info($"Accepted the answer to the SETUP Video request.{Environment.NewLine}Answer: {answer}");
      
        return ProcessSetupVideoAnswer(answer);
    }
    /// <summary>
    /// Sends a SETUP Audio message per RTSP and reads the RTSP SETUP Audio response.
    /// </summary>
    protected bool SendSetupAudio()
    {
        string request = BuildSetupAudioRequest();
        Logger.Info($"The send of Setup Audio begins.{Environment.NewLine}Request: {RedactCredentials(request)}");

        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.SetupAudio))
        {
            return false;
        }

        Logger.Info($"Accepted the answer to the SETUP AUDIO request.{Environment.NewLine}Answer: {answer}");

        return ProcessSetupAudioAnswer(answer);
    }
    /// <summary>
    /// Sends SETUP Metadata per RTSP and reads a RTSP response for SETUP Metadata.
    /// </summary>
    protected bool SendSetupMetadata()
    {
        string request = BuildSetupMetadataRequest();
        Logger.Info($"It begins the administration of Setup Metadata.{Environment.NewLine}Request: {RedactCredentials(request)}");

        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.SetupMetadata))
        {
            return false;
        }

        Logger.Info($"Accepted the answer to the request of Setup Metadata.{Environment.NewLine}Answer: {answer}");

        return ProcessSetupMetadataAnswer(answer);
    }
    /// <summary>
    /// Sends PLAY via RTSP and reads a PLAY response via RTSP.
    /// </summary>
    protected bool SendPlay()
    {
        string request = BuildPlayRequest();
        Logger.Info($"Becoming PLAY starts.{Environment.NewLine}Request: {RedactCredentials(request)}");

        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.Play))
        {
            return false;
        }

        Logger.Info($"Accepted the answer to the Play request.{Environment.NewLine}Answer: {answer}");
       
        return ProcessPlayAnswer(answer);
    }
    /// <summary>
    /// Sends TEARDOWN via RTSP and reads the TEARDOWN response via RTSP.
    /// </summary>
    protected bool SendTeardown()
    {
        string request = BuildTeardownRequest();
        Logger.Info($"Tearing Teardown begins.{Environment.NewLine}Request: {RedactCredentials(request)}");

        string answer = string.Empty;
        if (!SendAndReceive(request, out answer, TimeoutMs, RtspCommandType.Teardown))
        {
            return false;
        }

        Logger.Info($"Accepted the answer to the Teardown request.{Environment.NewLine}Answer: {answer}");
      
        return ProcessTeardownAnswer(answer);
    }
    /// <summary>
    /// The main logical method for exchanging messages via the RTSP protocol: a message is sent first, followed by a reply.
    /// </summary>
    protected bool SendAndReceive(string request, out string answer, int timeout, RtspCommandType commandType)
    {
        answer = string.Empty;
        try
        {
            if (!SendCommand(request, commandType))
            {
                Logger.Info($"Failure when sending a message {commandType.ToString()} Cameras according to the RTSP protocol.");
                return false;
            }
            // A null answer counts as a failure just like an empty one, and in that case answer is
            // null when this returns.
            if (string.IsNullOrEmpty(answer = ReceiveResponse(timeout, commandType)))
            {
                Logger.Info($"Failure when receiving a message {commandType.ToString()} From the camera via the RTSP protocol.");
                return false;
            }
        }
        catch (Exception exc)
        {
            Logger.Error(exc, "Error with network interaction with the camera via the RTSP protocol.");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Hides the credentials of Authorization headers in a message before it is logged.
    /// </summary>
    private static string RedactCredentials(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return message;
        }
        // Multiline and case-insensitive. On each Authorization line it keeps the header name and
        // the first word after it and masks the rest of that line. "Authorization: Basic abc"
        // becomes "Authorization: Basic ***", and other lines are left unchanged.
        return Regex.Replace(message, @"(?im)^(Authorization:[ \t]*\S+)[^\r\n]*", "$1 ***");
    }
}
