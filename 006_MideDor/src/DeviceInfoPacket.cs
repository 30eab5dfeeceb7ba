#nullable disable

using System;

/// <summary>
/// Пакет RTCP RR.
/// </summary>
///
public class DeviceInfoPacket : RtcpHeader
{
    /// <summary>
    /// SSRC потока.
    /// </summary>
    ///
    public int Timestamp;

    /// <summary>
    /// RTCP-блоки.
    /// </summary>
    ///
    public RtcpReportBlock3[] Entries;

    /// <summary>
    /// Инициализирует новый экземпляр класса.
    /// </summary>
    /// <param name="data">Пакет с RTCP-данными.</param>
    /// <param name="position">Позиция в массиве <paramref name="data"/>.</param>
    /// <param name="length">Длина пакета в массиве <paramref name="data"/>.</param>
    ///
    public DeviceInfoPacket(byte[] data, int position, int length) : base(data, position, length)
    {
        // The base constructor runs first, so this overrides whatever type it set; the byte at
        // offset 1 of the input is not checked against 0xC9.
        PacketType = ReceiverReportType;

        // An 8-byte header (first word plus reporter SSRC) and 24 bytes per report block; with
        // ReportCount 2 this is 8 + 48 = 56 bytes.
        int required = 0x8 + ReportCount * 0x18;

        // Rejects the packet before any byte is read, so the field reads and block parsing below
        // stay inside the array.
        if (data == null || position < 0 || length < required || required > data.Length - position)
        {
            throw new Exception("Не могу инициализировать RTCP RR пакет (т.к. длина пакета некорректна)");
        }

        // Reads the 32-bit value at offset 4 big-endian; a top byte of 0x80 or more gives a
        // negative int.
        Timestamp = data[position + 4] << 24 | data[position + 5] << 16 | data[position + 6] << 8 | data[position + 7];

        Entries = new RtcpReportBlock3[ReportCount];

        int offset = position + 0x8;

        for (int i = 0; i < ReportCount; i++)
        {
            // The offset passed here starts at 8 bytes past position, so blocks are
            // read relative to the start of the packet.
            Entries[i] = new RtcpReportBlock3(data, offset);
            offset += 0x18;
        }
    }

    /// <summary>
    /// Возвращает пакет с RTCP RR-данными.
    /// </summary>
    /// <param name="senderSsrc">SSRC-идентификатор отправителя отчёта.</param>
    /// <param name="sourceSsrc">SSRC-идентификатор источника.</param>
    /// <param name="fractionLost">Доля потерянных пакетов.</param>
    /// <param name="cumulativeLost">Общее количество потерянных пакетов.</param>
    /// <param name="highestSequence">Наибольший полученный номер последовательности.</param>
    /// <param name="jitter">Джиттер.</param>
    /// <param name="lastReport">Метка последнего SR.</param>
    /// <param name="delaySinceLastReport">Задержка с момента последнего SR.</param>
    /// <returns>Пакет с RTCP RR-данными.</returns>
    ///
    public static byte[] BuildReceiverReport(uint senderSsrc, uint sourceSsrc, byte fractionLost, int cumulativeLost, uint highestSequence, uint jitter, uint lastReport, uint delaySinceLastReport)
    {
        byte version = 0x2;
        byte padding = 0x0;
        byte count = 0x1;
        int length = 0x7;
        // The header length field counts 32-bit words minus one: (7 * 4) + 4 = 32 bytes, one
        // header and one report block.
        byte[] packet = new byte[(length * 0x4) + 0x4];

        // Version 2 in the top two bits, padding flag clear, report count 1 in the low five bits;
        // 2 << 6 | 1 gives 0x81.
        packet[0x0] = (byte)(version << 0x6 | padding << 0x5 | (count & 0x1F));
        packet[0x1] = ReceiverReportType;
        packet[0x2] = (byte)((length & 0xFF00) >> 0x8);
        packet[0x3] = (byte)(length & 0xFF);

        packet[0x4] = (byte)(senderSsrc >> 0x18);
        packet[0x5] = (byte)((senderSsrc & 0xFF0000) >> 0x10);
        packet[0x6] = (byte)((senderSsrc & 0xFF00) >> 0x8);
        packet[0x7] = (byte)(senderSsrc & 0xFF);

        packet[0x8] = (byte)(sourceSsrc >> 0x18);
        packet[0x9] = (byte)((sourceSsrc & 0xFF0000) >> 0x10);
        packet[0xA] = (byte)((sourceSsrc & 0xFF00) >> 0x8);
        packet[0xB] = (byte)(sourceSsrc & 0xFF);

        // One byte of fraction lost; all later multi-byte fields are written big-endian.
        packet[0xC] = (byte)fractionLost;
        // The cumulative loss field is 24 bits, so only the low three bytes of cumulativeLost are
        // written and any higher bits are dropped.
        packet[0xD] = (byte)((cumulativeLost & 0xFF0000) >> 0x10);
        packet[0xE] = (byte)((cumulativeLost & 0xFF00) >> 0x8);
        packet[0xF] = (byte)(cumulativeLost & 0xFF);

        packet[0x10] = (byte)(highestSequence >> 0x18);
        packet[0x11] = (byte)((highestSequence & 0xFF0000) >> 0x10);
        packet[0x12] = (byte)((highestSequence & 0xFF00) >> 0x8);
        packet[0x13] = (byte)(highestSequence & 0xFF);

        packet[0x14] = (byte)(jitter >> 0x18);
        packet[0x15] = (byte)((jitter & 0xFF0000) >> 0x10);
        packet[0x16] = (byte)((jitter & 0xFF00) >> 0x8);
        packet[0x17] = (byte)(jitter & 0xFF);

        packet[0x18] = (byte)(lastReport >> 0x18);
        packet[0x19] = (byte)((lastReport & 0xFF0000) >> 0x10);
        packet[0x1A] = (byte)((lastReport & 0xFF00) >> 0x8);
        packet[0x1B] = (byte)(lastReport & 0xFF);

        packet[0x1C] = (byte)(delaySinceLastReport >> 0x18);
        packet[0x1D] = (byte)((delaySinceLastReport & 0xFF0000) >> 0x10);
        packet[0x1E] = (byte)((delaySinceLastReport & 0xFF00) >> 0x8);
        packet[0x1F] = (byte)(delaySinceLastReport & 0xFF);

        return packet;
    }

    /// <summary>
    /// Тип RTCP-пакета - отчёт получателя.
    /// </summary>
    ///
    public static byte ReceiverReportType = 0xC9;
}
