using System.Windows.Controls.DataVisualization.Charting;

/// <summary>
/// Класс, предоставляющий функции для личшения отображения интерфейса динамического графика для метода #2 ручного подсчета. 
/// </summary>
internal class ChartSeriesBinder
{
    /// <summary>
    /// Holds the three column series so they can be bound to one data source and hidden by clearing
    /// their DataContext.
    /// </summary>
    private readonly ColumnSeries _inSeries;
    private readonly ColumnSeries _outSeries;
    private readonly ColumnSeries _insideSeries;

    public ChartSeriesBinder(ColumnSeries inSeries, ColumnSeries outSeries, ColumnSeries insideSeries)
    {
        _inSeries = inSeries;
        _outSeries = outSeries;
        _insideSeries = insideSeries;
    }

    /// <summary>
    /// Очищает DataContext 
    /// </summary>
    public void ClearData()
    {
        _inSeries.DataContext = null;
        _outSeries.DataContext = null;
        _insideSeries.DataContext = null;
    }

    /// <summary>
    /// Устанавливает источник данных для данных диаграммы 
    /// </summary>
    /// <param name="source">Данные для диаграммы</param>
    public void SetPcSeriesSource(PeopleCountingSeries source)
    {
        // Clearing first makes every series rebind even when the same source object is set again.
        ClearData();
        _inSeries.DataContext = source;
        _outSeries.DataContext = source;
        _insideSeries.DataContext = source;
    }

    /// <summary>
    /// Скрывает отображение определенной диаграммы
    /// </summary>
    /// <param name="pcVariantTotal">Тип метода подсчета по оптическому потоку</param>
    public void SetPcVariant(Gardalor.Analysis.TrackerNS.PeopleCountingVariant pcVariantTotal)
    {
        // A series is hidden by dropping its DataContext, so this must run after
        // SetPcSeriesSource, which rebinds all three.
        switch (pcVariantTotal)
        {
            case Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Enter:
                _outSeries.DataContext = null;
                _insideSeries.DataContext = null;
                break;
            case Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Out:
                _inSeries.DataContext = null;
                _insideSeries.DataContext = null;
                break;
            case Gardalor.Analysis.TrackerNS.PeopleCountingVariant.None:
                break;
        }
    }
}
