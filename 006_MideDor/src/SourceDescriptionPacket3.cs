#nullable disable

using System;
using System.Text;

/// <summary>
/// Пакет RTCP SDES.
/// </summary>
///
public class SourceDescriptionPacket3 : RtcpHeader
{
    /// <summary>
    /// Элемент SDES.
    /// </summary>
    ///
    public RtcpSdesItem2 SourceDescriptions;

    /// <summary>
    /// Инициализирует новый экземпляр класса.
    /// </summary>
    /// <param name="data">Пакет с RTCP-данными.</param>
    /// <param name="position">Позиция в массиве <paramref name="data"/>.</param>
    /// <param name="length">Длина пакета в массиве <paramref name="data"/>.</param>
    ///
    public SourceDescriptionPacket3(byte[] data, int position, int length) : base(data, position, length)
    {
        PacketType = SourceDescriptionType;
    }

    /// <summary>
    /// Возвращает пакет с RTCP SDES-данными.
    /// </summary>
    /// <param name="ssrc">SSRC-идентификатор отправителя.</param>
    /// <param name="itemType">Тип элемента SDES.</param>
    /// <param name="itemLength">Длина элемента SDES.</param>
    /// <param name="cname">CNAME-идентификатор отправителя.</param>
    /// <returns>Пакет с RTCP SDES-данными.</returns>
    ///
    public static byte[] BuildSourceDescription(uint ssrc, byte itemType, byte itemLength, string cname)
    {
        byte version = 0x2;
        byte padding = 0x0;
        byte count = 0x1;
        // Length 4 means (4 * 4) + 4 = 20 bytes in total; the first 10 hold the header, SSRC, item
        // type and item length.
        int length = 0x4;
        byte[] packet = new byte[length * 0x4 + 0x4];

        packet[0x0] = (byte)(version << 6 | padding << 5 | (count & 0x1F));
        packet[0x1] = SourceDescriptionType;
        packet[0x2] = (byte)((length & 0xFF00) >> 0x8);
        packet[0x3] = (byte)(length & 0xFF);

        packet[0x4] = (byte)(ssrc >> 0x18);
        packet[0x5] = (byte)((ssrc & 0xFF0000) >> 0x10);
        packet[0x6] = (byte)((ssrc & 0xFF00) >> 0x8);
        packet[0x7] = (byte)(ssrc & 0xFF);

        packet[0x8] = itemType;
        packet[0x9] = itemLength;

        // Characters outside ASCII are turned into the encoder's replacement byte, so the byte
        // count equals cname.Length.
        byte[] text = Encoding.ASCII.GetBytes(cname.ToCharArray(), 0x0, cname.Length);

        // Copying is capped by both itemLength and the text length; packet bytes left over after
        // the text stay zero.
        int copyLength = Math.Min(itemLength, cname.Length);

        int index = 0xA;

        // Only 10 bytes (20 minus 10) are free from index 10; text beyond them is not copied.
        for (int i = 0x0; i < copyLength && index < packet.Length; i++)
        {
            packet[index] = text[i];
            index++;
        }

        return packet;
    }

    /// <summary>
    /// Тип RTCP-пакета - SDES.
    /// </summary>
    ///
    public static byte SourceDescriptionType = 0xCA;
}
