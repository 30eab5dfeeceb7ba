using Gardalor.Core;
using System.Xml.XPath;

using System.Xml.Serialization;

using System.Runtime.InteropServices;


/// <summary>
/// Заголовок записи архива
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct RecordHeader
{
    /// <summary>
    /// Начальная секунда
    /// </summary>
    public int StartSecond;

    /// <summary>
    /// Конечная секунда
    /// </summary>
    public int EndSecond;

    /// <summary>
    /// Идентификатор дорожки
    /// </summary>
    public int TrackId;

    /// <summary>
    /// Год
    /// </summary>
    public ushort Year;

    /// <summary>
    /// Месяц
    /// </summary>
    public ushort Month;

    /// <summary>
    /// День
    /// </summary>
    public int Day;
}

/// <summary>
/// Сохранённые значения ссылок по запросам
/// </summary>
public static class LapiPaths
{
    /// <summary>
    /// Запросить или применить настройки видеопотоков (основного или альтернативного)
    /// </summary>
    public const string VideoEncodePath = "/LAPI/V1.0/Channel/0/Media/VideoEncode";

    /// <summary>
    /// Запросить или применить параметры даты-времени
    /// </summary>
    public const string TimePrivatePath = "/LAPI/V1.0/System/TimePrivate";

    /// <summary>
    /// Запросить параметры записи видеопотока
    /// </summary>
    public const string RecordStreamPath = "/LAPI/V1.0/Channel/0/Media/RecordStream";
}
