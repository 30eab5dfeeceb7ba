/*
 * Code-behind for the people-counting visualizer view; it keeps ContentGrid as wide as the control
 * by copying each new width on SizeChanged.
 */
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for PeopleCounterVisualizer.xaml
/// </summary>
public partial class PeopleCountingVisualizerView : UserControl
{
    public PeopleCountingVisualizerView()
    {
        InitializeComponent();
        SizeChanged += (object sender, SizeChangedEventArgs e) => { ContentGrid.Width = e.NewSize.Width; };
    }
}
