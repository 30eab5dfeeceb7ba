using System;
using Basic.Data;

/// <summary>
/// Holds a data block together with how long the operation on it took.
/// </summary>
public class TimedChunk
{
    /// <summary>
    /// Блок данных - кадр с заголовками
    /// </summary>
    public ByteDataChunk Chunk;

    /// <summary>
    /// Время выполнения действия
    /// </summary>
    public TimeSpan Duration;
}
