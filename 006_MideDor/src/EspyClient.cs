/*
 * Plays a folder of stored frame files as a live stream, pacing each file by a timestamp carried
 * in its name. The playback loop lists and sorts the folder, and StartPlayback ties the first
 * file's timestamp to the current UTC clock. Each later file is read whole and handed to the
 * decoder once the same amount of wall-clock time has passed, and decoded frames come back through
 * FrameReceived to PushFrame. After the last file the loop pauses and replays from the start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Чтение из папки с архивами
/// </summary>
public abstract class FileWatchFrameSourceBase : CameraStreamBase
{
    private VideoStreamDecoder _vpu265Parser;
    private List<string> _fileNames;
    private int _fileNamesIndex;
    /// <summary>
    /// _filmmakingStart holds the first file's timestamp and _filmmakingRealTimeStart the UTC
    /// moment playback began; together they map file time onto wall-clock time.
    /// </summary>
    private DateTime _filmmakingStart;
    private DateTime _filmmakingRealTimeStart;

    private readonly VideoCodec2 _statsHolderLive = new PlainVideoCodec();

    public FileWatchFrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {

    }

    protected override void PlaybackLoop(CancellationToken b)
    {
        _vpu265Parser = new VideoStreamDecoder(memoryManager);
        _vpu265Parser.FrameReceived += PushFrame;

        _fileNames = new List<string>(Directory.GetFiles(subParams.AdditionalParams));
        _fileNames.Sort();
        StartPlayback();

        while (!b.IsCancellationRequested)
        {
            // An empty folder is listed again every 2 s until files appear.
            if (_fileNames.Count == 0)
            {
                ThreadHelper.Wait(2000);
                _fileNames = new List<string>(Directory.GetFiles(subParams.AdditionalParams));
                _fileNames.Sort();
                StartPlayback();
                continue;
            }
            // Example: if the first file is stamped T and this one T + 1.5 s, it is played once
            // more than 1500 ms have passed since StartPlayback; until then the loop sleeps 10 ms
            // and checks again.
            DateTime fileTime = GetFileTime(_fileNames[_fileNamesIndex]);
            // Ожидание, когда будет пора запускать исполнение воспроизведения
            if ((DateTime.UtcNow - _filmmakingRealTimeStart).TotalMilliseconds > (fileTime - _filmmakingStart).TotalMilliseconds)
            {
                byte[] frameBuf = File.ReadAllBytes(Path.Combine(subParams.AdditionalParams, _fileNames[_fileNamesIndex]));
                AnalyzeFrame(frameBuf);

                _fileNamesIndex++;
                // After the last file the list is not read again; playback restarts from index 0
                // with a fresh real-time start after a 2 s pause.
                if (_fileNamesIndex >= _fileNames.Count)
                {
                    ThreadHelper.SleepSafely(2000);
                    StartPlayback();
                }
            }
            else
                ThreadHelper.SleepSafely(10);
        }
    }

    private void StartPlayback()
    {
        _fileNamesIndex = 0;
        if (_fileNames.Count == 0)
            return;
        _filmmakingStart = GetFileTime(_fileNames[0]);
        _filmmakingRealTimeStart = DateTime.UtcNow;
    }

    private DateTime GetFileTime(string fileName)
    {
        // The second dot-separated part of the bare file name must be a DateTime.ToBinary value,
        // and taking the bare name keeps dots in folder names out of the split; a name without a
        // dot throws IndexOutOfRangeException.
        return DateTime.FromBinary(long.Parse(Path.GetFileName(fileName).Split('.')[1]));
    }

    private void AnalyzeFrame(byte[] frameBuf)
    {
        if (frameBuf == null || frameBuf.Length == 0)
            return;
        _vpu265Parser.Submit(frameBuf, true, _statsHolderLive);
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

/// <summary>
/// Adds nothing to the base class, so the plugin can name it as a concrete stream class.
/// </summary>
public class FileWatchFrameSource : FileWatchFrameSourceBase
{
    public FileWatchFrameSource(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }
}
