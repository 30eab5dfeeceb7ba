/// <summary>
/// Класс читает сведения о кадре, следующие за подзаголовком первого пакета кадра.
/// </summary>
public class BewardAudioInfoReader
{
    public BewardAudioInfoBase AudioInfo;

    /// <summary>
    /// Метод побайтного чтения сведений о кадре.
    /// </summary>
    /// <param name="frameType">Тип кадра из подзаголовка.</param>
    /// <param name="b">Массив заголовочных байтов.</param>
    /// <param name="pos">Смещение.</param>
    public void Parse(byte frameType, byte[] b, int pos)
    {
        // Type 13 carries detailed audio info starting 8 bytes into the block; types 14 and 11 get
        // an empty info object; any other type clears AudioInfo, so a stale value from an earlier
        // frame never remains.
        if (frameType == 13)
        {
            BewardAudioInfo audioInfo = new BewardAudioInfo();
            AudioInfo = audioInfo;
            audioInfo.Parse(b, pos + 8);
            return;
        }

        if (frameType == 14 || frameType == 11)
        {
            AudioInfo = new BewardAudioInfoBase();
            return;
        }

        AudioInfo = null;
    }

    /// <summary>
    /// Размер области сведений о кадре.
    /// </summary>
    public static readonly int BlockSize = 32;
}
