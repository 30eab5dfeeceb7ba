using System;
using Alrelin.Extenders;
using Alrelin.ZalraRo;
using Alrelin.ZalraRo.ClusterTracking;
using Alrelin.ZalraRo.OpticalFlow.Logic;
using Gardalor;
using Alrelin.Common;
using System.Windows;

/// <summary>
/// Grid cell coordinates as returned by IPeopleCounter.LocateCell.
/// </summary>
public struct GridCell
{
    public long X;
    public long Y;
}

/// <summary>
/// Интерфейсный класс подсчета людей
/// </summary>
public interface IPeopleCounter
{
    #region Методы

    /// <summary>
    /// Возвращает ячейку сетки для заданных настроек и индекса
    /// </summary>
    GridCell LocateCell(FlowTrackerSettings settings, int index);

    /// <summary>
    /// Задает размер кадра
    /// </summary>
    void SetFrameSize(int width, int height);

    /// <summary>
    /// Обрабатывает кадр
    /// </summary>
    /// <param name="trackCoordinates">Массив для записи</param>
    /// <param name="timestamp">Время кадра</param>
    /// <param name="actualImage">Актуальное изображение</param>
    int ProcessFrame(double[] trackCoordinates, DateTime timestamp, ImageData actualImage);

    /// <summary>
    /// Подписывает обработчик изменения счетчика
    /// </summary>
    void Subscribe(CountChangedHandler handler);

    #endregion
}
