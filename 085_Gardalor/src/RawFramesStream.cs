using System;
using System.Linq;
using Gardalor;
using Gardalor.NewArchive;
using IArchiveFrameReader = DependencyStream; // a stream of frames each with its dependencies, under its built name
using ArchiveReadParametrs = ReadParams; // what a read asks for, under its built name

/// <summary>
/// Предназначен для чтения сырых кадров из архивных чанков с учетом зависимостей кадров.
/// </summary>
internal class RawFramesStream : IDisposable, IMediaStreamBase<RawFrameWithDependencies>, IArchiveFrameReader
{
    /// <summary>
    /// Источник архивных чанков.
    /// </summary>
    private readonly IArchiveReaderSource _rawFramesStream;

    /// <summary>
    /// Описание потока чанков.
    /// </summary>
    private readonly StreamDescription _streamDescription;

    /// <summary>
    /// Предназначен для преобразования MediaChunk в RawFrameWrapper.
    /// </summary>
    private readonly MediaChunkFactory _rawFrameToMediaChunkConverter;

    /// <summary>
    /// Флаг, указывающий на то, что данный объект уже уничтожен и вызов методов у него недопустим.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Создает экземпляр RawFramesStream.
    /// </summary>
    /// <param name="frameDecodingService">Сервис декодирования.</param>
    /// <param name="storageContainer">Источник архивных чанков.</param>
    /// <param name="streamDescription">Описание потока.</param>
    public RawFramesStream(FrameDecodingService frameDecodingService, IArchiveReaderSource storageContainer, StreamDescription streamDescription)
    {
        if (frameDecodingService == null)
            throw new ArgumentNullException("frameDecodingService");

        _rawFramesStream = storageContainer;
        _streamDescription = streamDescription;

        _rawFrameToMediaChunkConverter = new MediaChunkFactory(frameDecodingService);
    }

    /// <summary>
    /// Читает набор кадров из архива.
    /// </summary>
    /// <param name="readParams">Параметры чтения.</param>
    /// <param name="status">Статус операции чтения.</param>
    /// <returns>Массив кадров с зависимостями.</returns>
    public RawFrameWithDependencies[] Read(ArchiveReadParametrs readParams, out MediaStreamStatuses status)
    {
        // Every public read checks disposal first.
        if (_isDisposed)
            throw new ObjectDisposedException("RawFramesStream");

        // The result is sized to the request and trimmed to the number actually read at the end.
        var result = new RawFrameWithDependencies[readParams.FramesCount];

        int scuccessfullReads = 0;

        var enterTime = System.Environment.TickCount;

        do
        {
            var rawFrameReadParams = new ArchiveReadParametrs
            {
                ReadForvard = readParams.ReadForvard,
                FramesCount = readParams.FramesCount - scuccessfullReads,
                SkipTime = readParams.SkipTime,
                OnlyIFrames = readParams.OnlyIFrames
            };

            var chunkWithDependenciesArray = _rawFramesStream.Read(rawFrameReadParams, out status);

            // An empty batch ends the loop even if fewer records than asked were read.
            if (chunkWithDependenciesArray.Length == 0)
                break;

            foreach (var withDependencies in chunkWithDependenciesArray)
            {
                RawFrameWithDependencies rawFrame;

                if (TryCreateRawFrameWithDependencies(withDependencies, out rawFrame))
                {
                    result[scuccessfullReads++] = rawFrame;
                    // The one-minute timeout restarts after every successful frame, so it only
                    // stops reading that makes no progress.
                    enterTime = System.Environment.TickCount;
                }
            }
        }
        while (scuccessfullReads < readParams.FramesCount && !DateExtension.HasTimedOut(ref enterTime, 1000 * 60));

        // With no frames read, EOF overrides whatever status the source gave.
        if (scuccessfullReads == 0)
            status = MediaStreamStatuses.EOF;

        Array.Resize(ref result, scuccessfullReads);

        return result;
    }

    /// <summary>
    /// Пытается сконвертировать архивный чанк <paramref name="withDependencies" /> в сырой кадр <paramref name="rawFrame" />.
    /// </summary>
    /// <param name="withDependencies">Архивный чанк с зависимостями.</param>
    /// <param name="rawFrame">Сконвертированный кадр с зависимостями.</param>
    /// <returns>True - в случае успешной конвертации, false - в случае возникновения ошибки.</returns>
    private bool TryCreateRawFrameWithDependencies(MediaChunkWithDependencies withDependencies, out RawFrameWithDependencies rawFrame)
    {
        if (_isDisposed)
            throw new ObjectDisposedException("RawFramesStream");

        bool result = true;

        rawFrame = new RawFrameWithDependencies();

        // Dependencies are converted before the frame itself because the factory links each frame
        // to the previous one it converted.
        int dependenciesLength = withDependencies.Dependencies.Length;

        if (dependenciesLength > 0)
        {
            rawFrame.Dependencies = new Gardalor.RealTimeFrameProviding.RawFrameWrapper[dependenciesLength];

            int writePos = 0;

            foreach (var chunkData in withDependencies.Dependencies)
            {
                Gardalor.RealTimeFrameProviding.RawFrameWrapper dependency;

                if (!_rawFrameToMediaChunkConverter.TryCreateRawFrame(
                    chunkData.Key, _streamDescription, out dependency))
                {
                    result = false;
                    // After one failed dependency the rest are skipped, but the main chunk is
                    // still converted; the result is false either way.
                    break;
                }

                rawFrame.Dependencies[writePos] = dependency;
                writePos++;
            }
        }

        Gardalor.RealTimeFrameProviding.RawFrameWrapper chunk;

        if (_rawFrameToMediaChunkConverter.TryCreateRawFrame(
            withDependencies.Chunk.Key, _streamDescription, out chunk))
        {
            rawFrame.Chunk = chunk;
        }
        else
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Освобождает использованные ресурсы.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;

        // The source is disposed together with this stream, so it must not be shared with other
        // owners.
        if (_rawFramesStream != null)
            _rawFramesStream.Dispose();
    }
}
