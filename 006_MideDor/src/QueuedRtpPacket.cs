#nullable disable

using System;

/// <summary>
/// Пакет RTP для отправки.
/// </summary>
///
public class QueuedRtpPacket
{
    /// <summary>
    /// Инициализирует новый экземпляр класса.
    /// </summary>
    /// <param name="channel">Канал пакета.</param>
    /// <param name="payloadType">Тип содержимого пакета.</param>
    /// <param name="size">Размер пакета.</param>
    /// <param name="payload">Пакет с данными.</param>
    /// <param name="isReliable">Параметр надёжной доставки пакета.</param>
    /// <param name="callback">Делегат обратного вызова для пакета.</param>
    ///
    public QueuedRtpPacket(byte channel, byte payloadType, int size, byte[] payload, bool isReliable, Action<byte[], bool> callback)
    {
        Channel = channel;
        PayloadType = payloadType;
        Size = size;
        Payload = payload;
        IsReliable = isReliable;
        // The constructor does not set SequenceNumber, so it stays 0 until it is assigned
        // elsewhere.
        Callback = callback;
    }

    /// <summary>
    /// Номер последовательности пакета в RTP-соединении.
    /// </summary>
    ///
    public ushort SequenceNumber;

    /// <summary>
    /// Канал пакета.
    /// </summary>
    ///
    public byte Channel;

    /// <summary>
    /// Тип содержимого пакета.
    /// </summary>
    ///
    public byte PayloadType;

    /// <summary>
    /// Размер пакета.
    /// </summary>
    ///
    public int Size;

    /// <summary>
    /// Пакет с данными.
    /// </summary>
    ///        
    public byte[] Payload;

    /// <summary>
    /// Параметр надёжной доставки пакета.
    /// </summary>
    ///
    public bool IsReliable;

    /// <summary>
    /// Делегат обратного вызова для пакета.
    /// </summary>
    ///
    public Action<byte[], bool> Callback;

    /// <summary>
    /// Параметр, указывающий, ожидает ли пакет обработки.
    /// </summary>
    ///
    public bool IsPending = true;
}
