/*
 * Connects to a camera's CGI interface over HTTP and turns its continuous response into byte
 * chunks for each channel. Open runs three steps in order: a probe command, then a channel
 * selection whose reply yields the session id, then a long-lived GET for the stream that carries
 * that id. StartReceiving builds one handler per requested stream kind and passes the open
 * response stream to a packet reader. The reader also gets nalpsParser, which decodes frame
 * headers with FramesParser, and videoDataAction, which forwards chunks to handlers whose Marker
 * matches. Close releases the request, stream and response in turn.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using ChunkReader4 = SingleParserV12;
using ParsedChunk = SegmentHeader;

public class CgiStreamClient
{
    #region Variables

    /// <summary>
    /// Request for the long-lived stream, kept so that Close can abort it.
    /// </summary>
    protected HttpWebRequest webRequest = null;
   
    protected HttpWebResponse webResponseInstance = null;

    protected Stream responseStream = null;

    protected string host;

    protected int port;

    protected string streamPath;

    protected bool isNarrow;

    protected NetworkCredential credentials;

    protected int timeoutMs;

    protected int channel;

    /// <summary>
    /// Set by SelectChannel from the CID field of its reply and embedded in the stream URL by
    /// OpenStream, so SelectChannel must succeed first.
    /// </summary>
    protected string sessionId;

    protected StreamOptions5 options;

    /// <summary>
    /// videoDataAction scans this list for every chunk that arrives.
    /// </summary>
    protected List<ChunkHandler> subscriptions;

    #endregion Variables


    #region Methods

    /// <summary>
    /// Stores settings only, and no network traffic happens until Open; video and audio become the
    /// markers that StartReceiving gives to the video and audio handlers.
    /// </summary>
    public CgiStreamClient(NetworkCredential cred, string addr, int prt, int camN, bool narrow, int t, EanStreamType stype, byte video, byte audio)
    {
        credentials = cred;
        host = addr;
        port = prt;
        channel = camN;
        isNarrow = narrow;
        timeoutMs = t;
        options = new StreamOptions5();
        options.streamType = stype;
        options.videoChannel = video;
        options.audioChannel = audio;
    }

    /// <summary>
    /// A failing step leaves the later ones unrun, so a failed probe never sends a channel
    /// selection.
    /// </summary>
    public virtual bool Open()
    {
        if (!CheckConnection())
        {
            return false;
        }
    
        if (!SelectChannel(channel))
        {
            return false;
        }
        if (!OpenStream())
        {
            return false;
        }
        return true;
    }

    protected bool OpenStream()
    {
        try
        {
            streamPath = "/cgi-bin/cgiStream?sessionid=" + sessionId + "&video=1";
            var url = string.Format("http://{0}:{1}{2}", host, port, streamPath);
            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + url);
            webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            webRequest.Method = "GET";
            webRequest.UserAgent = ClientInfo.UserAgent;
            webRequest.Timeout = this.timeoutMs;
            webRequest.ReadWriteTimeout = this.timeoutMs;

            if (ClientInfo.CamerasWithoutProxy())
            {
                webRequest.Proxy = null;
            }

            // A Basic Authorization header is added when either the user name or the password is
            // non-empty; when both are empty, no header is sent.
            if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
            {
                var authHeaderValue = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
                webRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authHeaderValue));
            }
            // GetResponse returns once the headers arrive, and the body stays open in
            // responseStream for the packet reader.
            webResponseInstance = (HttpWebResponse)webRequest.GetResponse();
            responseStream = webResponseInstance.GetResponseStream();
            return true;
        }
        catch (Exception e)
        {
            // The failure is logged and reported as false; fields set before it stay set, which
            // Close tolerates by checking each one for null.
            ErrorLogger.LogError(e, "");
            return false;
        }
    }

    protected bool CheckConnection()
    {
        // Only the presence of a reply matters here, and its content is not examined; SendCommand
        // returns null on any error.
        string resultString = SendCommand("/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>");
        if (resultString == null)
        {
            return false;
        }            
        return true;
    }

    protected virtual bool SelectChannel(int cameraNumber)
    {
        // The camera number follows a literal 0 on both sides of the colon, so camera 3 gives
        // 03:03 and camera 12 gives 012:012.
        string resultString = SendCommand("/cgi-bin/cgiStream?video=2&xml=<CMD>00010601<LIVEV><STREAM>0" + cameraNumber.ToString() + ":0" + cameraNumber.ToString() + "</STREAM></LIVEV><LIVEA><CHANNEL>1</CHANNEL></LIVEA><LIVEEVENT>OFF</LIVEEVENT></CMD>");
        sessionId = TextParser.GetFieldValue(resultString, "CID", new char[] { '>' }, new char[] { '<' });
        // A missing or empty CID makes Open fail before the stream request is made.
        if (string.IsNullOrEmpty(sessionId))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each resource is nulled after release, so repeated calls do nothing more. The request is
    /// aborted before the stream and response are closed, and errors are logged, not rethrown.
    /// </summary>
    public virtual void Close()
    {
        try
        {
            if (webRequest != null)
            {
                webRequest.Abort();
                webRequest = null;
            }
            if (responseStream != null)
            {
                responseStream.Close();
                responseStream = null;
            }
            if (webResponseInstance != null)
            {
                webResponseInstance.Close();
                webResponseInstance = null;
            }
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "");
        }
    }

    protected ChunkReader4 packetReceiver;

    public virtual void StartReceiving(
        Action<ByteDataChunk> videoAction,
        Action<ByteDataChunk> audioAction,
        Action<ByteDataChunk> motionAction,
        System.Threading.CancellationToken cancellationToken)
    {
        // Rebuilt on every call, so handlers from an earlier call are dropped.
        subscriptions = new List<ChunkHandler>();

        // VideoAndAudio adds two handlers, video first, while VideoOnly and AudioOnly add one
        // each.
        if (options.streamType == EanStreamType.VideoAndAudio || options.streamType == EanStreamType.VideoOnly)
        {
            var parser = new ChunkHandler(videoAction, options.videoChannel);
            subscriptions.Add(parser);
        }
        if (options.streamType == EanStreamType.VideoAndAudio || options.streamType == EanStreamType.AudioOnly)
        {
            var parser = new ChunkHandler(audioAction, options.audioChannel);
            subscriptions.Add(parser);
        }
        // MotionDetection adds only the motion handler.
        if (options.streamType == EanStreamType.MotionDetection)
        {
            var parser = new ChunkHandler(motionAction, options.motionChannel);
            subscriptions.Add(parser);
        }
        // Any other stream type leaves the list empty and ends in the exception below instead of
        // reading the stream.
        if (subscriptions.Count > 0)
        {
            // Reads from the responseStream that Open created, so Open must have succeeded first.
            packetReceiver = new ChunkReader4(responseStream, nalpsParser, videoDataAction, FramesParser.headerSize, FramesParser.syncWord);
            packetReceiver.ProcessPackets(cancellationToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных");
        }
    }

    /// <summary>
    /// Reads the header at the chunk's start. The second argument, totalLength -
    /// HeaderInfoSizeBytes - 4, always equals headerSize (48), because totalLength is built as 48 +
    /// HeaderInfoSizeBytes + 4.
    /// </summary>
    ParsedChunk nalpsParser(ByteDataChunk b)
    {
        var nh = new FramesParser(b.Buffer, b.BeginOffset, FramesParser.headerSize);
        return new ParsedChunk(
            nh.BeginHeaderBytes, nh.totalLength - nh.HeaderInfoSizeBytes - 4, 0,
            nh.HeaderInfoSizeBytes,
            nh.totalLength, nh.frameType);
    }

    /// <summary>
    /// Gives a new ByteDataChunk over the same buffer to every handler whose Marker equals
    /// streamOffset; handlers with duplicate markers each get one, and chunks with no matching
    /// marker are dropped.
    /// </summary>
    void videoDataAction(ByteDataChunk b, byte streamOffset)
    {
        foreach (var p in subscriptions)
        {
            if (p.Marker == streamOffset)
            {
                p.Handler(new ByteDataChunk(b.Buffer, b.BeginOffset - b.Length - 4, b.Length));
            }
        }
    }

    /// <summary>
    /// Sends one GET and returns the whole body as ASCII text, or logs and returns null if anything
    /// fails, a failed connect or read included.
    /// </summary>
    protected string SendCommand(string url)
    {
        try
        {
            var fullUrl = string.Format("http://{0}:{1}{2}", host, port, url);
            var webRequest = (HttpWebRequest)HttpWebRequest.Create(fullUrl);
            webRequest.Method = "GET";
            webRequest.UserAgent = ClientInfo.UserAgent;
            webRequest.Timeout = this.timeoutMs;
            webRequest.ReadWriteTimeout = this.timeoutMs;

            if (ClientInfo.CamerasWithoutProxy())
            {
                webRequest.Proxy = null;
            }

            if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
            {
                var authHeaderValue = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
                webRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authHeaderValue));
            }
            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + fullUrl);
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Stream dataStream = null;
            // Reads go into a 100 KB buffer in steps of up to 5120 bytes. After each read the
            // buffer doubles until 5120 more bytes fit: at offset 97281, 97281 + 5120 exceeds
            // 102400, so the buffer grows to 204800.
            byte[] bytes = new byte[1024 * 100];
            int bufferSize = 5120;
            int offset = 0;
            int bytesRead = 0;
            try
            {
                dataStream = webResponse.GetResponseStream();
                while ((bytesRead = dataStream.Read(bytes, offset, bufferSize)) > 0)
                {
                    offset += bytesRead;
                    while ((offset + bufferSize) > bytes.Length)
                    {
                        Array.Resize(ref bytes, bytes.Length * 2);
                    }
                }
            }
            catch
            {
                // On a read error the stream and response are closed and the exception is
                // rethrown, so the outer catch logs it.
                if (dataStream != null)
                {
                    dataStream.Close();
                }
                webResponse.Close();
                throw;
            }
            webRequest.Abort();
            webRequest = null;
            dataStream.Close();
            dataStream = null;
            webResponse.Close();
            webResponse = null;
            // Only the offset bytes actually read are decoded.
            return Encoding.ASCII.GetString(bytes, 0, offset);
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "");
            return null;
        }
    }

    #endregion Methods
}

/// <summary>
/// Decodes one frame header. The first four bytes, read big-endian, give marker and are also copied
/// raw; bytes 4 to 7 give the payload size, and byte 15 gives the frame type.
/// </summary>
public class FramesParser
{
    public readonly int marker;
    public readonly byte[] BeginHeaderBytes;
    public readonly int HeaderInfoSizeBytes;
    public readonly int totalLength;
    public readonly byte frameType;
    public FramesParser(byte[] bheader, int start, int headerLength)
    {
        // Rejects a null buffer, a negative start, a requested length below 48, or a buffer with
        // fewer than headerLength bytes left after start.
        if (bheader == null || start < 0 || headerLength < headerSize || bheader.Length - start < headerLength)
        {
            throw new InvalidDataException("Frame header is incomplete");
        }
        marker = (bheader[start] << 24) | (bheader[start + 1] << 16) | (bheader[start + 2] << 8) | (bheader[start + 3]);
        BeginHeaderBytes = new byte[syncWord.Length];
        Buffer.BlockCopy(bheader, start, BeginHeaderBytes, 0, syncWord.Length);
        // Big-endian, so bytes 00 00 03 E8 give 1000 and totalLength becomes 48 + 1000 + 4 = 1052.
        // A set top bit makes the value negative, which the check below rejects.
        HeaderInfoSizeBytes = (bheader[start + 4] << 24) | (bheader[start + 5] << 16) | (bheader[start + 6] << 8) | (bheader[start + 7]);
        // The upper bound keeps 48 + size + 4 from overflowing int.
        if (HeaderInfoSizeBytes < 0 || HeaderInfoSizeBytes > int.MaxValue - headerSize - 4)
        {
            throw new InvalidDataException("Frame length is out of range: " + HeaderInfoSizeBytes);
        }
        totalLength = headerSize + HeaderInfoSizeBytes + 4;
        
        // Pairs of values are folded into one: 0x86 reports as 0x85 and 0x82 as 0x81, while any
        // other byte passes through unchanged.
        var streamOffset = bheader[start + 15];
        if (streamOffset == (byte)0x85 || streamOffset == (byte)0x86)
        {
            frameType = (byte)0x85;
        }
        else if (streamOffset == (byte)0x81 || streamOffset == (byte)0x82)
        {
            frameType = (byte)0x81;
        }
        else
        {
            frameType = streamOffset;
        }
    }

    public static int seed = -1487961882;

    /// <summary>
    /// Its length of four sets how many raw header bytes are copied into BeginHeaderBytes.
    /// </summary>
    public static byte[] syncWord = new byte[] { 0xA7, 0x4F, 0x80, 0xE6 };

    public static int headerSize = 48;
}

/// <summary>
/// Carries the stream kind and the marker for each kind from CgiStreamClient's constructor to
/// StartReceiving.
/// </summary>
public class StreamOptions5
{
    public EanStreamType streamType;
    public byte videoChannel;
    public byte audioChannel;
    public byte motionChannel;
}
