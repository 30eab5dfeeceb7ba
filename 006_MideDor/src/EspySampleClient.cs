/*
 * Plays a folder of files named 1, 2, 3 and so on, either bare or with .mp4, as a stream with one
 * file per frame. The playback loop reads each numbered file whole and submits it to the decoder,
 * whose FrameReceived event feeds PushFrame. It then sleeps to keep the configured frame rate.
 * When the next number is missing, the loop ends after a 5 s pause.
 */
using System.IO;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Чтение из папки с пронумерованными файлами
/// </summary>
public abstract class SequentialFileFrameSourceBase : CameraStreamBase
{
    private VideoStreamDecoder _vpu265SampleParser;

    private readonly VideoCodec2 _statsHolderLive = new RawVideoCodec();
    private int _fileNameIndex = 1;

    public SequentialFileFrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {

    }

    protected override void PlaybackLoop(CancellationToken b)
    {
        _vpu265SampleParser = new VideoStreamDecoder(memoryManager);
        _vpu265SampleParser.FrameReceived += PushFrame;

        string dir = subParams.AdditionalParams;
        StartPlayback();

        while (!b.IsCancellationRequested)
        {
            string fileName = string.Empty;
            // The bare number is tried before the .mp4 name, so if both files exist the bare one
            // is played.
            if (File.Exists(Path.Combine(dir, _fileNameIndex.ToString())))
            {
                fileName = Path.Combine(dir, _fileNameIndex.ToString());
            }
            else if (File.Exists(Path.Combine(dir, _fileNameIndex.ToString() + ".mp4")))
            {
                fileName = Path.Combine(dir, _fileNameIndex.ToString() + ".mp4");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                ThreadHelper.SleepSafely(5000);
                return;
            }

            byte[] frameBuf = File.ReadAllBytes(fileName);
            AnalyzeFrame(frameBuf);

            _fileNameIndex++;

            // Integer division sets the pause: 25 fps gives 40 ms and 30 fps gives 33 ms.
            Thread.Sleep(1000 / subParams.LiveFrameRate);
        }
    }

    private void StartPlayback()
    {
        // Numbering restarts at 1 and the decoder is flushed; the loop calls this once before the
        // first file.
        _fileNameIndex = 1;
        _vpu265SampleParser.Flush();
    }

    private void AnalyzeFrame(byte[] frameBuf)
    {
        // A null or empty buffer flushes the decoder first; the buffer is then submitted in either
        // case.
        if (frameBuf == null || frameBuf.Length == 0)
        {
            _vpu265SampleParser.Flush();
        }

        _vpu265SampleParser.Submit(frameBuf, true, _statsHolderLive);
    }

    protected override bool OpenStream(CancellationToken b)
    {
        // Здесь только проверка наличия папки. Никаких соединений, разделений вычислений по кадрам
        // и прочего. Проще гораздо.
        return Directory.Exists(subParams.AdditionalParams);
    }

    protected override void ClearSources()
    {
    }
}

public class SequentialFileFrameSource : SequentialFileFrameSourceBase
{
    public SequentialFileFrameSource(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }
}
