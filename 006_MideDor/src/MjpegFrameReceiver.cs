/*
 * Receives an MJPEG video stream over HTTP and passes each assembled frame to the base class's
 * PushFrame. OpenStream opens an HttpStreamClient to /mjpeg.cgi, and CreateRtpParser builds its
 * parser from that client's response stream and headers. PlaybackLoop reads chunks from a
 * multipart parser and submits each one to a FrameAssembler3, whose FrameReceived event forwards
 * finished frames. ClearSources closes the same client, so it needs OpenStream to have run first.
 */
using System;

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Используется для потока MJPG.
/// </summary>
class MjpegFrameReceiver : FrameProviderBase9
{
  private HttpStreamClient tcpClient_;
  private FrameAssembler3 _streamReader;

  /// <summary>
  /// One codec context is reused for every chunk submitted to the assembler.
  /// </summary>
  private readonly IFrameContext _frameContext = new PlainVideoCodec();

  public MjpegFrameReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  { }

  protected override bool OpenStream(System.Threading.CancellationToken token)
  {
    // Port 80 is used for video where the connection address names no port.
    const int mjpgSourcePort = 80;
    base.SetServerAndPort(mjpgSourcePort);
    auxiliaryText = "/mjpeg.cgi";
    HttpRequestSettings request = new HttpRequestSettings();
    request.PreemptiveAuth = true;
    // The client is kept in a field because CreateRtpParser and ClearSources both use it later.
    tcpClient_ = new HttpStreamClient(ipAddress, port, auxiliaryText, credentials, ConnectionParametersExtensions.IsSecureConnectionEnabled(conParams), request, UsesIpv6);
    tcpClient_.Open();
    return true;
  }

  protected override void PlaybackLoop(System.Threading.CancellationToken token)
  {
    // A new assembler is made on each run, so a handler from an earlier run is never attached to
    // this one.
    _streamReader = new FrameAssembler3(memoryManager);
    _streamReader.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(base.PushFrame);

    var parser = new HttpMultipartParser();
    ((IParser)parser).InitializeParameters(frameSource);
    while (!token.IsCancellationRequested)
    {
      ByteDataChunk bytes = parser.ReadChunk(token);
      // The loop ends at the stop; a null or empty chunk ends reception by throwing.
      if (bytes == null || bytes.Length <= 0)
      {
        throw new Exception("HTTP_TDP_FrameReceiver. Парсер возвратил пустой массив.");
      }
      ProcessChunk(bytes);
    }
  }

  private void ProcessChunk(ByteDataChunk b)
  {
    _streamReader.Submit(b, true, _frameContext);
  }


  protected override void ClearSources()
  {
    tcpClient_.Close();
  }

  protected override ChunkParser CreateRtpParser()
  {
    return new ParserConfigurationStore(
      tcpClient_.ResponseStream,
      tcpClient_.ResponseHeaders, 
      null);

  }
}
