using Gardalor.IpDevices.Util;

/// <summary>
/// Методы расширения для класса <see cref="Gardalor.IpDevices.Util.Resolution"/>
/// </summary>
public static class ResolutionExtensions
{
    /// <summary>
    /// Возвращает текстовое представление разрешения
    /// </summary>
    /// <param name="resolution">Разрешение</param>
    /// <returns>Строка формата "WidthxHeight"</returns>
    public static string ToDisplayString(this Resolution resolution)
    {
        // For example, 1920 by 1080 gives "1920x1080".
        return string.Format("{0}x{1}", resolution.Width, resolution.Height);
    }
}
