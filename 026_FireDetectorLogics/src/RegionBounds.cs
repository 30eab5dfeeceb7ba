#region

using System;

#endregion

/// <summary>
///     Координаты и размеры сигнального очага, выраженные в вещественных величинах. На случай использования дробной
///     арифметики в алгоритмах детекторов.
/// </summary>
public struct RegionBounds
{
    #region Данные

    /// <summary>
    ///     Абсцисса верхнего левого угла сигнального очага.
    /// </summary>
    public Double X;

    /// <summary>
    ///     Ордината верхнего левого угла сигнального очага.
    /// </summary>
    public Double Y;

    /// <summary>
    ///     Ширина сигнального очага.
    /// </summary>
    public Double Width;

    /// <summary>
    ///     Высота сигнального очага.
    /// </summary>
    public Double Height;

    #endregion
} // end struct RegionBounds.
