using System;
using System.Net;
using System.Net.Sockets;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Basic.Utils.Network;
using Basic.Device.CameraService;

/// <summary>
/// Управление буфером для потоковой передачи кадров
/// </summary>
public class UdpFrameBuffer
{
    /// <summary>
    /// Класс для работы по udp протоколу
    /// </summary>
    protected UdpClient Client;

    /// <summary>
    /// Буфер для кадров
    /// </summary>
    protected byte[] Buffer;

    /// <summary>
    /// Конечная точка для данных
    /// </summary>
    protected IPEndPoint RemoteEndPoint;

    /// <summary>
    /// Максимальный размер выделенной памяти под буффер кадров
    /// </summary>
    protected const int MaxBufferSize = 20971520; // 20 Mb

    /// <summary>
    /// Наибольшая длина маркеров начала и конца кадра
    /// </summary>
    protected int MaxMarkerLength;

    /// <summary>
    /// Если свободного места в буфере меньше этого размера, данные сдвигаются в его начало
    /// </summary>
    protected const int CompactThreshold = 102400;

    /// <summary>
    /// Количество заполненных байт в буфере
    /// </summary>
    protected int FilledLength;

    /// <summary>
    /// Количество байт, ещё не просмотренных при поиске маркеров
    /// </summary>
    protected int PendingLength;

    /// <summary>
    /// Смещение начала поиска в буфере
    /// </summary>
    protected int ScanOffset;

    /// <summary>
    /// Текущий размер буфера
    /// </summary>
    protected int BufferCapacity = 1048576; // 1 Mb

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="udpClient">Класс для работы по UDP протоколу</param>
    public UdpFrameBuffer(UdpClient udpClient)
    {
        Client = udpClient;

        Buffer = new byte[BufferCapacity];
        ScanOffset = 0;
        FilledLength = 0;
        PendingLength = 0;
    }

    /// <summary>
    /// Получение пакета данных по UDP протоколу
    /// </summary>
    public int ReceiveDatagram()
    {
        // EnsureCapacity runs before Receive as well as after, so free room is reserved before the
        // blocking call returns.
        int receiveTime = 1468;
        EnsureCapacity(receiveTime);

        byte[] receivedData = null;
        int receivedDataLength = 0;

        // Receive blocks until a datagram arrives and fills RemoteEndPoint with the sender's
        // address.
        receivedData = Client.Receive(ref RemoteEndPoint);
        receivedDataLength = receivedData.Length;
        // A datagram larger than the space reserved above grows the buffer again before it is
        // copied.
        EnsureCapacity(receivedDataLength);

        // Копирование полученного пакета в конец буфера
        System.Buffer.BlockCopy(receivedData, 0, Buffer, FilledLength, receivedDataLength);
        FilledLength += receivedDataLength;
        // Pending bytes are counted from ScanOffset, so bytes already searched are not searched
        // again.
        PendingLength = FilledLength - ScanOffset;

        return receivedDataLength;
    }

    /// <summary>
    /// Увеличение буффера данных на указанный размер
    /// </summary>
    /// <param name="newDataLength">Размер данных, который необходимо увеличить</param>
    public void EnsureCapacity(int newDataLength)
    {
        // The buffer grows in steps of newDataLength until the free space fits it. For example,
        // with capacity 1048576, 1048000 bytes filled and 1468 needed, 576 bytes are free, so
        // capacity becomes 1050044.
        while (BufferCapacity - FilledLength < newDataLength)
        {
            // The limit is checked before each growth, not after it. Capacity can therefore end up
            // one step above MaxBufferSize before the exception is thrown.
            if (BufferCapacity > MaxBufferSize)
            {
                throw new System.IO.IOException("Буффер кадров достиг " + BufferCapacity + " б (камера шлёт неверные данные)");
            }

            Array.Resize(ref Buffer, BufferCapacity + newDataLength);
            BufferCapacity += newDataLength;
        }
    }

    /// <summary>
    /// Увеличение буффера данных на указанный размер
    /// </summary>
    /// <param name="startBuffer">Буфер</param>
    /// <param name="headEnd">Размер буфера</param>
    /// <param name="newDataLength">Количество заполненных байт</param>
    /// <param name="bufIncreaseSize">Значение, на которое необходимо увеличить размер буфера</param>
    public void EnsureCapacity(byte[] startBuffer, int headEnd, int newDataLength, int bufIncreaseSize)
    {
        while (headEnd - newDataLength < bufIncreaseSize)
        {
            if (headEnd > MaxBufferSize)
            {
                throw new System.IO.IOException("Буффер кадров достиг " + headEnd + " б (камера шлёт неверные данные)");
            }

            Array.Resize(ref startBuffer, headEnd + bufIncreaseSize);
            headEnd += bufIncreaseSize;
        }
    }

    /// <summary>
    /// Чтение очередного кадра
    /// </summary>
    /// <returns>Массив байт кадра</returns>
    public virtual byte[] ReadFrame()
    {
        return null;
    }
}
