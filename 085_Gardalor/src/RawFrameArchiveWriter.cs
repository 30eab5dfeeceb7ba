using System;

using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Routes each raw frame to one of two converters, one per media type, and hands the resulting
/// chunk to the local archive.
/// </summary>
internal class RawFrameArchiveWriter : ArchiveFramesWriter
{
    /// <summary>
    ///     Local archive for writing.
    /// </summary>
    private readonly ArchiveManager2 _localArchive;

    /// <summary>
    ///     Converter frame container for video frames.
    /// </summary>
    private readonly RawFrameToChunkConverter _videoConverter;

    /// <summary>
    ///     Converter frame container for audio frames.
    /// </summary>
    private readonly RawFrameToChunkConverter _audioConverter;

    /// <summary>
    ///     The constructor.
    /// </summary>
    /// <param name="archiveType">The archive type.</param>
    /// <param name="objectGuid">The ID of archive object.</param>
    /// <param name="localArchive">The local archive.</param>
    /// <param name="frameDecodingService">Frame decoding service.</param>
    /// <exception cref="ArgumentNullException"><paramref name="localArchive" /> or <paramref name="frameDecodingService" /> is null.</exception>
    public RawFrameArchiveWriter(
        ArchiveTypes archiveType, Guid objectGuid, ArchiveManager2 localArchive,
        FrameDecodingService frameDecodingService)
    {
        if (localArchive == null)
        {
            throw new ArgumentNullException("localArchive");
        }

        if (frameDecodingService == null)
        {
            throw new ArgumentNullException("frameDecodingService");
        }

        _localArchive = localArchive;

        // Both converters share the decoding service and differ only in media type, so one stream
        // descriptor exists for video and one for audio of the same object.
        _videoConverter = new RawFrameToChunkConverter(
            frameDecodingService,
            new MediaStreamDescriptor(archiveType, Gardalor.NewArchive.MediaTypes.Video, objectGuid));

        _audioConverter = new RawFrameToChunkConverter(
            frameDecodingService,
            new MediaStreamDescriptor(archiveType, Gardalor.NewArchive.MediaTypes.Audio, objectGuid));
    }

    /// <summary>
    ///     Writes the frame without reporting the bytes for writing count.
    /// </summary>
    /// <param name="frame">The frame.</param>
    /// <returns><c>true</c> - the frame was converted and passed for saving; <c>false</c> - the frame could not be converted.</returns>
    public bool TryWriteAsync(RawFrameWrapper frame)
    {
        int bytesForWriting;
        return TryWriteAsync(frame, out bytesForWriting);
    }

    /// <summary>
    ///     The function to pass frame to the archive for saving.
    /// </summary>
    /// <param name="frame">The frame.</param>
    /// <param name="bytesForWriting">The parameter to receive bytes for writing count.</param>
    /// <returns><c>true</c> - the frame was converted and passed for saving; <c>false</c> - the frame could not be converted.</returns>
    public bool TryWriteAsync(RawFrameWrapper frame, out int bytesForWriting)
    {
        bytesForWriting = 0;
        MediaChunk convertedFrame;

        // appropriate convertor for frame type (audio or video)
        var convertor = (frame.IsVideoFrame() ? _videoConverter : _audioConverter);
        // On a failed conversion nothing reaches the archive and bytesForWriting stays 0.
        if (convertor.TryConvert(frame, out convertedFrame))
        {
            // The chunk is disposed right after SaveFrameIfEnabled returns, so the archive must
            // not keep a reference to it past that call.
            using (convertedFrame)
            {
                // Measured before saving, so the count is reported even when saving is disabled.
                bytesForWriting = convertedFrame.GetDataLength();
                _localArchive.SaveFrameIfEnabled(convertedFrame);
            }

            return true;
        }

        return false;
    }
}
