using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

/// <summary>
/// Поток захвата видео по HTTP
/// </summary>
public abstract class Mpeg4StreamBase3 : HttpStreamSourceBase3
{
    protected Mpeg4FrameParser5 frameParser;

    /// <summary>
    /// ctor
    /// </summary>
    public Mpeg4StreamBase3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    /// <summary>
    /// Метод получения видеопотока от камеры
    /// </summary>
    protected override void PlaybackLoop(CancellationToken token)
    {
        // A new parser is built on each session, so no partial frame data carries over from a
        // previous connection.
        frameParser = new Mpeg4FrameParser5();         
        // The callback must be set before data is parsed, or assembled frames are lost.
        frameParser.FrameReceived = OnMpeg4Frame;
        frameParser.Reset();
        
        var rtspCl = new MultipartFrameReader6(ResponseStream);
        while (!token.IsCancellationRequested)
        {
            var data = rtspCl.ReadFrame();

            if (data == null)//ноль - кодек не смог выдать фрейм
            {
                throw new SubStreamException("Парсер возвратил пустой массив.");
            }
            
            ProcessPayload(data);
        }
    }

    /// <summary>
    /// Callback - событие получения готового кодированного кадра
    /// </summary>
    /// <param name="frame"></param>
    protected void OnMpeg4Frame(RawMPEG4Frame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        PushFrame(frame);
    }

    /// <summary>
    /// Вход для разделения считанного потока на распакованные видеокадры кодека и последующая подача их декодеру
    /// </summary>
    protected virtual void ProcessPayload(byte[] data)
    {
        if (data == null || data.Length == 0) return;
        
        // A payload may hold several MPEG-4 frames; it is cut at the MPEG-4 start codes and each
        // non-empty part is parsed separately.
        var splitted = FrameAssembler4.SplitOnDelimiter(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));
        foreach (var singleFrameData in splitted)
        {
            if (singleFrameData == null || singleFrameData.Length == 0) continue;
            // FrameTimestamp is passed by ref, so the parser advances the shared timestamp for
            // each frame.
            frameParser.HandleFrameData(singleFrameData, 0, singleFrameData.Length, StreamId, ref startTicks);
        }
    }
}
