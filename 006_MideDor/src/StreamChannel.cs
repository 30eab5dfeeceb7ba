using System;

/// <summary>
/// Параметры канала потока данных
/// </summary>
public class StreamChannel
{
    /// <summary>
    /// Порт канала
    /// </summary>
    public ushort Port;
    /// <summary>
    /// Номер канала
    /// </summary>
    public byte Channel;
    /// <summary>
    /// Тип потока
    /// </summary>
    public byte StreamType;
    /// <summary>
    /// Битрейт потока
    /// </summary>
    public int Bitrate;
    /// <summary>
    /// Конфигурация потока
    /// </summary>
    public byte[] Config;
    /// <summary>
    /// Признак включенного канала
    /// </summary>
    public bool IsEnabled;
    /// <summary>
    /// Обработчик фрейма
    /// </summary>
    public Action<byte[], bool> OnFrame;
    /// <summary>
    /// Обработчик данных событий
    /// </summary>
    public Action<byte[]> OnEvent;
    /// <summary>
    /// Признак активного канала
    /// </summary>
    public bool IsActive = true;

    /// <summary>
    /// Конструктор параметров канала
    /// </summary>
    public StreamChannel(byte channel, byte streamType, int bitrate, byte[] config, bool isEnabled, Action<byte[], bool> onFrame, Action<byte[]> onEvent)
    {
        Channel = channel;
        StreamType = streamType;
        Bitrate = bitrate;
        Config = config;
        IsEnabled = isEnabled;
        OnFrame = onFrame;
        OnEvent = onEvent;
    }
}
