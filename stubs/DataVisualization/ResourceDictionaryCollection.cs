// Stands in for the WPF Toolkit's palette collection (System.Windows.Controls.DataVisualization.Toolkit, not served): a chart palette, one resource dictionary an entry.
using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization
{
    /// <summary>A chart's palette: the series take their styles from its entries in turn.</summary>
    public class ResourceDictionaryCollection : Collection<ResourceDictionary>
    {
    }
}
