using System;
using System.Windows;

/// <summary>
/// Стурктура, описывающая точку траектории д.б. синхронизированную по времени.
/// </summary>
public struct TimedPoint
{
    /// <summary>
    /// Точка траектории курсора мыши.
    /// </summary>
    internal Point Position;

    /// <summary>
    /// Временная метка точки.
    /// </summary>
    internal DateTime Time;
}
