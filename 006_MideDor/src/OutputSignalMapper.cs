using System;
using System.Diagnostics.Contracts;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Logging;

/// <summary>
/// Генератор схемы объекта вывода сигнала камер N_Series
/// </summary>
public class OutputSignalMapper : BewardDigitalIo
{
    /// <summary>
    /// См. базовый класс
    /// </summary>
    public OutputSignalMapper(ConnectionParameters conParams)
        : base(conParams)
    {
        // Binds this I/O mapper to the N_Series CGI paths.
        this.Paths = new CgiPathTable();
    }

    /// <summary>
    /// См. базовый класс
    /// </summary>
    protected override string SignalValueToken(Int32 level)
    {
        // Only levels 0 and 1 map to tokens, a backslash and a slash; any other level throws
        // NotSupportedException.
        switch (level)
        {
            case 0:
                return "\\";
            case 1:
                return "/";
            default:
                throw new NotSupportedException("Неизвестное значение сигнала на выходе");
        }
    }
}
