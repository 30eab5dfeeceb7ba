/*
 * A CPU-side H.264 decoder built on the shared base decoder: initialization hands the stream's
 * init data to the wrapper's CPU path, and each decode passes one encoded buffer to the wrapper
 * and, on success, fills the output context with frame size, pixel format and needed video types.
 * Both operations route any exception through LogManager.ThrowIfMarkedOrLog; when that call
 * returns, the method falls back to its default result, 0 for init and Error for decoding.
 */
using System;

using Gardalor;
using QuabeTec.CodecWrapper;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;

/// <summary>
/// Cpu H264-декодер.
/// </summary>
internal class CustomH264Decoder : H264DecoderBase
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="decoderFabric">Фабрика декодеров.</param>
    /// <param name="decodingSubscriberParams">Параметры подписки.</param>
    public CustomH264Decoder(ICodecWrapperDecoderFabric decoderFabric, DecodingSubscriberParams decodingSubscriberParams) :
        base(decoderFabric, decodingSubscriberParams)
    {
        // The check runs only after the base constructor has already received the same argument.
        if (null == decodingSubscriberParams)
        {
            throw new ArgumentNullException("decodingSubscriberParams");
        }
    }

    #region override

    /// <summary>
    /// Инициализация.
    /// </summary>
    /// <param name="initParam">Параметр инициализации.</param>
    protected override int InitCore(byte[] initParam)
    {
        // Stays 0 if InitCpu throws and the logging call returns instead of rethrowing.
        var ret = 0;
        try
        {
            ret = DecoderWrapper.InitCpu(initParam);
        }
        catch (Exception e)
        {
            LogManager.ThrowIfMarkedOrLog((e),
                "Невозможно инициализировать специальный декодер H264 с данной инициализирующей информацией. Попробуйте использовать альтернативный декодер для данного потока");
        }
        return ret;
    }

    /// <summary>
    /// Декодирование закодированного буфера.
    /// </summary>
    /// <param name="frameBuffer">Закодированный буфер.</param>
    /// <param name="inputParams">Входные параметры.</param>
    /// <param name="decodingOutputParamsInner">Выходные параметры.</param>
    /// <returns>Статус.</returns>
    protected override DecodeStatus DecodeCore(FrameInput frameBuffer, DecodeParams inputParams, ref DecodeContext decodingOutputParamsInner)
    {
        var decodeStatus = DecodeStatus.Error;
        try
        {
            // The flags are copied into a local and passed by reference, so the helper and the
            // wrapper can change them without touching inputParams.
            var requiredTypes = inputParams.RequiredVideoTypes;
            // была ли [от декодера] запрошена индексация
            var needImageProcessing = ConsumeRequiredFlag(ref requiredTypes);
            // The wrapper may fill this buffer by reference, but nothing here reads it afterwards.
            byte[] dumpTimestampBuffer = null;
            // I- and P-frames are passed as reference frames; any other type is passed
            // as non-reference.
            var bIsReference = (frameBuffer.FrameType == VideoCodecFrameType.P ||
                                frameBuffer.FrameType == VideoCodecFrameType.I);
            var streamBuf = frameBuffer.Buffer;
            var decodeRez = DecoderWrapper.DecodeBuffer(
                bIsReference, streamBuf, ref requiredTypes,
                ref decodingOutputParamsInner.ImageProcessingOptions, ref dumpTimestampBuffer);
            // On a false result no output field is written and the status stays Error.
            if (decodeRez)
            {
                // Decoded and original sizes both come from the wrapper's current frame
                // dimensions, so they are always equal here, e.g. 1920x1080 for both.
                decodingOutputParamsInner.DecodeImageSize = new Int32Size(
DecoderWrapper.FrameWidth,
DecoderWrapper.FrameHeight);
                decodingOutputParamsInner.OriginalImageSize = new Int32Size(
                    DecoderWrapper.FrameWidth,
                    DecoderWrapper.FrameHeight);
                decodingOutputParamsInner.PixelFormat = PixelFormat;
                // The flag removed before decoding is put back into the output types after the
                // head reset, so later stages still see that image processing was requested.
                if (needImageProcessing)
                {
                    RequiredTypesHelper.ResetHead(ref decodingOutputParamsInner);
                    requiredTypes = requiredTypes |
                                                   VideoRequiredTypes.ImageProcessing;
                }
                decodingOutputParamsInner.NeededVideoTypes = requiredTypes;
                decodeStatus = DecodeStatus.OK;
            }
        }
        catch (Exception e)
        {
            // Any failure, including one inside the wrapper, ends here and leaves the status at
            // Error.
            LogManager.ThrowIfMarkedOrLog((e),
                "Невозможно продекодировать данный поток H264. Попробуйте использовать альтернативный декодер для данного потока");
        }
        return decodeStatus;
    }
    #endregion
}
