using System;

/// <summary>
/// Заголовок RTCP пакета
/// </summary>
public abstract class RtcpHeader
{
    /// <summary>
    /// Версия = 2b
    /// </summary>
    public byte Version;
    /// <summary>
    /// Паддинг = 1b
    /// </summary>
    public byte Padding;
    /// <summary>
    /// Счётчик блоков отчёта = 5b
    /// </summary>
    public byte ReportCount;
    /// <summary>
    /// тип пакета = 8b
    /// </summary>
    public byte PacketType;
    /// <summary>
    /// длина пакета
    /// </summary>
    public int Length;

    /// <summary>
    /// разбираем RTCP пакет
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="index"></param>
    /// <param name="length"></param>
    public RtcpHeader(byte[] buffer , int index , int length )
    {
        Version = (byte)( buffer[index] >> 6 );
        Padding = (byte)( ( buffer[index] & 0x20 ) >> 5 );
        ReportCount = (byte)( buffer[index] & 0x1F );
        PacketType = buffer[index + 1];
        Length = buffer[index + 2] << 8 | buffer[index + 3];
    }
}

/// <summary>
/// Блок отчёта RTCP пакета
/// </summary>
public class RtcpReportBlock3
{
    /// <summary>
    /// SSRC источника
    /// </summary>
    public int SourceSsrc;
    /// <summary>
    /// доля потерянных пакетов
    /// </summary>
    public byte FractionLost;
    /// <summary>
    /// общее число потерянных пакетов
    /// </summary>
    public int CumulativeLost;
    /// <summary>
    /// наибольший принятый номер последовательности
    /// </summary>
    public int HighestSequence;
    /// <summary>
    /// джиттер между пакетами
    /// </summary>
    public int InterarrivalJitter;
    /// <summary>
    /// время последнего отчёта отправителя
    /// </summary>
    public int LastSenderReport;
    /// <summary>
    /// задержка с момента последнего отчёта отправителя
    /// </summary>
    public int DelaySinceLastSr;

    /// <summary>
    /// разобрать блок данных
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="index"></param>
    public RtcpReportBlock3(byte[] buffer , int index )
    {
        SourceSsrc = buffer[index] << 24 | buffer[index + 1] << 16 | buffer[index + 2] << 8 | buffer[index + 3];
        FractionLost = buffer[index + 4];
        CumulativeLost = buffer[index + 5] << 16 | buffer[index + 6] << 8 | buffer[index + 7];
        HighestSequence = buffer[index + 10] << 8 | buffer[index + 11];
        InterarrivalJitter = buffer[index + 12] << 24 | buffer[index + 13] << 16 | buffer[index + 14] << 8 | buffer[index + 15];
        LastSenderReport = buffer[index + 16] << 24 | buffer[index + 17] << 16 | buffer[index + 18] << 8 | buffer[index + 19];
        DelaySinceLastSr = buffer[index + 20] << 24 | buffer[index + 21] << 16 | buffer[index + 22] << 8 | buffer[index + 23];
    }
}
