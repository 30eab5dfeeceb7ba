// Stands in for the WPF Toolkit's palette collection (System.Windows.Controls.DataVisualization.Toolkit, not served): a chart's palette, one resource dictionary a data point style.
using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization
{
    public class ResourceDictionaryCollection : Collection<ResourceDictionary>
    {
    }
}
