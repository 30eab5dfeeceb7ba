using System;
using System.IO;
using System.Runtime.InteropServices;

using Gardalor;
using QuabeTec.DecodingServer.Common.Serializing;

internal class DecodedFrameSerializer
{
    /// <summary>
    /// Размер структуры заголовка расшифрованного кадра.
    /// </summary>
    public int HeaderSize { get { return Marshal.SizeOf<VideoFrameHeader>(); } }

    /// <summary>
    /// Десереализует расшифрованный видео кадр из массива байт.
    /// </summary>
    /// <param name="unsafeArray">Контейнер массива байтов.</param>
    /// <returns>Десереализованный расшифрованный видео кадр.</returns>
    /// <exception cref="DecodedFrameSerializerException">Байтовый массив имеет неверный формат.</exception>
    public IDecodedFrame Deserialize(ISharedImage unsafeArray)
    {
        if(unsafeArray == null)
            throw new ArgumentNullException("unsafeArray");

        try
        {
            // The view is disposed after the sub-array is created, so the frame data must stay
            // valid through its own array.
            using(var view = unsafeArray.GetPlaneData())
            {
                var ptr = view.Ptr;
                var dataSize = view.Length;
                var header = _headerDeserializer.Deserialize(ref ptr, ref dataSize);
                // The consumed header length is the size actually written, not HeaderSize, so
                // frames after older or newer headers start at the right offset.
                var headerLength = view.Length - dataSize;
                // The sub-array is disposed after CreateFrame, so the created frame must hold its
                // own reference to the data.
                using (var frameArray = unsafeArray.CreateReferencedImage(headerLength))
                    return CreateFrame(header, frameArray);
            }
        }
        catch (InvalidDataException exception)
        {
            throw new DecodedFrameSerializerException("Ошибка при десериализации заголовка", exception);
        }
    }

    /// <summary>
    /// Возвращает размер расшифрованного кадра в сериализованном виде.
    /// </summary>
    /// <param name="decodedFrame">Расшифрованный кадр видео.</param>
    /// <param name="decodedVideoFramesConvertor">Предоставляет доступ к конвертору расшифрованных видео кадров.</param>
    /// <returns>Размер расшифрованного кадра в сериализованном виде.</returns>
    public int GetFrameSize(IDecodedFrame decodedFrame, IUnsafeBytesStore decodedVideoFramesConvertor)
    {
        if(decodedFrame == null)
            throw new ArgumentNullException("decodedFrame");
        if(decodedVideoFramesConvertor == null)
            throw new ArgumentNullException("decodedVideoFramesConvertor");

        // Only BufferKey frames can be sized or written; any other frame throws
        // ArgumentOutOfRangeException.
        var bufferKey = decodedFrame as BufferKey;
        if (bufferKey != null)
            return CalculateFrameSize(bufferKey, decodedVideoFramesConvertor);

        throw new ArgumentOutOfRangeException("decodedFrame");
    }

    /// <summary>
    /// Сериализует расшифрованный видео кадр в массив байт.
    /// </summary>
    /// <param name="decodedFrame">Расшифрованный видео кадр.</param>
    /// <param name="unsafeBytes">Контейнер в который производится запись.</param>
    /// <param name="decodedVideoFramesConvertor">Предоставляет доступ к конвертору расшифрованных видео кадров.</param>
    public void Serialize(IDecodedFrame decodedFrame, IUnsafeBytes unsafeBytes, IUnsafeBytesStore decodedVideoFramesConvertor)
    {
        if(decodedFrame == null)
            throw new ArgumentNullException("decodedFrame");
        if(unsafeBytes == null)
            throw new ArgumentNullException("unsafeBytes");
        if(decodedVideoFramesConvertor == null)
            throw new ArgumentNullException("decodedVideoFramesConvertor");

        var bufferKey = decodedFrame as BufferKey;
        if (bufferKey != null)
        {
            WriteFrame(bufferKey, unsafeBytes, decodedVideoFramesConvertor);
            return;
        }

        throw new ArgumentOutOfRangeException("decodedFrame");
    }

    /// <summary>
    /// Записывает в контейнер сериализованный управляемый расшифрованный видео кадр. 
    /// </summary>
    /// <param name="frame">Управляемый расшифрованный видео кадр.</param>
    /// <param name="unsafeBytes">Контейнер в который производится запись.</param>
    /// <param name="store">Доступ к видеоконвертору.</param>
    private void WriteFrame(BufferKey frame, IUnsafeBytes unsafeBytes, IUnsafeBytesStore store)
    {
        var width = store.ConvertionParameters.ScaledWidth;
        var height = store.ConvertionParameters.ScaledHeight;
        // BGR32 output is forced; otherwise the frame keeps its own pixel format.
        var pixelFormat = store.ConvertionParameters.PixelFormat == McPixelFormats.BGR32 ? McPixelFormats.BGR32 : ((IVideoFrameInfo)frame).Format;
        var bufferSize = store.GetBufferSize(frame);

        var header =
            new VideoFrameHeader(
                (IVideoFrameInfo)frame,
                ((IVideoFrameInfo)frame).TimeStamp,
                ((IVideoFrameInfo)frame).TimeStamp,
                width,
                height,
                pixelFormat,
                bufferSize);

        var ptr = unsafeBytes.Ptr;
        // The header is written at the start of the buffer with the full current size; the frame
        // data follows right after it.
        BinaryStructureCopier.Write(header, ptr);

        // Создадим байтовый массив только для расшифрованного кадра, без заголовка
        using(var frameBytes = unsafeBytes.CreateSubBytes(header.SerializableHeaderSize))
            store.StoreBuffer(frame, frameBytes);
    }

    /// <summary>
    /// Возвращает десериализованный управляемый видео кадр.
    /// </summary>
    /// <param name="header">Заголовок расшифрованного кадра.</param>
    /// <param name="frameArray">Данные кадра после заголовка.</param>
    /// <returns>Управляемый расшифрованный видео кадр.</returns>
    private IDecodedFrameResult CreateFrame(VideoFrameHeader header, ISharedImage frameArray)
    {
        return new ReferencedFrame2(header, frameArray);
    }

    private readonly BackwardCompatibilityStructureDeserializer<VideoFrameHeader> _headerDeserializer = new BackwardCompatibilityStructureDeserializer<VideoFrameHeader>();

    private int CalculateFrameSize(BufferKey frame, IUnsafeBytesStore store)
    {
        // The buffer size is multiplied by the scaled height, while WriteFrame uses GetBufferSize
        // alone as the header's buffer size, so the reserved space and the recorded size are
        // worked out differently.
        return HeaderSize + store.ConvertionParameters.ScaledHeight * store.GetBufferSize(frame);
    }
}
