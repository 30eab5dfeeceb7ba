using System;
using System.IO;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Позволяет сконвертировать RawFrameWrapper в MediaChunk.
/// </summary>
internal class MediaChunkFactory
{
    /// <summary>
    /// Сервис декодирования.
    /// </summary>
    private readonly FrameDecodingService frameDecodingService;

    /// <summary>
    /// Предназначен для проверки зависимостей кадров, созданных функцией CreateMediaChunk.
    /// </summary>
    private readonly RawFramesFlowDependsValidator createMediaChunkValidator;

    /// <summary>
    /// Предназначен для проверки зависимостей кадров, созданных функцией TryCreateRawFrame.
    /// </summary>
    private readonly RawFramesFlowDependsValidator createRawFrameValidator;

    /// <summary>
    /// Создает экземпляр MediaChunkFactory.
    /// </summary>
    /// <param name="FrameDecodingService">Сервис декодирования.</param>
    public MediaChunkFactory(FrameDecodingService FrameDecodingService)
    {
        // The null check comes before any field is set, so a factory never exists without a
        // decoding service.
        if (FrameDecodingService == null)
            throw new ArgumentNullException("frameDecodingService");

        // Each direction keeps its own validator, so frames written and frames read back are
        // checked against separate previous-frame state.
        createRawFrameValidator = new RawFramesFlowDependsValidator("TryCreateRawFrame");

        frameDecodingService = FrameDecodingService;
        createMediaChunkValidator = new RawFramesFlowDependsValidator("CreateMediaChunk");
    }

    /// <summary>
    /// Создает MediaChunk из RawFrameWrapper.
    /// </summary>
    /// <param name="frame">RawFrameWrapper, из которого будет сформирован MediaChunk.</param>
    /// <param name="description">Описание архивного канала.</param>
    /// <returns>Архивный чанк.</returns>
    public MediaChunk CreateMediaChunk(RawFrameWrapper frame, StreamDescription description)
    {
        // Validation runs before the chunk is built; if it throws, no chunk is created for this
        // frame.
        createMediaChunkValidator.ValidateNextFrame(frame);

        var additionalData = frame.GetAdditionalData();

        var dataForInsert = new ArchiveChunkDataForInsert(frame.TimeStamp, frame.Id, frame.DependenciesCount,
            frame.EncodingFormat, frame.IsSourceStreamHasBFrames);

        // The chunk takes the undecoded frame buffer as it stands, alongside the additional data
        // and the row data for insert.
        return MediaChunk.Create(description, dataForInsert, additionalData, frame.UndecodedRefData);
    }

    /// <summary>
    /// Создает RawFrameWrapper из MediaChunk.
    /// </summary>
    /// <param name="chunk">MediaChunk, из которого будет сформирован RawFrameWrapper.</param>
    /// <param name="description">Описание архивного канала.</param>
    /// <param name="rawFrame">RawFrameWrapper, который будет создан из MediaChunk.</param>
    /// <returns>True в случае успешного создания RawFrameWrapper, иначе - false.</returns>
    public bool TryCreateRawFrame(MediaChunk chunk, StreamDescription description, out RawFrameWrapper rawFrame)
    {
        rawFrame = null;

        try
        {
            // Any media type other than audio is read back as video.
            var type = FrameTypes.Video;

            if (description.MediaType == Gardalor.NewArchive.MediaTypes.Audio)
                type = FrameTypes.Audio;

            var dataFromSql = chunk.DataFromSql;

            // The frame is built over the chunk's own buffer segment (offset and length), not over
            // the whole buffer.
            rawFrame = frameDecodingService.CreateRawFrame(type, dataFromSql.EncodingFormat,
                new ReusableArray<byte>(chunk.UndecodedUserData.Buffer, chunk.UndecodedUserData.Offset,
                chunk.UndecodedUserData.Length));

            if (chunk.AdditionalData != null)
                rawFrame.SetAdditionalData(chunk.AdditionalData);

            // This may replace rawFrame with a new wrapper, so every field set below must come
            // after this call or it would be lost.
            NMJPEG_ConvertFrame_GOVNOFUNC(chunk.AdditionalData, ref rawFrame);

            rawFrame.Id = dataFromSql.FrameId;
            rawFrame.TimeStamp = dataFromSql.TimeStamp;
            rawFrame.IsSourceStreamHasBFrames = dataFromSql.IsSourceStreamHasBFrames;
            // Received time is the moment of reading, not the time the frame was stored.
            rawFrame.ReceivedTime = DateTime.UtcNow;

            // A frame with dependencies is linked to the last frame this factory read, so
            // dependencies must be converted in order before the frame that needs them.
            if (rawFrame.DependenciesCount > 0)
                rawFrame.PrevFrameId = createRawFrameValidator.PrevFrameId;

            // Validation comes last, after the id, time and previous-frame link are set.
            createRawFrameValidator.ValidateNextFrame(rawFrame);

            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including a validator complaint, is logged and turned into false;
            // rawFrame may then hold a partly filled wrapper.
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли сконвертировать данные из формата архива в формат RawFrame.");
            return false;
        }
    }

    /// <summary>
    /// Применяет костыль к rawFrame. Преобразует RawMJPEGFrame в RawNMJPEGFrame в случае, если исходный RawFrame является RawNMJPEGFrame.
    /// </summary>
    /// <param name="additionalData">Дополнительные данные.</param>
    /// <param name="rawFrame">RawFrameWrapper, который нужно преобразовать.</param>
    private void NMJPEG_ConvertFrame_GOVNOFUNC(byte[] additionalData, ref RawFrameWrapper rawFrame)
    {
        // Only MJPEG frames flagged as NMJPEG are rebuilt; all others pass through unchanged.
        var rawMjpegFrame = rawFrame.Frame as RawMJPEGFrame;

        if (rawMjpegFrame != null && rawMjpegFrame.IsNMjpegFrame)
        {
            rawFrame = RawFrameWrapper.CreateFromRawFrame(new RawNMJPEGFrame { UndecodedRefData = rawMjpegFrame.UndecodedRefData });
            
            // The new wrapper does not carry the old one's additional data, so it is set again
            // here.
            if (additionalData != null)
                rawFrame.SetAdditionalData(additionalData);
        }
    }
}
