/*
 * Reads frames one at a time from the HTTP response with ContentLengthReader until cancellation is
 * requested. Each frame that starts with a JPEG start marker is stamped, copied into managed
 * memory and pushed. Other frames are dropped. A null result from the reader throws
 * SubStreamException and ends playback.
 */
using Basic.Device.CameraService;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Utils.Cgi;

public abstract class MjpegStreamBase2 : HttpGetFrameProvider
{
    public MjpegStreamBase2(ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override void PlaybackLoop(CancellationToken ct)
    {
        ContentLengthReader parser = new ContentLengthReader(ResponseStream);
        while (!ct.IsCancellationRequested)
        {
            byte[] data = parser.ReadFrame();
            if (data == null) throw new SubStreamException("Парсер возвратил пустой массив.");
            ProcessFrameData(data);
        }
    }
    private void ProcessFrameData(byte[] data)
    {
        if (data == null ||
          data.Length == 0) return;
        // 0xFF 0xD8 is the JPEG start-of-image marker. Data without this marker is dropped without
        // any error.
        if (data[0] == 0xFF &&
          data[1] == 0xD8)
        {
            Gardalor.Frames.Video.RawMJPEGFrame frame = new Gardalor.Frames.Video.RawMJPEGFrame();
            LegacyFrameProvider.StampFrame(frame);
            frame.UndecodedRefData = memoryManager.CreateReferencedBytesFrom(data);
            PushFrame(frame);
        }
    }
}
