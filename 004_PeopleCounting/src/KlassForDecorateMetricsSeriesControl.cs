/*
 * Holds three chart column series, points their DataContext at a shared ChartDataSet, and hides
 * series by clearing their DataContext according to the counting variant. SetPcVariant should
 * follow SetDataContext, because SetDataContext gives all three series the data again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor.Analysis.TrackerNS;
using PeopleCounting.Client.GUI;
using PeopleCounting.Server.GUI.Report;

internal class KlassForDecorateMetricsSeriesControl {
    private readonly ColumnSeries seriesHistogramInt;
    private readonly ColumnSeries seriesHistogramMixed;
    private readonly ColumnSeries seriesHistogramOpticalFlow;

    public KlassForDecorateMetricsSeriesControl(ColumnSeries seriesHistogramInt,
        ColumnSeries seriesHistogramOpticalFlow, ColumnSeries seriesHistogramMixed) {
        this.seriesHistogramInt = seriesHistogramInt;
        this.seriesHistogramOpticalFlow = seriesHistogramOpticalFlow;
        this.seriesHistogramMixed = seriesHistogramMixed;
    }

    public void ClearDataContext() {
        seriesHistogramInt.DataContext = null;
        seriesHistogramOpticalFlow.DataContext = null;
        seriesHistogramMixed.DataContext = null;
    }

    public void SetDataContext(ChartDataSet data) {
        // Clearing first makes each series see a change to null and back, even when the same
        // ChartDataSet is passed again.
        ClearDataContext();
        seriesHistogramInt.DataContext = data;
        seriesHistogramOpticalFlow.DataContext = data;
        seriesHistogramMixed.DataContext = data;
    }

    public void SetPcVariant(PeopleCountingVariant pcVariantTotal) {
        // Only OnlyIn and OnlyOut hide a series. Any other variant leaves all three bound, and the
        // mixed series is never cleared here.
        switch (pcVariantTotal) {
            case PeopleCountingVariant.OnlyIn:
                seriesHistogramOpticalFlow.DataContext = null;
                break;
            case PeopleCountingVariant.OnlyOut:
                seriesHistogramInt.DataContext = null;
                break;
        }
    }
}
