// Stands in for the WPF Toolkit's stacked column series (System.Windows.Controls.DataVisualization.Toolkit, not served): it holds the series definitions the reports give it; nothing is drawn.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>Columns stacked over one independent axis, one definition a layer (the XAML's children).</summary>
    [ContentProperty("SeriesDefinitions")]
    public class StackedColumnSeries : Control, ISeries
    {
        private readonly Collection<SeriesDefinition> _seriesDefinitions = new Collection<SeriesDefinition>();

        public Collection<SeriesDefinition> SeriesDefinitions { get { return _seriesDefinitions; } }
    }
}
