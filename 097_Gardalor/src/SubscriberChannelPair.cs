/// <summary>
/// Подписчик и слушатель результатов его декодирования.
/// </summary>
class SubscriberChannelPair
{
    /// <summary>
    /// Подписчик.
    /// </summary>
    readonly IFrameSubscriber _videoSource;

    /// <summary>
    /// Слушатель результатов декодирования подписчика. 
    /// </summary>
    readonly IDecodedFrameListener _listener;

    /// <summary>
    /// Подписчик.
    /// </summary>
    public IFrameSubscriber Subscriber
    {
        get { return _videoSource; }
    }

    /// <summary>
    /// Слушатель результатов декодирования подписчика.
    /// </summary>
    public IDecodedFrameListener Listener
    {
        get { return _listener; }
    }

    /// <summary>
    /// Neither argument is checked, so either property may return null.
    /// </summary>
    public SubscriberChannelPair(IFrameSubscriber videoSource, IDecodedFrameListener listener)
    {
        _videoSource = videoSource;
        _listener = listener;
    }
}
