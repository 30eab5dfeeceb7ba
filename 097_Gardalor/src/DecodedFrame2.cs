using Gardalor;
using QuabeTec.PlatformInvoke;

/// <summary>
/// Содержит информацию для получения декодированного кадра.
/// </summary>
public struct DecodedFrame2
{
    /// <summary>
    /// Декодированный видео кадр.
    /// </summary>
    public byte[] Payload;

    /// <summary>
    /// Размер декодированного кадра.
    /// </summary>
    public FrameSize Size;

    /// <summary>
    /// Качество преобразования цветовой модели имаджа (битовая глубина).
    /// </summary>
    public McPixelFormats PixelFormat;

    /// <summary>
    /// Получает реальный размер декодированного видео кадра.
    /// </summary>
    public FrameSize DisplaySize;
}
