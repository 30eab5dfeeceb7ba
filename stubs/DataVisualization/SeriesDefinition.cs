// Stands in for the WPF Toolkit's series definition (System.Windows.Controls.DataVisualization.Toolkit, not served): the items, the paths of their values and their style.
using System.Collections;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>One layer of a stacked series.</summary>
    public class SeriesDefinition : FrameworkContentElement
    {
        public IEnumerable ItemsSource { get; set; }

        public string DependentValuePath { get; set; }

        public string IndependentValuePath { get; set; }

        public Style DataPointStyle { get; set; }

        public object Title { get; set; }

        public System.Windows.Data.Binding DependentValueBinding { get; set; }

        public System.Windows.Data.Binding IndependentValueBinding { get; set; }
    }
}
