using Gardalor;
using QuabeTec.PlatformInvoke;

/// <summary>
/// Создержит информацию, необходимую для получения образа декодированного кадра.
/// </summary>
public struct EncodedPacket
{
    /// <summary>
    /// Декодированный видео кадр.
    /// </summary>
    public byte[] Data;

    /// <summary>
    /// Ширина выделенного под видео в памяти.
    /// </summary>
    public int LineStride;

    /// <summary>
    /// Высота выделенного под видео в памяти.
    /// </summary>
    public int PlaneStride;

    /// <summary>
    /// Получает информацию плоскости.   
    /// </summary>
    public byte[] PlaneInfo;

    /// <summary>
    /// Получает информацию плоскости.
    /// </summary>
    public byte Flags;
}
