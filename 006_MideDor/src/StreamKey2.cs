using System;
using Gardalor;

/// <summary>
/// Описывает пару индекса канала и типа потока
/// </summary>
public class StreamKey2
{
    /// <summary>
    /// Получает или задает индекс элемента для просмотра
    /// </summary>
    public int ChannelIndex { get; private set; }

    /// <summary>
    /// Получает или задает тип потока для просмотра
    /// </summary>
    public StreamTypes StreamType { get; private set; }

    /// <summary>
    /// Инициализация нового экземпляра <see cref="StreamKey2"/>
    /// </summary>
    /// <param name="streamType">Устанавливаемый поток</param>
    /// <param name="channelIndex">Устанавливаемый индекс канала</param>
    public StreamKey2(StreamTypes streamType, int channelIndex)
    {
        StreamType = streamType;
        ChannelIndex = channelIndex;
    }

    /// <summary>
    /// Возвращает хэш код, по типу потока и индексу канала
    /// </summary>
    /// <returns>Хэш код конфигурации подключения</returns>
    public override int GetHashCode()
    {
        // XOR of the type hash and channel index means different pairs can collide, which only
        // costs lookup speed because Equals compares both fields.
        return StreamType.GetHashCode() ^ ChannelIndex;
    }

    /// <summary>
    /// Определяет равелось ли переданное <see cref="Object"/> текущему экземпляру по типу потока и индексу канала
    /// </summary>
    /// <param name="obj">Объект для проверки</param>
    /// <returns>True, если совпали, иначе False</returns>
    public override bool Equals(object obj)
    {
        // Null and objects of another type are never equal, so a key can be compared against any
        // object without throwing.
        if (obj == null)
        {
            return false;
        }
        var equalTo = obj as StreamKey2;
        if (equalTo == null)
        {
            return false;
        }
        // Both the stream type and the channel must match; this is the rule the receiver uses to
        // drop fragments meant for other streams.
        var result = StreamType == equalTo.StreamType
            && ChannelIndex == equalTo.ChannelIndex;
        return result;
    }
}
