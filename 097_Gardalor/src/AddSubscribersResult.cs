using System.Collections.Generic;

/// <summary>
/// Результат добавления подписчика.
/// </summary>
class AddSubscribersResult
{
    /// <summary>
    /// Очереди для приема результата декодирования видеоисточника.
    /// </summary>
    readonly Dictionary<IFrameSubscriber, DecodedFrameReader> _queueForReceivingDecodingData;

    /// <summary>
    /// Декодер для приема данных декодирования совместно используемого архива видеоисточника.
    /// </summary>
    readonly RawFrameWriter _sharedVideoSourceArchiveDecoder;

    /// <summary>
    /// Декодер для приема данных декодирования совместно используемого архива видеоисточника.
    /// </summary>
    public RawFrameWriter Connection
    {
        // Null when the server reported no shared resource for the batch.
        get { return _sharedVideoSourceArchiveDecoder; }
    }

    /// <summary>
    /// Очереди для приема результата декодирования видеоисточника.
    /// </summary>
    public Dictionary<IFrameSubscriber, DecodedFrameReader> Buffers
    {
        // Readers here are owned by the caller once returned; a subscriber added twice in one
        // batch never gets here, because the batch fails first.
        get { return _queueForReceivingDecodingData; }
    }

    /// <summary>
    /// The writer is optional and defaults to null when the result carries only readers.
    /// </summary>
    public AddSubscribersResult(Dictionary<IFrameSubscriber, DecodedFrameReader> queueForReceivingDecodingData, RawFrameWriter sharedVideoSourceArchiveDecoder = null)
    {
        _sharedVideoSourceArchiveDecoder = sharedVideoSourceArchiveDecoder;
        _queueForReceivingDecodingData = queueForReceivingDecodingData;
    }
}
