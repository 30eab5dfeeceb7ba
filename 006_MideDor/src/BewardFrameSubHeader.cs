/// <summary>
/// Класс описывает подзаголовок кадра в пакете видеокамеры.
/// </summary>
public class BewardFrameSubHeader
{
    public byte FrameType;      // тип кадра
    public int FrameLength;     // длина кадра

    /// <summary>
    /// Метод побайтного чтения подзаголовка.
    /// </summary>
    /// <param name="b">Массив заголовочных байтов.</param>
    /// <param name="c">Смещение.</param>
    public void Parse(byte[] b, int c)
    {
        // The type is the fourth byte of the sub-header, and the frame length is the 32-bit value
        // right after it.
        FrameType  = b[c + 3];
        FrameLength = mLengthReader.ReadLength(b, c + 4);
    }

    private readonly PayloadLengthReader mLengthReader = new PayloadLengthReader();

    /// <summary>
    /// Размер подзаголовка.
    /// </summary>
    public static readonly int BlockSize = 12;
}
