/*
 * Keeps the chart grid exactly as wide as the control by copying the new width on each SizeChanged
 * event.
 */
using System.Windows;
using System.Windows.Controls;

public partial class PeopleCounterVisualizerView : UserControl
{
   public PeopleCounterVisualizerView()
   {
      InitializeComponent();
      SizeChanged += OnSizeChanged;
   }

   private void OnSizeChanged(object sender, SizeChangedEventArgs sce)
   {
      chartGrid.Width = sce.NewSize.Width;
   }
}
