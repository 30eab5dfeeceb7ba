/*
 * Reads and writes binary camera protocol traffic: control messages, a framed audio stream,
 * fixed-header packages and multipart header blocks. TiMessage keeps a 32-byte header buffer in
 * step with its fields, because each header setter also writes its value into the buffer. Parse,
 * Populate and Serialize therefore only call setters and then read or return that buffer, with any
 * UTF-8 XML payload placed after byte 32. AudioFrameProvider reads marked, length-prefixed audio
 * packets, decodes each block of samples to PCM and passes it to ProcessFrame. The package reader
 * and MultipartHeaderReader share an index-based buffer, where readIndex and writeIndex bound the
 * bytes not yet consumed.
 */
namespace CameraStreaming
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Threading;
  using Gardalor.Frames;
  using Gardalor.Frames.Sound;
  using Gardalor.RealTimeFrameProviding;
  using Basic.Device.CameraService;
  using Basic.Utils.Network;

  /// <summary>
  /// Header layout, as the setters write it: magic at 0-3, content length at 4, source id at 8,
  /// device id at 9, method at 10, flags at 11, sequence number at 12, timestamp at 16, cseq at 20,
  /// checksum byte at 27 and a 16-bit action at 28.
  /// </summary>
  internal class TiMessage
  {
    /// <summary>
    /// The constructor copies these four bytes to the start of messageBuffer, and no setter writes
    /// to offsets 0-3.
    /// </summary>
    public static readonly byte[] MagicHeader = new byte[] { 0xEE, 0x00, 0x00, 0x28 };
    
    MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType messageType;
    
    public MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType GetMessageType()
    {
      return this.messageType;
    }
    
    private void SetMessageType(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType a)
    {
      this.messageType = a;
    }
    
    System.Net.IPAddress remoteAddress;
    
    public System.Net.IPAddress GetRemoteAddress()
    {
      return this.remoteAddress;
    }
    
    private void SetRemoteAddress(System.Net.IPAddress a)
    {
      this.remoteAddress = a;
    }
    
    int sessionNumber;
    
    public int GetSessionNumber()
    {
      return this.sessionNumber;
    }
    
    private void SetSessionNumber(int a)
    {
      this.sessionNumber = a;
    }
    
    System.Xml.Linq.XDocument content;
    
    public System.Xml.Linq.XDocument Content
    {
      get
      {
        return this.content;
      }
      private set
      {
        this.content = value;
      }
    }
    
    bool isReady;
    
    public bool GetIsReady()
    {
      return this.isReady;
    }
    
    public void SetIsReady(bool a)
    {
      this.isReady = a;
    }
    
    uint cseq;
    
    public uint GetCseq()
    {
      return this.cseq;
    }
    
    public void SetCseq(uint a)
    {
      this.cseq = a;
      
      // Cseq lives in two places, header offset 20 and the first <cseq> element of Content, so
      // callers set Content first and then call this to keep both equal.
      this.codec.WriteUInt32(this.cseq, this.messageBuffer, 20);
      if (this.Content != null &&
          this.Content.Descendants("cseq").Any() == true) {
        this.Content.Descendants("cseq").First().Value = this.cseq.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
    }
    
    protected readonly StreamHelpers.MessageCodec codec = new StreamHelpers.MessageCodec();
    
    /// <summary>
    /// Allocated once per instance in the constructor; every header setter writes through to it,
    /// and Serialize returns this same array when there is no payload.
    /// </summary>
    protected readonly byte[] messageBuffer;
    
    byte flags;
    
    public byte GetFlags()
    {
      return this.flags;
    }
    
    public void SetFlags(byte a)
    {
      this.flags = a;
      this.messageBuffer[11] = this.flags;
    }
    
    MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_ActionMagicId action;
    
    public MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_ActionMagicId GetAction()
    {
      return this.action;
    }
    
    public void SetAction(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_ActionMagicId a)
    {
      this.action = a;
      this.codec.WriteUInt16((ushort)this.action, this.messageBuffer, 28);
    }
    
    byte sourceId;
    
    public byte GetSourceId()
    {
      return this.sourceId;
    }
    
    private void SetSourceId(byte a)
    {
      this.sourceId = a;
      this.messageBuffer[8] = this.sourceId;
    }
    
    byte deviceId;
    
    public byte GetDeviceId()
    {
      return this.deviceId;
    }
    
    private void SetDeviceId(byte a)
    {
      this.deviceId = a;
      this.messageBuffer[9] = this.deviceId;
    }
    
    MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MethodType method;
    
    public MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MethodType GetMethod()
    {
      return this.method;
    }
    
    private void SetMethod(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MethodType a)
    {
      this.method = a;
      this.messageBuffer[10] = (byte)this.method;
    }
    
    uint timestamp;
    
    public uint GetTimestamp()
    {
      return this.timestamp;
    }
    
    public void SetTimestamp(uint a)
    {
      this.timestamp = a;
      this.codec.WriteUInt32(this.timestamp, this.messageBuffer, 16);
    }
    
    uint sequenceNumber;
    
    public uint GetSequenceNumber()
    {
      return this.sequenceNumber;
    }
    
    public void SetSequenceNumber(uint a)
    {
      this.sequenceNumber = a;
      this.codec.WriteUInt32(this.sequenceNumber, this.messageBuffer, 12);
    }
    
    int contentLength;
    
    protected int GetContentLength()
    {
      return this.contentLength;
    }
    
    private void SetContentLength(int a)
    {
      this.contentLength = a;
      this.codec.WriteInt32(this.contentLength, this.messageBuffer, 4);
    }
    
    public TiMessage()
    {
      this.SetIsReady(false);
      
      // The buffer has to exist before any setter runs, since the setters write into it; SetAction
      // just below depends on this order.
      messageBuffer = new byte[32];
      System.Buffer.BlockCopy(MagicHeader, 0, messageBuffer, 0, MagicHeader.Length);
      
      this.SetAction(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_ActionMagicId.None);
    }
    
    /// <summary>
    /// The address and session number come from the caller, and c must hold the 32-byte header
    /// followed by content-length bytes of UTF-8 XML. Reset runs first so fields left from an
    /// earlier message cannot mix in. Action and byte 27 are not read from c, so the action stays
    /// None.
    /// </summary>
    public void Parse(
      System.Net.IPAddress a,
      int b,
      byte[] c)
    {
      
      this.Reset();
      
      this.SetRemoteAddress(a);
      this.SetSessionNumber(b);
      
      // The length is read first because it decides how many bytes after offset 32 are decoded as
      // XML below.
      this.SetContentLength(codec.ReadInt32(c, 4));
      this.SetSequenceNumber(codec.ReadUInt32(c, 12));
      this.SetTimestamp(codec.ReadUInt32(c, 16));
      
      this.SetSourceId(c[8]);
      this.SetDeviceId(c[9]);
      this.SetMethod((MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MethodType)c[10]);
      this.SetFlags(c[11]);
      
      // Payload
      if (this.GetContentLength() > 0) {
        // A positive length makes this a content message; zero or a negative value is treated as a
        // keep-alive with no content.
        this.SetMessageType(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType.Content);
        
        // Parse XML
        string xml = Encoding.UTF8.GetString(
                       c,
                       32,
                       GetContentLength());
        
        // Malformed XML throws here, which leaves the method before SetIsReady(true) runs.
        Content = System.Xml.Linq.XDocument.Parse(
                    xml);
      }
      else {
        this.SetMessageType(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType.KeepAlive);
        this.Content = null;
      }
      // This runs after Content is set, so the parsed document's cseq element is overwritten with
      // the header value.
      this.SetCseq(codec.ReadUInt32(c, 20));
      
      this.SetIsReady(true);
    }
    
    /// <summary>
    /// Because the setters write through, this also clears the header bytes they own. SetCseq(0)
    /// runs while Content still holds the previous document, so that document's cseq element
    /// becomes "0" before Content is dropped.
    /// </summary>
    void Reset()
    {
      // initial for check
      this.SetRemoteAddress(null);
      this.SetSessionNumber(0);
      this.SetAction(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_ActionMagicId.None);
      this.SetTimestamp(0);
      this.SetSequenceNumber(0);
      this.SetContentLength(0);
      this.SetSourceId(0);
      this.SetSourceId(0);
      this.SetCseq(0);
      this.Content = null;
      this.SetMethod(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MethodType.None);
      this.SetFlags(0);
    }
    
    /// <summary>
    /// Builds a reply to b, with an optional XML payload c. Source and device ids are swapped, so
    /// an incoming source 3 and device 7 gives a reply with source 7 and device 3. Sequence number,
    /// timestamp, method, flags and cseq are copied unchanged.
    /// </summary>
    public void Populate(
      MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType a,
      TiMessage b,
      System.Xml.Linq.XDocument c = null)
    {
      
      this.Reset();
      
      this.SetMessageType(a);
      
      this.SetRemoteAddress(b.GetRemoteAddress());
      this.SetSessionNumber(b.GetSessionNumber());
      this.SetSourceId(b.GetDeviceId());
      this.SetDeviceId(b.GetSourceId());
      this.SetSequenceNumber(b.GetSequenceNumber());
      this.SetTimestamp(b.GetTimestamp());
      this.SetMethod(b.GetMethod());
      this.SetFlags(b.GetFlags());
      
      // Payload
      this.Content = c;
      
      // This is called after Content is assigned so the reply's cseq element takes the request's
      // header cseq.
      this.SetCseq(b.GetCseq());
      
      // The length is left at 0 here; Serialize recomputes it from Content on every call.
      this.SetContentLength(0);
      
      this.SetIsReady(true);
    }
    
    /// <summary>
    /// Parses the header from c, then replaces the content with e and forces the Content type even
    /// when c carried no payload. Parse still decodes any payload in c first, so bad XML there
    /// throws before e is assigned.
    /// </summary>
    public void ParseWithContent(
      System.Net.IPAddress a,
      int b,
      byte[] c,
      System.Xml.Linq.XDocument e)
    {
      this.Parse(a, b, c);
      this.SetMessageType(MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType.Content);
      this.Content = e;
    }
    
    public virtual byte[] Serialize()
    {
      if (this.GetMessageType() != MideDor.DevCon.TrueIP.TI6000WD.Messages.TI_6000WD_MessageType.KeepAlive) {
        // Only non-keep-alive messages get a checksum of the session number at byte 27; for a
        // keep-alive, byte 27 keeps whatever it held before.
        this.messageBuffer[27] = ChecksumCalculator.Compute(this.GetSessionNumber());
      }
      this.SetContentLength(0);
      
      // payload
      if (this.Content != null) {
        // The declaration and the unformatted document are joined by CRLF, and then every CRLF is
        // removed. A null Declaration formats as an empty string, which leaves only the XML text.
        // CRLF pairs inside text values are removed as well.
        string xmlDocText = String.Format("{0}\r\n{1}", this.Content.Declaration, this.Content.ToString(System.Xml.Linq.SaveOptions.DisableFormatting)).Replace("\r\n", "");
        byte[] xmlDoc = System.Text.Encoding.UTF8.GetBytes(xmlDocText);
        SetContentLength(xmlDoc.Length);
        
        // If the encoded text is empty, the header goes out alone with length 0.
        if (GetContentLength() > 0) {
          return StreamHelpers.ByteArrayJoiner.Join(
                   messageBuffer,
                   xmlDoc);
        }
      }
      
      // This is the live buffer, not a copy, so later setter calls change what the caller holds.
      return messageBuffer;
    }
  }
  
  // DLINK package: parser
  public class PacketHeader3
  {
    /// <summary>
    /// Bytes that must be buffered before a header can be decoded, with the payload following
    /// directly after them.
    /// </summary>
    public static readonly int HeaderSize = 40;
    public static readonly int AudioPacketType = 501;
    
    public readonly int PacketType;
    public readonly int PayloadLength;
    
    /// <summary>
    /// The type is read big-endian from offsets b to b+3, and the payload length little-endian from
    /// b+8 to b+11. Bytes b+4 to b+7 and the argument c are not used. Example: type bytes 00 00 01
    /// F5 give 0x1F5, which is 501, the audio type.
    /// </summary>
    public PacketHeader3(byte[] a, int b, int c)
    {
      this.PacketType = ((int)a[(b + 3)]) | ((int)a[(b + 2)]) << 8 | ((int)a[(b + 1)]) << 16 | ((int)a[b]) << 24;
      this.PayloadLength = ((int)a[(b + 8)]) | ((int)a[(b + 9)]) << 8 | ((int)a[(b + 10)]) << 16 | ((int)a[(b + 11)]) << 24;
    }
  }
  
  public class AudioFrameProvider : FrameProviderBase3
  {
    public AudioFrameProvider(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
      : base(connectionParameters, subStreamParameters) {
      this.host = StreamHelpers.NetworkAddressHelper.AsSafeString(connectionParameters.Address, AddressPart.Address, connectionParameters.Address);
      this.port = int.Parse(StreamHelpers.NetworkAddressHelper.AsSafeString(connectionParameters.Address, AddressPart.Port, "80"));
      this.requestPath = "/audio/ACAS.cgi";
      
      this.requestUrl = String.Format("http://{0}:{1}{2}", this.host, this.port, this.requestPath);
    }
    
    // Exact count, naive impl throuput method
    bool ReadExactly(
      byte[] a,
      int b)
    {
      // Read may return fewer bytes than asked, so this loops until b bytes have filled a from
      // index 0. It returns false as soon as Read returns 0, which can leave a partly filled. When
      // b is 0 it returns true without reading.
      int startIndex = 0;
      while (b != 0) {
        int readed = sourceStream.Read(a, startIndex, b);
        if (readed < 1) {
          return false;
        }
        startIndex += readed;
        b -= readed;
      }
      return true;
    }
    
    /// <summary>
    /// Each packet is a 4-byte mark, a 4-byte length, an info block and then the sample bytes. A
    /// short read, a wrong mark or an info block under 28 bytes ends the loop without an error,
    /// while an unknown audio type throws. Stop and cancellation are checked once per packet.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
      runId = Guid.NewGuid();
      
      // reset frame counter
      frameId = 0;
      
      // The same array holds the mark, the length and then the info block; it grows when needed
      // but never shrinks.
      byte[] readHelper = new byte[4];
      
      byte[] samples = null;
      
      while ((stopProcess == false) &&
             (cancellationToken.IsCancellationRequested == false)) {
        // Get mark - sequence "00 00 01 F6"
        if (!ReadExactly(readHelper, 4)) {
          break;
        }
        
        // BitConverter reads the bytes 00 00 01 F6 as 0xF6010000 on a little-endian host.
        if (System.BitConverter.ToUInt32(readHelper, 0) != 0xF6010000u) {
          break;
        }
        
        // get packet length
        if (!ReadExactly(readHelper, 4)) {
          break;
        }
        
        // The length field counts the 8 bytes already read, so a value of 44 means a 36-byte info
        // block. The minimum of 28 covers the fields read below, the last being the 2 bytes at
        // offset 26.
        int rawFrameLen = System.BitConverter.ToInt32(readHelper, 0) - 8;
        if (rawFrameLen < 28) {
          break;
        }
        if (rawFrameLen > readHelper.Length) {
          readHelper = new byte[rawFrameLen];
        }

        if (!ReadExactly(readHelper, rawFrameLen)) {
          break;
        }
        
        // Samples size
        UInt32 sampleLen = System.BitConverter.ToUInt32(readHelper, 0);
        
        // Get audio type
        Int16 audioType = System.BitConverter.ToInt16(readHelper, 20);
        // Info block fields: sample byte count at 0, audio type at 20, bits per sample at 22,
        // sampling rate at 24, sample count at 26. Any audio type other than 16 throws out of the
        // loop.
        if (audioType != 16) {
          throw new SubStreamException("Unknown type of audiocodec: " + audioType.ToString());
        }
        
        Int16 sampleSizeBits = System.BitConverter.ToInt16(readHelper, 22);
        Int16 samplingRate = System.BitConverter.ToInt16(readHelper, 24);
        Int16 sampleCount = System.BitConverter.ToInt16(readHelper, 26);
        
        
        // The sample buffer is reused while packets keep the same size and reallocated only when
        // the size changes.
        if ((samples == null) ||
            (samples.Length != sampleLen)) {
          samples = new byte[sampleLen];
        }

        if (!ReadExactly(samples, samples.Length)) {
          break;
        }
        
        // Decode to PCM
        RawSoundFrame rawFrame = new RawPCMFrame(BufferConverter.Decode(samples), samplingRate, sampleCount, sampleSizeBits, GBitOrder.None);
        
        StreamHelpers.FrameDispatcher.SetTiming(rawFrame);
        
        // Process
        ProcessFrame(rawFrame);
      }
    }
    
  }
  
  /// <summary>
  /// Splits a stream into packages made of a 40-byte header and a payload, and passes each payload
  /// to the callback. Any type other than audio throws, since the stream cannot be resynchronized.
  /// </summary>
  public class DLinkPackageReader : BufferedStreamReader
  {
    private System.Action<byte[]> packageHandler;
    
    public DLinkPackageReader(System.IO.Stream s, System.Action<byte[]> proc)
      : base(s)
    {
      this.headerSize = PacketHeader3.HeaderSize /* Fixed HEADER size */;
      this.packageHandler = proc;
    }
    
    // begin to receive
    public void ReceivePackages(CancellationToken cancellationToken)
    {
      // Each read appends up to 102400 bytes at writeIndex, and unconsumed bytes lie between
      // readIndex and writeIndex. The read runs before the cancellation check, so a pending read
      // always completes first.
      int readed = 0;
      while ((readed = InputStream.Read(buffer, writeIndex, 102400)) > 0
             && !cancellationToken.IsCancellationRequested) {
        writeIndex += readed;
        available = writeIndex - readIndex;
        // With fewer than 40 buffered bytes no header can be decoded yet, so the loop reads again
        // and appends.
        if (available < headerSize) {
          continue;
        }
        while (available >= headerSize /*header size only*/) {
          // Minimal size requirement for for info header
          PacketHeader3 h = new PacketHeader3(buffer, readIndex, PacketHeader3.HeaderSize);
          if (h.PacketType == PacketHeader3.AudioPacketType) {
            // Check avalable body
            while (available < PacketHeader3.HeaderSize + h.PayloadLength) {
              // capacity and ready to read body
              if ((capacity - writeIndex) < 102400 /* packet*/) {
                // Move reading to 0 pos
                System.Buffer.BlockCopy(buffer, readIndex, buffer, 0, available);
                // With under 102400 free bytes at the end, unconsumed bytes are moved to index 0
                // before the next read.
                readIndex = 0;
                writeIndex = available;
              }
              
              // Need read again
              EnsureCapacity(102400 /* packet size*/);
              readed = InputStream.Read(buffer, writeIndex, 102400);
              if (readed < 1) {
                // If the stream ends in the middle of a payload, the partial package is dropped
                // without calling the handler.
                return;
              }
              writeIndex += readed;
              available = writeIndex - readIndex;
            }
            // Move read area for body
            readIndex += PacketHeader3.HeaderSize + h.PayloadLength;
            available = writeIndex - readIndex;
            // Each payload gets a fresh array, so the handler can keep it after the shared buffer
            // is reused.
            byte[] body = new byte[h.PayloadLength];
            System.Buffer.BlockCopy(buffer, (readIndex - h.PayloadLength), body, 0, h.PayloadLength);
            packageHandler(body);
          } else {
            throw new System.Exception("Invalid identifier DLink package.");
          }
        }
        // MoveToLeft current fragment
        if (available != 0) {
          // After all complete packages are handled, the leftover partial bytes move to the start;
          // for example, 50 leftover bytes become buffer[0..50) with writeIndex 50.
          System.Buffer.BlockCopy(buffer, readIndex, buffer, 0, available);
        }
        readIndex = 0;
        writeIndex = available;
        //move read area
        EnsureCapacity(102400);
      }
    }
  }
  
  
  
  /// <summary>
  /// Reads one multipart header block and exposes the four custom fields. TryParseHeaders only
  /// assigns them, so a value from an earlier block stays until another matching header replaces
  /// it.
  /// </summary>
  public class MultipartHeaderReader : HeaderReaderBase
  {
    string userdata0;
    
    public string Userdata0
    {
      get {
        return userdata0;
      }
    }
    
    string userdata1;
    
    public string Userdata1
    {
      get {
        return userdata1;
      }
    }
    
    string userdata2;
    
    public string Userdata2
    {
      get {
        return userdata2;
      }
    }
    
    string userdata3;
    
    public string Userdata3
    {
      get {
        return userdata3;
      }
    }
    
    public MultipartHeaderReader(Stream initialStream)
      : base(initialStream) {}
    
    /// <summary>
    /// Scans from readIndex for CRLF pairs, with mi trailing i by one byte, and each line runs from
    /// last to just before the CR. Header names are matched case-insensitively. Values are taken
    /// after the first colon, so "Userdata0: a:b" gives "a".
    /// </summary>
    protected override bool TryParseHeaders()
    {
      bool foundEmptyString = false;
      int mi = readIndex;
      int last = mi;
      int i = mi + 1;
      for (; !foundEmptyString && i < writeIndex; ++i) {
        if (buffer[mi] == '\r' && buffer[i] == '\n') {
          string header = System.Text.Encoding.ASCII.GetString(buffer, last, mi - last);
          
          last = i + 1;
          
          header.ToLower();
          
          // "Content-Length: 1234" gives 1234 from the first run of digits; if both length headers
          // appear, the later one wins.
          if (header.StartsWith("content-length", StringComparison.OrdinalIgnoreCase)) {
            // need extract body len
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(header, @"\d+");
            if (match != System.Text.RegularExpressions.Match.Empty) {
              bodyLength = int.Parse(match.Value);
            }
          }
          if (header.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase)) {
              System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(header, @"\d+");
              if (match != System.Text.RegularExpressions.Match.Empty) {
                  bodyLength = int.Parse(match.Value);
              }
          }
          
          // Content type
          if (header.StartsWith("content-type", StringComparison.OrdinalIgnoreCase)) {
            var headerBits = header.Split(':');
            if (headerBits.Length > 1) {
              contentType = headerBits[1].Trim();
            }
          }
          
          // Opaque data - custom
          if (header.StartsWith("Userdata0", StringComparison.OrdinalIgnoreCase)) {
            var headerBits = header.Split(':');
            if (headerBits.Length > 1) {
              userdata0 = headerBits[1].Trim();
            }
          }
          
          // Opaque data - custom
          if (header.StartsWith("Userdata1", StringComparison.OrdinalIgnoreCase)) {
            var headerBits = header.Split(':');
            if (headerBits.Length > 1) {
              userdata1 = headerBits[1].Trim();
            }
          }
          
          // Opaque data - custom
          if (header.StartsWith("Userdata2", StringComparison.OrdinalIgnoreCase)) {
            var headerBits = header.Split(':');
            if (headerBits.Length > 1) {
              userdata2 = headerBits[1].Trim();
            }
          }
          
          // Opaque data - custom
          if (header.StartsWith("Userdata3", StringComparison.OrdinalIgnoreCase)) {
            var headerBits = header.Split(':');
            if (headerBits.Length > 1) {
              userdata3 = headerBits[1].Trim();
            }
          }
          
          // \r\n - is empty header string
          foundEmptyString = header == "" && bodyLength > 0;
        }
        // The scan stops only at an empty line that comes after a positive body length. For
        // "Content-Length: 5" followed by two CRLFs starting at readIndex 0, the empty line's LF
        // is at 20, the loop then increments i to 21, and the body starts there.
        mi = i;
      }
      
      // seek
      if (foundEmptyString) {
        // mark as seek
        readIndex = i;
        
        // readed
        available = writeIndex - readIndex;
      } else {
        // When the block is incomplete, readIndex is left as it was, so the next call scans again
        // from the block's start.
        bodyLength = -1;
      }

      return foundEmptyString;
    }
  }
}
#pragma warning restore SA1500, SA1507, SA1508, SA1402, SA1400, SA1413, SA1512, SA1300, SA1514, SA1515, SA1516, SA1413, SA1405, SA1406
