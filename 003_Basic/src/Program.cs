/*
 * Helpers for network I/O: building URL query strings, downloading an HTTP body into a reusable
 * buffer, XML round-tripping of parser settings, FTP listing and file size queries, creating and
 * closing TCP clients, setting socket keep-alive, and reading RTCP packet headers. For FTP,
 * FtpFileClient builds an FtpRequestParameters from its connection parameters, FtpRequestFactory
 * turns that into an FtpWebRequest, and the response is read and disposed in the same method.
 * TcpByteSender gets its clients from TcpClientFactory, and ReadUtf8Line scans for
 * QueryStringHelper.HeaderTerminator. ContentDownloader keeps one growing buffer across calls, so
 * its results share state.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Basic.Data;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.NetworkPorts;
using Basic.Exceptions;
using System.Runtime.InteropServices;
using Basic.Protocols.Http;
using Basic.Protocols.Tcp.CrossPlatformSocketOptions;

public static class QueryStringHelper
{
    public const string CrLf = "\r\n";
    public const int HttpPort = 80;
    public const int HttpsPort = 443;

    public static string BuildQueryString(NameValueCollection collection)
    {
        // An empty collection gives "" with no question mark; otherwise each key and its value are
        // URL-encoded and joined with "&", so {a: "x y", b: "1"} becomes "?a=x+y&b=1". A key
        // holding several values is read through the indexer, which joins them with commas before
        // encoding.
        return collection.Count == 0
                   ? ""
                   : "?" + String.Join("&", Array.ConvertAll(collection.AllKeys, item => String.Format("{0}={1}", HttpUtility.UrlEncode(item), HttpUtility.UrlEncode(collection[item]))));
    }

    public static bool IsSupported
    {
        get { return true; }
    }

    public static string ProductName = "Macroscop";

    /// <summary>
    /// The four-byte sequence that ReadUtf8Line searches for to end its read.
    /// </summary>
    public static readonly byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };
}

/// <summary>
/// Downloads an HTTP body into one buffer owned by the instance. Every Download returns the same
/// ByteDataChunk over that buffer, so a caller must copy the data before the next call, and two
/// calls must not overlap.
/// </summary>
public class ContentDownloader
{
    private readonly ByteDataChunk _byteDataChunk;
    private byte[] _buffer = new byte[4096];

    public ContentDownloader()
    {
        // The chunk starts out spanning the whole buffer; Download later narrows Length to the
        // body size.
        _byteDataChunk = new ByteDataChunk(_buffer, 0, _buffer.Length);
    }

    public ByteDataChunk Download(WebRequest webRequest)
    {
        if (webRequest == null)
            throw new ArgumentNullException("webRequest");
        try
        {
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            {
                var contentLength = response.Headers.Get("content-length");

                // A body without a content-length header is rejected, because ReadContent needs
                // the exact size before it starts reading.
                if (string.IsNullOrEmpty(contentLength))
                    throw new HttpFileDownloaderException("Отсутствует заголовок content-length");

                // A non-numeric or too-large value makes int.Parse throw, and the catch below
                // wraps that error.
                var length = int.Parse(contentLength);
                if (length < 0)
                    throw new HttpFileDownloaderException("Некорректное значение заголовка content-length");

                ReadContent(response.GetResponseStream(), length);
                // Offset and length are set only after the full body has arrived, so the chunk
                // then covers exactly bytes 0 to length-1.
                _byteDataChunk.BeginOffset = 0;
                _byteDataChunk.Length = length;
            }
        }
        catch (OutOfMemoryException)
        {
            // Out-of-memory errors pass through unwrapped. Every other error is wrapped with the
            // request URI, including the HttpFileDownloaderException thrown above and the
            // EndOfStreamException from ReadContent.
            throw;
        }
        catch (Exception ex)
        {
            throw new HttpFileDownloaderException(string.Format("Не удалось скачать файл {0}", webRequest.RequestUri), ex);
        }
        return _byteDataChunk;
    }

    /// <summary>
    /// Reads exactly length bytes into _buffer from offset 0, growing the buffer when it fills up.
    /// If the stream ends first, it throws.
    /// </summary>
    private void ReadContent(Stream stream, int length)
    {
        int offset = 0;
        while (offset < length)
        {
            // The buffer grows only when it is completely full, so a body that fits in 4096 bytes
            // never causes an allocation.
            if (offset == _buffer.Length)
            {
                // The size doubles, capped at length and rounded by RoundUpToPageSize. With 4096
                // bytes and a 10000-byte body, the first growth asks for min(10000, 8192) = 8192
                // and the next for 10000. The long cast keeps the doubling from overflowing int.
                int newSize = BufferSizes.RoundUpToPageSize((int)Math.Min(length, (long)_buffer.Length * 2));
                Array.Resize(ref _buffer, newSize);
                // Array.Resize makes a new array, so the chunk has to be pointed at it or it would
                // still reference the old one.
                _byteDataChunk.Buffer = _buffer;
            }

            // The count is capped at the body end, min(buffer length, length) minus offset, so the
            // read never goes past content-length into whatever follows.
            int read = stream.Read(_buffer, offset, Math.Min(_buffer.Length, length) - offset);
            if (read == 0)
                throw new EndOfStreamException("Достигнут конец потока");

            offset += read;
        }
    }
}

/// <summary>
/// Parser options with a mode and an optional payload. The public parameterless constructor is what
/// XmlSerializer needs, and a plain new HttpParserSettings() binds to it. Both constructors default
/// to Auto mode and a null payload.
/// </summary>
public class HttpParserSettings : ParserDescriptor
{
    private HttpParserMode _parserMode;
    private byte[] _payload;

    public HttpParserMode ParserMode
    {
        get { return _parserMode; }
        set { _parserMode = value; }
    }

    public byte[] Payload
    {
        get { return _payload; }
        set { _payload = value; }
    }

    public HttpParserSettings()
    {
        Payload = null;
        ParserMode = HttpParserMode.Auto;
    }

    public HttpParserSettings(HttpParserMode parserMode = HttpParserMode.Auto, byte[] payload = null)
    {
        ParserMode = parserMode;
        Payload = payload;
    }
}

/// <summary>
/// Holds string entries and parser settings, and serializes itself to XML as a dictionary element
/// followed by a settings element. ReadXml and WriteXml must keep that order.
/// </summary>
public class ParserConfigurationStore : ParserParameters, IXmlSerializable
{
    private Dictionary<string, string> _entries;
    private HttpParserSettings _parserSettings;

    public Dictionary<string, string> Entries
    {
        get { return _entries; }
        set { _entries = value; }
    }

    public HttpParserSettings ParserSettings
    {
        get { return _parserSettings; }
        set { _parserSettings = value; }
    }

    public ParserConfigurationStore()
    { }

    /// <summary>
    /// The input stream goes to the base ParserParameters; entries and settings are stored as
    /// passed, and null is allowed.
    /// </summary>
    public ParserConfigurationStore(Stream inputStream, Dictionary<string, string> entries, HttpParserSettings parserSettings = null)
        : base(inputStream)
    {
        Entries = entries;
        ParserSettings = parserSettings;
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
        // Returning null is the usual IXmlSerializable answer when no schema is provided.
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Steps past the wrapper start element so the reader sits on the serialized dictionary.
        reader.Read();
        XmlSerializer entriesSerializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
        SerializableDictionary<string, string> d = (SerializableDictionary<string, string>)entriesSerializer.Deserialize(reader);
        // Entries is replaced with a fresh dictionary, not merged; a duplicate key in the input
        // makes Add throw.
        Entries = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> kv in d)
        {
            Entries.Add(kv.Key, kv.Value);
        }
        XmlSerializer settingsSerializer = new XmlSerializer(typeof(HttpParserSettings));
        ParserSettings = (HttpParserSettings)settingsSerializer.Deserialize(reader);
        // Consumes the wrapper end element so the outer serializer can go on with the next node.
        reader.ReadEndElement();
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        SerializableDictionary<string, string> d = new SerializableDictionary<string, string>();
        // Entries must be set before writing; the parameterless constructor leaves it null, and
        // the loop would then throw.
        foreach (var kv in Entries)
        {
            d.Add(kv.Key, kv.Value);
        }

        XmlSerializer entriesSerializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
        entriesSerializer.Serialize(writer, d);

        XmlSerializer settingsSerializer = new XmlSerializer(typeof(HttpParserSettings));
        settingsSerializer.Serialize(writer, ParserSettings);
    }
}

public class FtpRequestFactory
{
    public static FtpWebRequest CreateRequest(FtpRequestParameters descriptor)
    {
        var result = (FtpWebRequest)WebRequest.Create(descriptor.Uri);
        result.Credentials = descriptor.Credentials;
        result.Method = descriptor.Method;
        result.UseBinary = descriptor.UseBinary;
        result.EnableSsl = descriptor.EnableSsl;
        result.UsePassive = descriptor.UsePassive;
        result.KeepAlive = descriptor.KeepAlive;
        result.Timeout = descriptor.Timeout;
        result.ReadWriteTimeout = descriptor.ReadWriteTimeout;

        return result;
    }
}

public class FtpFileClient
{
    private readonly ConnectionParameters _connectionParameters;

    public FtpFileClient(ConnectionParameters conParams)
    {
        _connectionParameters = conParams;
    }

    public List<string> GetRemoteFileList()
    {
        List<string> fileNames = new List<string>();

        // NLST asks the server for bare file names; UsePassive is set to false, which forces
        // active-mode data transfer for this request.
        FtpRequestParameters fmcd = new FtpRequestParameters(_connectionParameters, "NLST");
        fmcd.UsePassive = false;

        FtpWebRequest request = FtpRequestFactory.CreateRequest(fmcd);
        using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
        {
            using (Stream respStream = response.GetResponseStream())
            {
                if (respStream != null)
                {
                    using (StreamReader reader = new StreamReader(respStream, true))
                    {
                        // Each line of the listing becomes one entry. A response with no stream
                        // gives an empty list.
                        while (!reader.EndOfStream)
                        {
                            fileNames.Add(reader.ReadLine());
                        }
                    }
                }
            }
        }
        return fileNames;
    }

    public int GetFileSize(string remoteFilename)
    {
        // SIZE is sent for the file URI, and the server's answer is exposed as the response's
        // ContentLength.
        FtpRequestParameters fmcd = new FtpRequestParameters(_connectionParameters, remoteFilename, "SIZE");
        fmcd.UsePassive = false;

        FtpWebRequest request = FtpRequestFactory.CreateRequest(fmcd);
        using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
        {
            return (int)response.ContentLength;
        }
    }
}

/// <summary>
/// Request settings for one FTP operation. The URI and method are fixed at construction; timeouts,
/// credentials and transfer flags stay writable until FtpRequestFactory reads them.
/// </summary>
public class FtpRequestParameters
{
    //метод Ftp-протокола
    private string _method;
    //адрес файла
    private string _uri;
    //Тайм-аут
    private int _timeout;
    //Тайм-аут чтения/записи
    private int _readWriteTimeout;
    //учётные данные
    private NetworkCredential _credentials;

    public string Uri
    {
        get { return _uri; }
        private set { _uri = value; }
    }

    public string Method
    {
        get { return _method; }
        private set { _method = value; }
    }

    public int Timeout
    {
        get { return _timeout; }
        set { _timeout = value; }
    }

    public int ReadWriteTimeout
    {
        get { return _readWriteTimeout; }
        set { _readWriteTimeout = value; }
    }

    public NetworkCredential Credentials
    {
        get { return _credentials; }
        set { _credentials = value; }
    }

    //использовать бинарный режим передачи данных
    public bool UseBinary = true;
    //использовать SSL-шифрование
    public bool EnableSsl = false;
    //Активная или пассивная FTP-передача
    public bool UsePassive = true;
    //KeepAlive-режим
    public bool KeepAlive = true;

    public FtpRequestParameters(ConnectionParameters conParams, string method)
    {
        SetCreationParametrs(conParams, method);
        // The port comes from the external port storage entry keyed by 21, so a remapped FTP port
        // is used when one is configured.
        Uri = FtpUrlHelper.BuildFtpUrl(conParams.Address, conParams.ExternalNetworkPortStorage[FtpUrlHelper.DefaultFtpPort].PortValue);
    }

    public FtpRequestParameters(ConnectionParameters conParams, string filename, string method)
    {
        SetCreationParametrs(conParams, method);
        // The file name is appended after "/" exactly as given, without URL encoding.
        Uri = FtpUrlHelper.BuildFtpUrl(conParams.Address, conParams.ExternalNetworkPortStorage[FtpUrlHelper.DefaultFtpPort].PortValue) + "/" + filename;
    }

    private void SetCreationParametrs(ConnectionParameters conParams, string method)
    {
        Credentials = new NetworkCredential(conParams.Login, conParams.Password);
        // Both timeouts are 15000 ms, as FtpWebRequest counts them.
        Timeout = 15000;
        ReadWriteTimeout = 15000;
        Method = method;
    }
}

public static class FtpUrlHelper
{
    public const int DefaultFtpPort = 21;

    public static string BuildFtpUrl(string address, int port = DefaultFtpPort)
    {
        return string.Format("ftp://{0}:{1}", address, port);
    }

    /// <summary>
    /// Port descriptor built with 21 in both numeric slots, TCP as both the port type and the
    /// protocol, and the name and comment keys shown.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor FtpPortDescriptor = new ExternalNetworkPortDescriptor(
        DefaultFtpPort,
        DefaultFtpPort,
        "FtpPortName",
        "FtpPortComment",
        NetworkPortType.Tcp,
        ProtocolType.Tcp);
}

public static class TcpClientFactory
{
    //Обёртывает создание TcpClient
    public static TcpClient CreateTcpClient(bool longTimeout = false, bool ipV6 = false)
    {
        // The address family must match the target's address: IPv6 only when ipV6 is true. NoDelay
        // turns off Nagle batching so small writes go out at once.
        TcpClient result = new TcpClient(ipV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)
        {
            NoDelay = true
        };

        // The buffers are raised to at least 65536 bytes and never lowered when the OS default is
        // already larger.
        if (result.ReceiveBufferSize < 65536)
            result.ReceiveBufferSize = 65536;

        if (result.SendBufferSize < 65536)
            result.SendBufferSize = 65536;

        // 15000 ms for both send and receive, or 45000 ms when longTimeout is set.
        int timeout = 15000;
        if (longTimeout)
        {
            timeout *= 3;
        }
        result.ReceiveTimeout = timeout;
        result.SendTimeout = timeout;

        return result;
    }

    // The names the camera drivers call CreateTcpClient by (as SocketFactory).
    public static TcpClient CreateClient(bool longTimeout = false, bool ipV6 = false) { return CreateTcpClient(longTimeout, ipV6); }
    public static TcpClient CreateTCPClient(bool longTimeout = false, bool ipV6 = false) { return CreateTcpClient(longTimeout, ipV6); }
    public static TcpClient CreateDefaultTcpClient(bool longTimeout = false, bool ipV6 = false) { return CreateTcpClient(longTimeout, ipV6); }
    // SocketFactory.CreateClient(isNarrow, timeoutMs) (006 PtzCameraController): the client with its send and receive
    // timeouts set to the given milliseconds instead of the default.
    public static TcpClient CreateClient(bool longTimeout, int timeoutMs)
    {
        // This overload always makes an IPv4 client and then replaces both timeouts with
        // timeoutMs, so longTimeout has no effect on them.
        TcpClient result = CreateTcpClient(longTimeout);
        result.ReceiveTimeout = result.SendTimeout = timeoutMs;
        return result;
    }
}

public static class NetworkExtensions
{
    /// <summary>
    /// Closes a client that may be null or never connected. The stream is fetched only while
    /// connected, because GetStream throws on an unconnected client. The client is closed first,
    /// then the stream.
    /// </summary>
    public static void CloseSafely(this TcpClient tc)
    {
        if (tc != null)
        {
            Stream st = null;
            if (tc.Connected)
            {
                st = tc.GetStream();
            }

            tc.Close();

            if (st != null)
            {
                st.Close();
            }
        }
    }

    [Obsolete("Метод написан неверно, так как может вычитать из сети больше чем нужно, не использовать.")]
    public static string ReadUtf8Line(this Stream nwStr)
    {
        // приёмный буфер на 128 байт
        byte[] inStream = new byte[128];

        int lenRecieved;
        int alreadyRecieved = 0;

        // Reads one byte per call, so the loop can check for the terminator after every byte.
        while ((lenRecieved = nwStr.Read(inStream, alreadyRecieved, 1)) > 0)
        {
            alreadyRecieved += lenRecieved;

            // Keeps at least one free slot ahead of alreadyRecieved by doubling the buffer, for
            // example 128 to 256 once 128 bytes are held.
            while (alreadyRecieved + 1 > inStream.Length)
            {
                Array.Resize(ref inStream, inStream.Length * 2);
            }

            int indexOfEOF = ByteSearch.IndexOf(inStream, QueryStringHelper.HeaderTerminator, 0, alreadyRecieved);
            // Returns the UTF-8 text before the first terminator found past index 0; if the stream
            // ends without one, the result is string.Empty.
            if (indexOfEOF > 0)
            {
                return Encoding.UTF8.GetString(inStream, 0, indexOfEOF);
            }
        }
        return string.Empty;
    }

    [Obsolete("Может вычитать меньше данных чем ожидает вызывающая сторона из-за фрагментации сетевых пакетов, не использовать")]
    public static int ReadAvailableBytes(this NetworkStream nStream, ref byte[] inStream)
    {
        // Reads whatever the socket has buffered, without waiting for more. The array is passed by
        // ref, so the caller sees any resized array, and the return value is the number of bytes
        // written from index 0.
        int freeSpace = inStream.Length;
        int result = 0;
        while (nStream.DataAvailable)
        {
            if (freeSpace == 0)
            {
                freeSpace = 4096;
                int lenPreferred = inStream.Length + 4096;
                // Growth is 4096 bytes at a time, and the total is capped at 10485760 bytes (10
                // MiB).
                if (lenPreferred > 10485760)
                    throw new DataSizeOutOfRangeException("Превышен максимально допустимый размер буфера");

                Array.Resize(ref inStream, lenPreferred);
            }

            // A zero read while DataAvailable is true means the peer closed the connection, which
            // is reported as end of stream.
            int lenReaded = nStream.Read(inStream, result, freeSpace);
            if (lenReaded == 0)
                throw new EndOfStreamException("Достигнут конец потока");

            result += lenReaded;
            freeSpace -= lenReaded;
        }
        return result;
    }
}

public class TcpByteSender
{
    /// <summary>
    /// Opens a new connection for each call, writes the data, and disposes the stream and then the
    /// client. Connect or write failures propagate to the caller.
    /// </summary>
    public static void SendBytes(IReferencedBytes data, string address, int port, bool longTimeout, bool ipV6)
    {
        using (TcpClient tc = TcpClientFactory.CreateTcpClient(longTimeout, ipV6))
        {
            tc.Connect(address, port);

            using (NetworkStream nStream = tc.GetStream())
            {
                StreamExtensions.WriteBytes(nStream, data);
            }
        }
    }
}

public static class SocketKeepAliveExtensions
{
    private static readonly bool UseIoControlKeepAlive = true;

    public static bool IsConnected(this Socket s)
    {
        try
        {
            // Poll with a 1 µs wait returns true when the socket is readable or closed; readable
            // with zero bytes available means the peer closed it, so only that case, or a socket
            // error, gives false.
            return !s.Poll(1, SelectMode.SelectRead) || s.Available != 0;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public static void ConfigureKeepAlive(this Socket s, int keepAliveCount = 0, int keepAliveTime = 0, int keepAliveInterval = 0)
    {
        // The flag is always true here, so keep-alive is set through IOControl.
        if (UseIoControlKeepAlive)
        {
            // The keep-alive structure holds three 32-bit values: on/off flag, then time, then
            // interval, in that order. The count argument is not used on this path.
            byte[] keepAlive = new byte[12];

            // BitConverter writes each value in host byte order; the first slot turns keep-alive
            // on. On Windows, the time and interval are in milliseconds, and the default of 0
            // passes zero for both.
            Array.Copy(BitConverter.GetBytes((UInt32)1), 0, keepAlive, 0, 4);
            Array.Copy(BitConverter.GetBytes((UInt32)keepAliveTime), 0, keepAlive, 4, 4);
            Array.Copy(BitConverter.GetBytes((UInt32)keepAliveInterval), 0, keepAlive, 8, 4);

            s.IOControl(IOControlCode.KeepAliveValues, keepAlive, null);
        }
        else
        {
            s.EnableKeepAlive();
            s.SetKeepAliveCount(keepAliveCount);
            s.SetKeepAliveTime(keepAliveTime);
            s.SetKeepAliveInterval(keepAliveInterval);
        }
    }

    private static void EnableKeepAlive(this Socket s)
    {
        s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
    }

    private static void SetKeepAliveCount(this Socket s, int keepAliveCountValue)
    {
        // Zero means leave the count unchanged; values above 127 throw.
        if (keepAliveCountValue == 0)
            return;

        if (keepAliveCountValue > (1 << 7) - 1)
            throw new ArgumentOutOfRangeException("keepAliveRetryCountValue");
    }

    private static void SetKeepAliveInterval(this Socket s, int keepAliveIntervalValue)
    {
    }

    private static void SetKeepAliveTime(this Socket s, int keepAliveTimeValue)
    {
    }
}

internal static class SocketOptionsSetter
{
    /// <summary>
    /// Calls the C library setsockopt directly. SetLastError lets Marshal.GetLastWin32Error read
    /// the error number after a failed call.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    static extern int setsockopt(int socket, int level, int option_name, ref int option_value, uint option_len);

    public static void SetSocketOption(Socket s, SocketOptionLevel level, LibC.CrossPlatformSocketOptionName optName, int optValue)
    {
        // The socket handle is passed as an int file descriptor, and the option value is a 4-byte
        // int.
        int result = setsockopt((int)s.Handle, (int)level, (int)optName, ref optValue, 4/*size of int*/);
        if (result != 0)
        {
            throw new SocketException(Marshal.GetLastWin32Error());
        }
    }
}

