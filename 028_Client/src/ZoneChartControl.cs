/*
 * WPF user control whose constructor only loads its markup-defined content.
 */
using System.Windows.Controls;

public partial class ZoneChartControl : UserControl
{
    public ZoneChartControl()
    {
        InitializeComponent();
    }
}
