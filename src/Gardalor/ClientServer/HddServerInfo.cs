using System;

namespace Gardalor.ClientServer;

/// <summary>
/// Each flag is nullable, so null is a third value distinct from false.
/// </summary>
[Serializable]
[GardalorSerializable]
public sealed class ArchiveErrors
{
    public ArchiveErrors()
    {
    }

    /// <summary>The archive's errors as the monitoring answer gives them (ServerInfoRequestProcessor).</summary>
    public ArchiveErrors(bool errorDb, bool errorFrameSaving, bool errorAllDrives, bool isLowSpaceOnArchiveDrive, bool? isSmartHealthInvalid)
    {
        ErrorDb = errorDb;
        ErrorFrameSaving = errorFrameSaving;
        ErrorAllDrives = errorAllDrives;
        ErrorFramesShrinked = isLowSpaceOnArchiveDrive;
        BadSmartStatus = isSmartHealthInvalid;
    }

    /// <summary>
    /// Ошибка записи в БД
    /// </summary>
    public bool? ErrorDb { get; set; }

    /// <summary>
    /// Ошибка сохранения фреймов
    /// </summary>
    public bool? ErrorFrameSaving { get; set; }

    /// <summary>
    /// Ошибка всех дисковых массивов
    /// </summary>
    public bool? ErrorAllDrives { get; set; }

    /// <summary>
    /// Регулярное сокращение фреймов на дисках из-за заполнения
    /// </summary>
    public bool? ErrorFramesShrinked { get; set; }

    /// <summary>
    /// Плохой статус SMART
    /// </summary>
    public bool? BadSmartStatus { get; set; }
}

/// <summary>
/// Archive health summary. Units are given in the member docs: megabytes, MB per second and days.
/// ServerState is a plain string.
/// </summary>
[Serializable]
[GardalorSerializable]
public sealed class HddServerInfo
{
    /// <summary>
    /// Состояние сервера
    /// </summary>
    public string ServerState { get; set; }

    /// <summary>
    /// Размер архива, МБ
    /// </summary>
    public long ArchiveSizeMb { get; set; }

    /// <summary>
    /// Текущая скорость записи, МБ/сек
    /// </summary>
    public double ArchiveWriteSpeedMBps { get; set; }

    /// <summary>
    /// Глубина архива, дни
    /// </summary>
    public double ArchiveDepthDays { get; set; }

    /// <summary>
    /// Архив перегружен. У архива нет свободного места и записываются новые события
    /// </summary>
    public bool IsArchiveOverload { get; set; }

    /// <summary>
    /// Ошибки в работе архива
    /// </summary>
    public ArchiveErrors ArchiveErrors { get; set; }
}
