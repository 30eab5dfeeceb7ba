using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;
using System;

/// <summary>
/// Класс - событие.
/// </summary>
public class DataReceivedEventArgs : EventArgs
{
    /// <summary>
    /// Заголовок сообщения.
    /// </summary>
    public CustomHeaderBase Header;

    /// <summary>
    /// Сообщение.
    /// </summary>
    public ByteDataChunk Data;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="DataReceivedEventArgs"/> .
    /// </summary>
    /// <param name="header">Заголовок сообщения.</param>
    /// <param name="chunk">Байт данных.</param>
    public DataReceivedEventArgs(CustomHeaderBase header, ByteDataChunk chunk)
    {
        // The header and data are stored as given, with no copy and no null check.
        Header = header;
        Data = chunk;
    }
}
