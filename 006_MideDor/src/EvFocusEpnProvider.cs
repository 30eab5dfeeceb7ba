/*
 * Talks to the device over HTTP: Initialize sends two XML commands as GET queries, takes a session
 * id from the second reply, then opens a long-lived GET whose response stream carries framed
 * packets. StartReceiving builds one ChunkHandler per requested channel and hands the stream to a
 * chunk reader, which sizes each packet through PacketLenFromBuffer from its 48-byte
 * PacketHeader11 and passes payloads to PutDataToQueue for routing by channel id. Disconnect
 * releases request, stream and response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using ChunkReader4 = SingleParserV12;
using ParsedChunk = SegmentHeader;

public class EpnStreamSession
{
    protected HttpWebRequest request;
    protected HttpWebResponse _webResponse;
    protected Stream responseStream;
    protected string host;
    protected int _httpPort;
    private string _sessionId;
    protected string streamPath;
    protected Boolean isNarrow;
    protected int timeout;
    protected int _deviceNumber;
    protected StreamOptions2 options;
    protected NetworkCredential credentials;

    /// <summary>
    /// Rebuilt by StartReceiving; PutDataToQueue scans it for every packet.
    /// </summary>
    protected List<ChunkHandler> sinks;
    protected ChunkReader4 reader;

    public EpnStreamSession(NetworkCredential pwIPCamCredential,
        string host,
        int httpPort,
        int deviceNumber,
        bool narrow,
        int reconnectTimeout,
        EpnStreamType streamType,
        byte dataStreamId,
        byte audioChannelNo)
    {
        credentials = pwIPCamCredential;
        this.host = host;
        _httpPort = httpPort;
        _deviceNumber = deviceNumber;
        isNarrow = narrow;
        timeout = reconnectTimeout;
        options = new StreamOptions2();
        options.StreamType = streamType;
        options.VideoChannel = dataStreamId;
        options.AudioChannel = audioChannelNo;
    }

    /// <summary>
    /// The order matters: CheckNumberOfDevices stores _sessionId, which InitializeHttpConnection
    /// puts into the stream URL. The first step that returns false stops the rest.
    /// </summary>
    public virtual bool Initialize()
    {
        if (!CheckClientVer())
            return false;

        if (!CheckNumberOfDevices(_deviceNumber))
            return false;

        if (!InitializeHttpConnection())
            return false;

        return true;  
    }

    #region Connection initialization

    private bool InitializeHttpConnection()
    {
        try
        {
            streamPath = "/cgi-bin/cgiStream?sessionid=" + _sessionId + "&video=1";
            string requestUri = string.Format("http://{0}:{1}{2}", host, _httpPort, streamPath);
            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + requestUri);
            
            request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Method = "GET";
            request.UserAgent = ClientInfo.UserAgent;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;

            if (ClientInfo.CamerasWithoutProxy())
            {
                request.Proxy = null;
            }

            // Basic authorization is sent unless both user name and password are empty; a name
            // with an empty password still gets the header.
            if (!(string.IsNullOrEmpty(credentials.UserName) && string.IsNullOrEmpty(credentials.Password)))
            {
                string auth = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
                request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", auth));
            }

            // Any failure here, including a timeout or an HTTP error status, is logged and
            // reported as false.
            _webResponse = (HttpWebResponse)request.GetResponse();
            responseStream = _webResponse.GetResponseStream();

            return true;
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "");
            return false;
        }
    }

    private bool CheckClientVer()
    {
        // Only whether a reply arrived is checked; SendGetCommand returns null on any error, so
        // the reply's content does not matter.
        var xmlString = SendGetCommand("/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>");
        if (xmlString == null)
            return false;
        return true;
    }

    private bool CheckNumberOfDevices(int deviceNumber)
    {
        // The device number is written after a literal 0, so 3 gives 03:03 and 12 gives 012:012.
        var xmlString = SendGetCommand("/cgi-bin/cgiStream?video=2&xml=<CMD>00010601<LIVEV><STREAM>0" + deviceNumber + ":0" + deviceNumber + "</STREAM></LIVEV><LIVEA><CHANNEL>1</CHANNEL></LIVEA><LIVEEVENT>OFF</LIVEEVENT></CMD>");

        // The session id is the text of the CID element between '>' and '<'; an empty result fails
        // initialization.
        _sessionId = TextParser.GetFieldValue(xmlString, "CID", new char[] { '>' }, new char[] { '<' });
        if (string.IsNullOrEmpty(_sessionId))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each object is released and nulled on its own, so a second call skips what is already gone;
    /// errors are logged, not rethrown.
    /// </summary>
    public virtual void Disconnect()
    {
        try
        {
            if (request != null)
            {
                request.Abort();
                request = null;
            }

            if (responseStream != null)
            {
                responseStream.Close();
                responseStream = null;
            }

            if (_webResponse != null)
            {
                _webResponse.Close();
                _webResponse = null;
            }
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "");
        }
    }
    #endregion

    #region Start/stop

    public virtual void StartReceiving(Action<ByteDataChunk> onVideo, Action<ByteDataChunk> onSound, Action<ByteDataChunk> onBadFrame, CancellationToken ct)
    {
        // Handlers follow the stream type set at construction: VideoAndAudio adds both, VideoOnly
        // only video, AudioOnly only audio; any other type leaves the list empty and leads to the
        // exception below.
        sinks = new List<ChunkHandler>();

        if (options.StreamType == EpnStreamType.VideoAndAudio ||
            options.StreamType == EpnStreamType.VideoOnly)
        {
            ChunkHandler msgVideoStreamParams = new ChunkHandler(onVideo, options.VideoChannel);
            sinks.Add(msgVideoStreamParams);
        }

        if (options.StreamType == EpnStreamType.VideoAndAudio ||
            options.StreamType == EpnStreamType.AudioOnly)
        {
            ChunkHandler msgAudioStreamParams = new ChunkHandler(onSound, options.AudioChannel);
            sinks.Add(msgAudioStreamParams);
        }

        if (sinks.Count > 0)
        {
            reader = new ChunkReader4(responseStream, PacketLenFromBuffer, PutDataToQueue, PacketHeader11.HeaderSize, PacketHeader11.ExpectedSignature);
            // Reads from responseStream, so InitializeHttpConnection must have succeeded before
            // this call.
            reader.ProcessPackets(ct);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных");
        }
    }
    private ParsedChunk PacketLenFromBuffer(ByteDataChunk buffer)
    {
        PacketHeader11 ph = new PacketHeader11(buffer.Buffer, buffer.BeginOffset, PacketHeader11.HeaderSize);

        // Example: bytes 4..7 holding 1000 give LenExceptThisHeader 1000 and FrameLength 48 + 1000
        // + 4 = 1052, so the second argument is 1052 - 1000 - 4 = 48, the header size.
        return new ParsedChunk(ph.Signature, ph.FrameLength - ph.LenExceptThisHeader - 4, 0, ph.LenExceptThisHeader, ph.FrameLength, ph.PayloadType);
    }

    private void PutDataToQueue(ByteDataChunk buffer, byte chanelId)
    {
        // Every handler whose Marker equals the channel id gets a chunk; with the provider's
        // values video uses 224 and audio 0, and a packet on any other id reaches no handler.
        foreach (var a in sinks)
        {
            if (a.Marker == chanelId)
            {
                // The chunk starts Length + 4 bytes before buffer.BeginOffset and is Length bytes
                // long; for BeginOffset 200 and Length 100 it covers bytes 96 to 195.
                a.Handler(new ByteDataChunk(buffer.Buffer, buffer.BeginOffset - buffer.Length - 4, buffer.Length));
            }
        }
    }

    #endregion

    private string SendGetCommand(string channelGetParams)
    {
        try
        {
            string requestUri = string.Format("http://{0}:{1}{2}", host, _httpPort, channelGetParams);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Method = "GET";
            request.UserAgent = ClientInfo.UserAgent;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;

            if (ClientInfo.CamerasWithoutProxy())
            {
                request.Proxy = null;
            }

            if (!(string.IsNullOrEmpty(credentials.UserName) && string.IsNullOrEmpty(credentials.Password)))
            {
                string auth = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
                request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", auth));
            }

            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + requestUri);
             
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();

            // Starts at 100 KB and reads at most 5 KB at a time; the inner loop doubles the buffer
            // whenever less than 5 KB would stay free, e.g. once offset passes 97280 it grows to
            // 200 KB, so a read never runs past the end.
            byte[] buff = new byte[100 * 1024];
            const int retCodeRead = 5 * 1024;

            int offset = 0;
            int buffCount = 0;
            try
            {
                while ((buffCount = stream.Read(buff, offset, retCodeRead)) > 0)
                {
                    offset += buffCount;

                    while (offset + retCodeRead > buff.Length)
                    {
                        Array.Resize(ref buff, buff.Length * 2);
                    }
                }
            }
            catch
            {
                stream.Close();
                response.Close();
                throw;
            }

            // On success the request is aborted and stream and response closed before decoding; on
            // a read error they are closed and the outer catch logs the exception and returns
            // null.
            request.Abort();
            request = null;
            stream.Close();
            stream = null;
            response.Close();
            response = null;

            // Only the bytes actually read are decoded, as ASCII.
            return Encoding.ASCII.GetString(buff, 0, offset);
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "");
            return null;
        }
    }

}

public class PacketHeader11
{
    public static Int32 KeyConstant = -1487961882;
    /// <summary>
    /// ExpectedSignature and HeaderSize are handed to the chunk reader in StartReceiving;
    /// HeaderSize also counts toward FrameLength.
    /// </summary>
    public static byte[] ExpectedSignature = new byte[4] {0xA7, 0x4F, 0x80, 0xE6};
    public static int HeaderSize = 48;

    public readonly int SyncWord;
    public readonly byte[] Signature;
    public readonly int LenExceptThisHeader;
    public readonly int FrameLength;
    public readonly byte PayloadType;

    public PacketHeader11(byte[] buffer, int offset, int headerLen)
    {
        // SyncWord and Signature both come from bytes 0..3, one as a big-endian integer and one as
        // a copy; bytes 4..7 are the big-endian payload length and byte 9 the payload type.
        SyncWord = (buffer[offset + 0] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        Signature = new byte[ExpectedSignature.Length];
        Buffer.BlockCopy(buffer, offset + 0, Signature, 0, ExpectedSignature.Length);
        LenExceptThisHeader = (buffer[offset + 4] << 24) | (buffer[offset + 5] << 16) | (buffer[offset + 6] << 8) | buffer[offset + 7];
        // The 4 added after the payload is subtracted again in PacketLenFromBuffer.
        FrameLength = HeaderSize + LenExceptThisHeader + 4;
        PayloadType = buffer[offset + 9];
    }
}

/// <summary>
/// Filled once by the EpnStreamSession constructor and read by StartReceiving to pick handlers and
/// their channel markers.
/// </summary>
public class StreamOptions2
{
    public EpnStreamType StreamType;
    public byte VideoChannel;
    public byte AudioChannel;

    public StreamOptions2()
    {

    }
}
