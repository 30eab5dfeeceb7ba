/*
 * Reads an MJPEG stream from the network in chunks and turns it into frames. ReadFrames creates a
 * frame source wired to the base frame-received handler, then reads chunks until cancellation.
 * Each chunk is pushed into that frame source together with a buffer owned by this instance.
 */
using Gardalor;
using Basic.Collections;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Environment;
using BasicImaging;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using Timings;

/// <summary>
/// Базовый класс потока Mjpeg.
/// </summary>
public abstract class MjpegSubStreamBase : HttpMjpegStreamBase
{
  #region Конструктор

  protected MjpegSubStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  #endregion Конструктор

  #region Поля класса
  /// <summary>
  /// Created anew on each ReadFrames call; ProcessChunk relies on it already being set.
  /// </summary>
  private VideoFrameSource frameSource;

  private readonly CameraSettings frameBuffer = new FrameBuffer6();

  #endregion Поля класса
  protected override void ReadFrames(CancellationToken token)
  {
    this.frameSource = new VideoFrameSource(ReferencedBytesFactory);
    this.frameSource.FrameReady += base.OnFrameReceived;

    ChunkReader chunkReader = new ChunkReader(this.networkStream);
    while (!token.IsCancellationRequested)
    {
      ByteDataChunk onePart = chunkReader.ReadChunk(token);

      // A null or zero-length chunk ends the read loop with an exception instead of continuing.
      if (null == onePart || onePart.Length <= 0)
      {
        throw new SubStreamException("Mjpeg_SubStream. Парсер возвратил пустой массив.");
      }

      this.ProcessChunk(onePart);
    }
  }

  private void ProcessChunk(ByteDataChunk chunk)
  {
    this.frameSource.PushData(chunk, true, this.frameBuffer);
  }
}
