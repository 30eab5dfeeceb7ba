/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PlateRecognition.Client.Visualizing
{
    internal partial class CarViewerPlateView : UserControl
    {
        public CarViewerPlateView()
        {
            InitializeComponent();
        }
    }
}
