using System;

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Используется для потока MJPG.
/// </summary>
class MjpegFrameReceiver : FrameProviderBase9
{
  private MjpegStreamReader tcpClient_;
  private FrameAssembler3 _streamReader;

  private readonly IFrameContext _frameContext = new PlainVideoCodec();

  public MjpegFrameReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  { }

  protected override bool OpenStream()
  {
    // Port 80 is always used for video, whatever port the connection address names.
    const int mjpgSourcePort = 80;
    base.SetPort(mjpgSourcePort);
    Path = "/mjpeg.cgi";
    MjpegRequest request = new MjpegRequest();
    request.SetKeepAlive(true);
    tcpClient_ = new MjpegStreamReader(Host, Port, Path, CameraCredentials, request, base.GetConnectionTimeout());
    // CreateParser reads the content type and boundary from tcpClient_, so it depends on
    // OpenStream having created and connected it first.
    tcpClient_.Connect();
    return true;
  }

  protected override void ReceiveLoop()
  {
    _streamReader = new FrameAssembler3(ReferencedBytes);
    _streamReader.FrameReceived += new Action<RawVideoFrame>(base.OnFrameReceived);

    var parser = new ChunkReader();
    ((IParserInitializer)parser).InitializeParameters(DataStream);
    while (true)
    {
      ByteDataChunk bytes = ((IChunkSource)parser).ReadChunk();
      // The loop has no other exit; a null or empty chunk ends reception by throwing.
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


  protected override void CloseStream()
  {
    tcpClient_.Disconnect();
  }

  protected override ChunkParser CreateParser()
  {
    return new FrameParser(
      tcpClient_.GetContentType(),
      tcpClient_.GetBoundary(), 
      null);

  }
}
