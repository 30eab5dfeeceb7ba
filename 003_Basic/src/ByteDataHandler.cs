using Basic.Data;

/// <summary>
/// Делегат для обработки полнозвенных медиа-пакетов
/// </summary>
/// <param name="payload">Фрагмент буфера с данными пакета</param>
/// <param name="isMarkerSet">Является ли пакет конечным</param>
/// <param name="elapsedTimeMs">Системное время создания пакета</param>
public delegate void ByteDataHandler(ByteDataChunk payload, bool isMarkerSet, double elapsedTimeMs);
