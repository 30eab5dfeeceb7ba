using System.Threading;
using Gardalor;

/// <summary>
/// Описывает состояние потока клиента
/// </summary>
public class StreamContext2
{
    /// <summary>
    /// Получает или задает FPS потока (в единицах/сек)
    /// </summary>
    public int? FrameRate { get; set; }

    /// <summary>
    /// Получает или задает признак остановки потока
    /// </summary>
    public bool IsStopped { get; set; }

    /// <summary>
    /// Получает или задает индекс элемента для просмотра
    /// </summary>
    public int ChannelIndex { get; private set; }

    /// <summary>
    /// Получает или задает тип потока для просмотра
    /// </summary>
    public StreamTypes StreamType { get; private set; }

    /// <summary>
    /// Created unsignaled in the constructor; the code that signals and waits on it is outside this
    /// class, so it starts closed for every new stream.
    /// </summary>
    public ManualResetEvent ReadySignal;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="StreamContext2"/> из <see cref="StreamKey2"/>
    /// </summary>
    /// <param name="otherEntry">Устанавливаемый поток</param>
    public StreamContext2(StreamKey2 otherEntry)
    {
        // Null means no frame rate is known yet for this stream, as distinct from a measured rate
        // of zero.
        FrameRate = null;
        // Channel and stream type are copied from the key and can only be set here, so a context
        // always matches the key it was built from.
        ChannelIndex = otherEntry.ChannelIndex;
        StreamType = otherEntry.StreamType;
        ReadySignal = new ManualResetEvent(false);
        IsStopped = false;
    }
}
