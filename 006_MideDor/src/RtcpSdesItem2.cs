using System.Text;

/// <summary>
/// элемент SDES пакета RTCP
/// </summary>
public class RtcpSdesItem2
{
    /// <summary>
    /// SSRC источника
    /// </summary>
    public int SourceSsrc;
    /// <summary>
    /// тип элемента
    /// </summary>
    public byte ItemType;
    /// <summary>
    /// длина текста элемента
    /// </summary>
    public byte ItemLength;
    /// <summary>
    /// текст элемента
    /// </summary>
    public string ItemText;

    /// <summary>
    /// Распарсить блок данных
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="index"></param>
    public RtcpSdesItem2(byte[] buffer , int index )
    {
        SourceSsrc = buffer[index] << 24 | buffer[index + 1] << 16 | buffer[index + 2] << 8 | buffer[index + 3];
        ItemType = buffer[index+4];
        ItemLength = buffer[index+5];

        ItemText =
            Encoding.UTF8.GetString(
                buffer , index + 6 , ( int )ItemLength );
    }
}

/// <summary>
/// Отчёт отправителя RTCP
/// </summary>
public class RtcpSenderReport3 : RtcpHeader
{
    /// <summary>
    /// SSRC отправителя
    /// </summary>
    public int SenderSsrc;
    /// <summary>
    /// NTP метка времени
    /// </summary>
    public long NtpTimestamp;
    /// <summary>
    /// RTP метка времени
    /// </summary>
    public int RtpTimestamp;
    /// <summary>
    /// число отправленных пакетов
    /// </summary>
    public int SenderPacketCount;
    /// <summary>
    /// число отправленных байт
    /// </summary>
    public int SenderOctetCount;

    /// <summary>
    /// набор блоков отчёта
    /// </summary>
    public RtcpReportBlock3[] ReportBlocks;

    /// <summary>
    /// Распарсиваем отчёт отправителя
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="index"></param>
    /// <param name="length"></param>
    public RtcpSenderReport3(byte[] buffer , int index , int length )
        : base( buffer , index , length )
    {
        // значение из документации
        PacketType = 0xc8;
        SenderSsrc = buffer[index + 4] << 24 | buffer[index + 5] << 16 | buffer[index + 6] << 8 | buffer[index + 7];
        ReportBlocks = new RtcpReportBlock3[( int )ReportCount];
    }
}