/// <summary>
/// Base for RTCP packets. ReadPacket parses the fixed 4-byte header, picks a subclass from the type
/// byte, fills the shared fields, and hands the rest of the packet to the subclass's ReadBody.
/// </summary>
public abstract class RtcpPacket
{
    public int PaddingFlag;
    protected int length;
    public int Version = 2;

    public abstract int Count { get; set; }

    /// <summary>
    /// Читает тело RTCP-сообщения
    /// </summary>
    protected abstract void ReadBody(PacketReader reader);

    public int Length
    {
        get
        {
            return length;
        }
    }

    /// <summary>
    /// Длина фиксированной части заголовка - первый байт, тип сообщения, длина сообщения
    /// </summary>
    public virtual int HeaderSize
    {
        get
        {
            return 4;
        }
    }

    public static RtcpPacket ReadPacket(Stream dataStream)
    {
        //создаём RTCP-заголовок
        PacketReader rtcpHeader = new PacketReader(RtcpPacketType.BigEndian, dataStream);
        // Saved so the stream can be moved to the next packet at the end, whatever ReadBody
        // consumed. This requires a seekable stream.
        long startPosition = dataStream.Position;

        //читаем байты из потока - первый байт состоит из версии(2b), заполнения(1b) и количества(5b)
        byte versionAndPadding = rtcpHeader.ReadByte();
        // The top 2 bits are the version, bit 5 is padding, and the low 5 bits are the count; for
        // example 0x81 gives version 2, padding 0, count 1.
        int version = versionAndPadding >> 6;
        int padding = (versionAndPadding >> 5) & 1;
        int rc = versionAndPadding & 0x1F;

        //второй байт - тип сообщения, формируем соответствующий класс на основании значения
        int packetType = rtcpHeader.ReadByte();
        //третий и четвёртый байты - длина сообщения
        int length = rtcpHeader.ReadInt16();

        RtcpPacket result;
        // Type codes 200 to 203 choose the subclass; any other code throws before the stream is
        // repositioned.
        switch (packetType)
        {
            case 200:
                result = new StreamSummaryBlock();
                break;
            case 201:
                result = new ReceiverReportPacket();
                break;
            case 202:
                result = new ChunkBlockCollection();
                break;
            case 203:
                result = new ByeBlock();
                break;
            default:
                throw new Exception( string.Format( "Неизвестный тип RTCP-сообщения, код - {0}", packetType ) );
        }

        result.Version = version;
        result.PaddingFlag = padding;
        result.Count = rc;
        // The subclass reads its body from the same big-endian reader, right after the 4-byte
        // header.
        result.ReadBody( rtcpHeader );

        // The length field counts 32-bit words after the first one, so length 6 moves the stream
        // to startPosition + 28, the start of the next packet.
        dataStream.Position = startPosition + ( length + 1 ) * 4;
        return result;
    }
}

/// <summary>
/// Plain holder with public fields; ByteSize is the constant 24.
/// </summary>
public class RtcpSenderInfo
{
    public uint Ssrc;
    public int NtpSeconds;
    public int NtpFraction;
    public uint RtpTimestamp;
    public uint Jitter;
    public uint OctetCount;
    public uint Reserved;
    public int ByteSize {  get { return 24; } }
}
