// Stands in for the WPF Toolkit's pie series (System.Windows.Controls.DataVisualization.Toolkit, not served): it holds the slices the report binds to it; nothing is drawn.
using System.Collections;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public class PieSeries : DataPointSeries
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(PieSeries));

        /// <summary>The slices (bound in the XAML, as the toolkit's series take them).</summary>
        public new IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); base.ItemsSource = value; }
        }
    }
}
