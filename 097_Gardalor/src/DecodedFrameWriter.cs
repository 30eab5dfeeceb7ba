/*
 * Writes decoded video frames for one writer id into a named shared-memory ring created by the
 * supplied factory, so that other decoder processes can read them. The constructor sizes every
 * slot from the converter's scaled dimensions at 32 bits per pixel, plus the serializer header and
 * a 4-byte status word. Each write reserves a slot and stores the status as an Int32 at offset 0.
 * A successful frame is then serialized after the status, while any other status is written alone.
 * Dispose releases the shared memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.DecodingSystem;

/// <summary>
/// Обеспечивает запись кадров для канала в общую память, доступную для чтения внутренним процессам декодера.
/// </summary>
internal class DecodedFrameWriter
{
  private readonly DecodedFrameSerializer _framesConvertor;
  private readonly ISharedMemoryAccessor _memoryManager;
  private readonly IUnsafeBytesStore _videoFramesConvertor;
  private readonly int _writingTimeoutMilliseconds;
  private readonly int _maxFrameByteLength;

  /// <summary>
  /// Максимальная длина кадра в байтах.
  /// </summary>
  public int FrameSize
  {
    get { return _maxFrameByteLength; }
  }

  public DecodedFrameWriter(Guid writerId, int maxFrameCount, TimeSpan writingTimeout,
    IUnsafeBytesStore videoFramesConvertor, ISharedMemoryFactory buffersFactory)
  {
    if (writerId == Guid.Empty)
      throw new ArgumentException("writerId");

    if (videoFramesConvertor == null)
      throw new ArgumentNullException("videoFramesConvertor");

    if (buffersFactory == null)
      throw new ArgumentNullException("buffersFactory");

    // The timeout is truncated to whole milliseconds, because Reserve takes an int.
    _writingTimeoutMilliseconds = (int)writingTimeout.TotalMilliseconds;
    _videoFramesConvertor = videoFramesConvertor;

    _framesConvertor = new DecodedFrameSerializer();
    // The slot must fit the largest image the converter can output: ScaledHeight rows at the
    // 32-bit stride, then the header and the status word. For example, a 2560-byte stride and 480
    // rows give 1,228,800 bytes, plus HeaderSize, plus 4.
    int expectedBufferLength = videoFramesConvertor.ConvertionParameters.ScaledHeight * BitMath.CalculateStride(videoFramesConvertor.ConvertionParameters.ScaledWidth, 32);
    _maxFrameByteLength = expectedBufferLength + _framesConvertor.HeaderSize + 4;

    // The name joins the decoded-frames prefix with the id as 32 digits without hyphens. A reader
    // must build the same name to open this memory.
    _memoryManager = buffersFactory.CreateSharedMemoryAccessor(
      string.Format("{0}{1:N}", ServerConstants.DecodedFramesPrefix, writerId),
      SharedMemoryFileMode.Create, FrameSize, maxFrameCount);
  }

  /// <summary>
  /// Пишет видеокадр в общую память.
  /// </summary>
  /// <param name="frameStatus">Тип кадра.</param>
  /// <param name="decodedVideoFrame">Кадр.</param>
  /// <param name="cancellationToken"></param>
  public void WriteFrameInto(DecodedFrameStatus frameStatus, IDecodedFrame decodedVideoFrame, CancellationToken cancellationToken)
  {
    int frameLength;

    if (frameStatus == DecodedFrameStatus.Success)
    {
      frameLength = _framesConvertor.GetFrameSize(decodedVideoFrame, _videoFramesConvertor);
      // The extra 4 bytes hold the status word, which is written before the frame data.
      using (var cyclicBufferAccessor = _memoryManager.Reserve(frameLength + 4, _writingTimeoutMilliseconds, cancellationToken))
      {
        using (var writeableBuffer = cyclicBufferAccessor.GetPlaneData())
        {
          Marshal.WriteInt32(writeableBuffer.Ptr, (int)frameStatus);
          // The frame is serialized into a view that starts 4 bytes in, just after the status.
          using (var imageBuffer = writeableBuffer.CreateSubBytes(4))
          {
            _framesConvertor.Serialize(decodedVideoFrame, imageBuffer, _videoFramesConvertor);
          }
        }
      }
    }
    else
    {
      // A non-success frame needs only the 4-byte status, so readers learn the outcome without any
      // image data.
      frameLength = 4;
      using (var cyclicBufferAccessor = _memoryManager.Reserve(frameLength, _writingTimeoutMilliseconds, cancellationToken))
      {
        using (var writeableBuffer = cyclicBufferAccessor.GetPlaneData())
        {
          Marshal.WriteInt32(writeableBuffer.Ptr, (int)frameStatus);
        }
      }
    }
  }

  public void Dispose()
  {
    _memoryManager.Dispose();

    GC.SuppressFinalize(this);
  }
}
