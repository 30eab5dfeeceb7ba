/// <summary>
/// Класс описывает блок флагов заголовка аудио и видео пакета видеокамеры.
/// </summary>
public class BewardFlagsBlock
{
    public int FirstPacketFlag;

    /// <summary>
    /// Метод побайтного чтения блока флагов.
    /// </summary>
    /// <param name="b">Массив заголовочных байтов.</param>
    /// <param name="pos">Смещение.</param>
    public void ParseFlags(byte[] b, int pos)
    {
        // The first-packet flag is the 32-bit value 8 bytes into the 16-byte flag block.
        FirstPacketFlag = mLengthReader.ReadLength(b, pos + 8);
    }

    private readonly PayloadLengthReader mLengthReader = new PayloadLengthReader();

    /// <summary>
    /// Размер блока флагов.
    /// </summary>
    public static readonly int BlockSize = 16;
}
