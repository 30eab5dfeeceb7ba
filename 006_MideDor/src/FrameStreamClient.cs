/*
 * Sends queued sound frames to a server over a TCP back channel, while a separate login connection
 * on the main service port stays signed in. OpenStream first runs the login client's blocking
 * handshake, which then starts a heartbeat thread, and only afterwards connects the sound socket.
 * PushSoundFrame fills a queue that PlaybackLoop drains. PlaybackLoop wraps each frame in a
 * 12-byte header whose last four bytes carry the body length, and drops any reply the server has
 * sent. ClearSources logs out and closes both connections. Both classes read every reply the same
 * way: read the fixed header, take its length field, then read and discard that many bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

using System.Threading;

using System.Drawing.Imaging;



using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.OutputQueues;

using Basic.Queues;
using Gardalor.Frames;

using GardalorAddins;
using GardalorAddins.Logging;
using ByteReader = LittleEndianReader;




/// <summary>
/// Opens the login and sound connections, then streams framed sound from the queue until the token
/// is cancelled.
/// </summary>
public class
FrameStreamClient2
: FrameProviderBase2
{
  /// <summary>
  /// port for main service
  /// </summary>
  private const
  int
  MainServicePort
  = 5050;


  /// <summary>
  /// backchannel port.
  /// </summary>
  private const
  int
  BackChannelPort
  = 5052;


  /// <summary>
  /// Every message, sent or received, starts with a fixed header this long.
  /// </summary>
  private const
  int
  HeaderLength
  = 12;


  /// <summary>
  /// The header's four bytes from this offset, up to HeaderLength, hold the byte count of the body
  /// that follows.
  /// </summary>
  private const
  int
  LengthOffset
  = 8;


  private KenoMdLoginClient
  loginClient;

  private TcpClient
  soundClient;

  private NetworkStream
  soundStream;

  private readonly
  ByteReader
  byteReader
  = new
    ByteReader
    ();

  // must be set to above 1500 as single "audio frame" must fit.
  private readonly
  byte[]
  receiveBuffer
  = new
    byte[
    3000];

  /// <summary>
  /// Hands frames from PushSoundFrame over to PlaybackLoop.
  /// </summary>
  private readonly
  OutputSoundQueue
  soundQueue
  = new
    OutputSoundQueue
    (
    16);


  /// <summary>
  /// Header sent before each sound payload. PlaybackLoop overwrites its length field on every
  /// frame, so only that method may write to it.
  /// </summary>
  private readonly
  byte[]
  soundHeader
  = new
    byte[] {
      0x00,
      0x00,
      0x01,
      0xC7,
      0x00,
      0x00,
      0x00,
      0x00,

      0x4C, 0x01, 0x00, 0x00
    };


  /// <summary>
  /// Eight bytes placed before each frame's data inside the payload, so they count toward the
  /// length field.
  /// </summary>
  private readonly
  byte[]
  soundPrefix
  = new
    byte[] {
      0x01,
      0x01,
      0x01,
      0x01,
      0x01,
      0x01,
      0x01,
      0x01
    };


  private readonly
  byte[]
  messageTerminator
  = new
    byte[] {
      0x00, 0x00, 0x01, 0xAB
    };

  /// <summary>
  /// Assigning port after SetServerAndPort leaves the sound socket on the port stored under
  /// BackChannelPort.
  /// </summary>
  public
  FrameStreamClient2
  (
  ConnectionParameters
  conParams,

  SubStreamParameters
  subParams)
  : base
    (
    conParams,
    subParams)
  {
    this
    .SetServerAndPort
    (
    80);

    this
    .port
    =
    this
    .ConParams
    .ExternalNetworkPortStorage
    [
    BackChannelPort]
    .PortValue;
  }


  protected override
  bool
  OpenStream
  (
  CancellationToken
  token)
  {
    // The login connection uses the port stored under MainServicePort, while the sound socket uses
    // the port set in the constructor.
    int
    mainPort
    =
    this
    .ConParams
    .ExternalNetworkPortStorage
    [
    MainServicePort]
    .PortValue;

    this
    .loginClient
    =
    new
    KenoMdLoginClient
    (
    this.conParams
    .GetCredential
    (),

    this
    .host,

    mainPort,
    conParams
    .IsNarrow);

    // Blocks through the whole handshake. The sound socket is opened only if it returns without
    // throwing.
    this
    .loginClient
    .Login();



    this
    .soundClient
    =
    SocketFactory
    .CreateTcpClient
    (
    conParams
    .IsNarrow,

    false);


    this
    .soundClient
    .Connect
    (
    this
    .host,
    this
    .port);


    this
    .soundStream
    =
    this
    .soundClient
    .GetStream
    ();


    // Returns true on every path, so a failure reaches the caller only as an exception from the
    // login or connect calls.
    return
    true;
  }


  /// <summary>
  /// Logs out before closing the sound socket. Nulling each field makes a second call do nothing.
  /// </summary>
  protected override void
  ClearSources()
  {
    if (this
    .loginClient
    !=
    null)
    {
      this
      .loginClient
      .Logout
      ();

      this
      .loginClient
      =
      null;
    }


    if
    (
    this
    .soundClient
    !=
    null)
    {
      TcpExtensions
      .CloseClient
      (
      this
      .soundClient);

      this
      .soundClient
      =
      null;
    }
  }


  /// <summary>
  /// Sends one frame per pass and re-checks the token on every pass.
  /// </summary>
  protected override void
  PlaybackLoop
  (
  CancellationToken
  token)
  {
    while
    (
    !token
    .IsCancellationRequested)
    {
      // The as cast turns any frame that is not a RawG711AFrame into null, so such frames are
      // dropped by the check below.
      RawSoundFrame
      frame
      =
      this
      .soundQueue
      .Dequeue
      (
      1000)
      as
      RawG711AFrame;


      if
      (
      frame
      !=
      null)
      {
        // Payload is prefix, frame data, then terminator. For 160 bytes of frame data it is 8 +
        // 160 + 4 = 172 bytes.
        byte[]
        payload
        =
        ByteArrayJoiner
        .Join
        (
        new
        byte[][]{
          this
          .soundPrefix,

          frame
          .UndecodedRefData
          .Buffer,

          this
          .messageTerminator});



        // Writes the payload length into the shared header at LengthOffset. In the example above
        // the header carries 172.
        this
        .byteReader
        .GetBytes
        (
        payload
        .Length,
        this
        .soundHeader,
        LengthOffset);


        this
        .soundStream
        .Write
        (
        this
        .soundHeader,
        0,
        this
        .soundHeader
        .Length);



        this
        .soundStream
        .Write
        (
        payload,
        0,
        payload
        .Length);



        // Reads at most one reply per sent frame, and only when data is already waiting, so the
        // loop does not block on a quiet server.
        if
        (
        this
        .soundStream
        .DataAvailable)
        {
          StreamHelper
          .ReadFully
          (
          this
          .soundStream,
          this
          .receiveBuffer,
          HeaderLength);


          // The body length taken from the reply header sets how many bytes SkipBytes must
          // consume.
          int
          length
          =
          ((ByteReader)this
          .byteReader)
          .GetInt32FromBytes
          (
          this
          .receiveBuffer,
          LengthOffset);



          SkipBytes
          (
          this
          .soundStream,

          this
          .receiveBuffer,
          length);
        }
      }
    }
  }


  /// <summary>
  /// Reads and discards length bytes in chunks no larger than buffer. With a 3000-byte buffer, 7000
  /// bytes are read as 3000, 3000 and 1000. A length of zero reads nothing.
  /// </summary>
  private static void
  SkipBytes
  (
  NetworkStream
  stream,

  byte[]
  buffer,

  int
  length)
  {
    // A negative length from the header stops the stream with an exception.
    if
    (
    length
    <
    0)
    {
      throw
      new
      ProtocolViolationException
      (
      "Invalid message length: " + length);
    }


    while
    (
    length
    >
    0)
    {
      int
      chunk
      =
      Math
      .Min
      (
      length,
      buffer
      .Length);


      StreamHelper
      .ReadFully
      (
      stream,

      buffer,
      chunk);


      length
      -=
      chunk;
    }
  }


  protected override void
  PushSoundFrame
  (
  RawSoundFrame
  frame)
  {
    this
    .soundQueue
    .Enqueue
    (
    frame);
  }
} // class FrameStreamClient



/// <summary>
/// Keeps a signed-in session on the main port. Login runs three request/reply exchanges, then a
/// background thread sends heartbeats.
/// </summary>
internal class
KenoMdLoginClient
{
  private const
  int
  KeepAliveInterval
  = 5000;


  private const
  int
  KeepAliveBufferSize
  = 94;


  private const
  int
  LengthOffset
  = 8;


  private const
  int
  HeaderLength
  = 12;


  private const
  string
  LoginMessageFormat
  =
  @"<MESSAGE VERSION=""1"">\r\t" +
  "<HEADER TYPE=\"4096\" />" +
  @"\r\t" +

  "<PARAMETERS N=\"{0}\" " +
  "P=\"{1}\" " +
  
  @"MAC=""{2}"" />\r</MESSAGE>";


  private const
  string
  ChannelMessage
  =
  @"<MESSAGE VERSION=""1"">\r\t<HEADER TYPE=""16444"" />\r\t" +
  
  "<PARAMETERS CH=\"1\" />" +

  @"\r</MESSAGE>";


  private const
  string
  ConfirmMessage
  =
  @"<MESSAGE VERSION=""0"">\r\t" +

  @"<HEADER TYPE=""4106"" />\r</MESSAGE>";


  private TcpClient
  tcpClient;

  private NetworkStream
  stream;

  private readonly
  string
  host;

  private readonly
  int
  port;

  private readonly
  bool
  isNarrow;


  private readonly
  NetworkCredential
  credential;


  private
  WorkerThread
  keepAliveThread;


  /// <summary>
  /// Set by Logout so the heartbeat loop ends at its next check, even if no cancellation is
  /// signalled.
  /// </summary>
  private
  bool
  stopped;


  /// <summary>
  /// Template header for outgoing messages. BuildMessage writes the body length into its copy at
  /// LengthOffset.
  /// </summary>
  private readonly
  byte[]
  messageHeader
  = new
    byte[] {
      0x00,
      0x00,
      0x01,
      0xC7,

      0x00,
      0x00,
      0x00,
      0x00,

      0x00, 0x00, 0x00, 0x00
    };


  // denotes a heartbeat message
  private readonly
  byte[]
  heartbeatMessage
  = new
    byte[] {
      0x00,
      0x00,
      0x01,
      0xC7,

      0x00,
      0x00,
      0x00,
      0x00,

      0x3D,
      0x00,
      0x00,
      0x00,

      0x3C, 0x4D, 0x45, 0x53, 0x53, 0x41, 0x47, 0x45, 0x20, 0x56, 0x45, 0x52,
      0x53, 0x49, 0x4F, 0x4E, 0x3D, 0x22, 0x30, 0x22, 0x3E, 0x0A, 0x09, 0x3C,
      0x48, 0x45, 0x41, 0x44, 0x45, 0x52, 0x20, 0x54, 0x59, 0x50, 0x45, 0x3D,
      0x22, 0x34, 0x30, 0x39, 0x38, 0x22, 0x20, 0x2F, 0x3E, 0x0A,
      0x3C, 0x2F, 0x4D, 0x45, 0x53, 0x53, 0x41, 0x47, 0x45, 0x3E, 0x0A,

      0x00, 0x00, 0x01, 0xAB
    };


  /// <summary>
  /// Appended after each message's text and counted in its body length.
  /// </summary>
  private readonly
  byte[]
  messageTerminator
  = new
    byte[] {
      0x0A,
      0x00,
      0x00,
      0x01,
      0xAB
    };


  private readonly
  ByteReader
  byteReader
  = new
    ByteReader();


  public
  KenoMdLoginClient
  (
  NetworkCredential
  credential,

  string
  host,

  int
  port,

  bool
  isNarrow)
  {
    this
    .host
    =
    host;


    this
    .port
    =
    port;


    this
    .isNarrow
    =
    isNarrow;


    this
    .credential
    =
    credential;
  }


  /// <summary>
  /// The steps must run in this order: connect, send login, channel and confirm messages each
  /// followed by consuming its reply, then start heartbeats. The heartbeat thread must not be
  /// reading replies while this method still is.
  /// </summary>
  public void
  Login()
  {
    this
    .tcpClient
    =
    SocketFactory
    .CreateTcpClient
    (
    this
    .isNarrow,

    false);


    this
    .tcpClient
    .Connect
    (
    this
    .host,
    this
    .port);


    this
    .stream
    =
    this
    .tcpClient
    .GetStream
    ();


    // Holds each 12-byte reply header and serves as the chunk buffer for skipping reply bodies,
    // 1024 bytes at a time.
    byte[]
    buffer
    = new
      byte[
      1024];


    string
    mac
    =
    NetworkInterfaceHelper
    .GetBestMatchingName
    (
    this
    .host);



    string
    message
    =
    LoginMessageFormat;

    // The user name and password are XML-escaped so that quotes or angle brackets in them cannot
    // break the message.
    message
    =
    String
    .Format
    (
    message,

    System
    .Security
    .SecurityElement
    .Escape
    (
    this
    .credential
    .UserName),

    System
    .Security
    .SecurityElement
    .Escape
    (
    this
    .credential
    .Password),
    mac);



    byte[]
    data
    =
    this
    .BuildMessage
    (
    message);



    this
    .stream
    .Write
    (
    data,
    0,
    data
    .Length);



    // The reply body is not inspected. The code only reads past it so the next exchange starts at
    // a header.
    StreamHelper
    .ReadFully
    (
    this
    .stream,

    buffer,
    HeaderLength);


    int
    length
    =
    ((ByteReader)this
    .byteReader)
    .GetInt32FromBytes
    (
    buffer,
    LengthOffset);



    SkipBytes
    (
    this
    .stream,

    buffer,
    length);



    // Second exchange, sent only after the login reply has been consumed.
    data
    =
    this
    .BuildMessage
    (
    ChannelMessage);



    this
    .stream
    .Write
    (
    data,
    0,
    data
    .Length);



    StreamHelper
    .ReadFully
    (
    this
    .stream,

    buffer,
    HeaderLength);


    length
    =
    ((ByteReader)this
    .byteReader)
    .GetInt32FromBytes
    (
    buffer,
    LengthOffset);



    SkipBytes
    (
    this
    .stream,

    buffer,
    length);



    // Third exchange, which completes the handshake.
    data
    =
    this
    .BuildMessage
    (
    ConfirmMessage);



    this
    .stream
    .Write
    (
    data,
    0,
    data
    .Length);



    StreamHelper
    .ReadFully
    (
    this
    .stream,

    buffer,
    HeaderLength);


    length
    =
    ((ByteReader)this
    .byteReader)
    .GetInt32FromBytes
    (
    buffer,
    LengthOffset);



    SkipBytes
    (
    this
    .stream,

    buffer,
    length);



    // Reset before starting the thread so that an earlier Logout does not stop the new loop at
    // once.
    this
    .stopped
    =
    false;


    this
    .keepAliveThread
    =
    WorkerThread
    .Start
    (
    new
    ListenHandler
    (
    this
    .KeepAlive
    ));
  }


  /// <summary>
  /// Does nothing to the connection if Login never ran, because both fields are still null.
  /// </summary>
  public void
  Logout()
  {
    this
    .stopped
    =
    true;


    if
    (
    this
    .keepAliveThread
    !=
    null)
    {
      this
      .keepAliveThread
      .Stop
      ();
    }


    if
    (
    this
    .tcpClient
    !=
    null)
    {
      TcpExtensions
      .CloseClient
      (
      this
      .tcpClient);


      this
      .tcpClient
      =
      null;
    }
  }


  /// <summary>
  /// Runs on the worker thread. Each pass sends a heartbeat, reads and discards its reply, then
  /// waits on the timer.
  /// </summary>
  private void
  KeepAlive
  (
  ThreadContext
  cancelToken)
  {
    try
    {
      DelayTimer
      timer
      =
      new
      DelayTimer
      (
      KeepAliveInterval);


      // Reply bodies are skipped in chunks of at most this many bytes, which is large enough for
      // the 12-byte header.
      byte[]
      buffer
      = new
        byte[
        KeepAliveBufferSize];


      CancellationToken
      token
      =
      cancelToken
      .Token;


      while
      (
      !token
      .IsCancellationRequested
      &&
      !this
      .stopped)
      {
        this
        .stream
        .Write
        (
        this
        .heartbeatMessage,
        0,
        this
        .heartbeatMessage
        .Length);


        StreamHelper
        .ReadFully
        (
        this
        .stream,

        buffer,
        HeaderLength);


        int
        length
        =
        ((ByteReader)this
        .byteReader)
        .GetInt32FromBytes
        (
        buffer,
        LengthOffset);



        SkipBytes
        (
        this
        .stream,

        buffer,
        length);



        // Waits on the DelayTimer built with KeepAliveInterval before the next heartbeat is sent.
        timer
        .WaitIfNeeded
        ();
      }
    } catch(Exception
    ex)
    {
      // Any read or write failure ends the heartbeat thread after logging. The session is not
      // reopened here.
      Logger
      .Error
      (
      ex,
      "Error reading the answers Keno MD");
    }
  }


  /// <summary>
  /// Same skip logic as in FrameStreamClient2. A negative length throws and a zero length reads
  /// nothing.
  /// </summary>
  private static void
  SkipBytes
  (
  NetworkStream
  stream,

  byte[]
  buffer,

  int
  length)
  {
    if
    (
    length
    <
    0)
    {
      throw
      new
      ProtocolViolationException
      (
      "Invalid message length: " + length);
    }


    while
    (
    length
    >
    0)
    {
      int
      chunk
      =
      Math
      .Min
      (
      length,
      buffer
      .Length);


      StreamHelper
      .ReadFully
      (
      stream,

      buffer,
      chunk);


      length
      -=
      chunk;
    }
  }


  /// <summary>
  /// Frames text as header plus ASCII text plus terminator. For 100 characters the body is 105
  /// bytes, the message is 117 bytes, and the length field holds 105. Under ASCII encoding,
  /// non-ASCII characters are replaced, so their byte count stays one.
  /// </summary>
  private byte[]
  BuildMessage
  (
  string
  text)
  {
    // get all chars in ascii mode.
    byte[]
    textBytes
    =
    System
    .Text
    .Encoding
    .ASCII
    .GetBytes
    (
    text);



    byte[]
    body
    =
    ByteArrayJoiner
    .Join
    (
    textBytes,

    this
    .messageTerminator);



    // The length covers only the body, not the 12-byte header.
    byte[]
    lengthBytes
    =
    ((ByteReader)this
    .byteReader)
    .GetBytes
    (
    body
    .Length);



    byte[]
    message
    =
    ByteArrayJoiner
    .Join
    (
    this
    .messageHeader,
    body);



    // Writes the length into the joined message at LengthOffset, not into messageHeader.
    System
    .Buffer
    .BlockCopy
    (
    lengthBytes,
    0,
    message,
    LengthOffset,
    lengthBytes
    .Length);


    return message;
  }
} // class KenoMdLoginClient
