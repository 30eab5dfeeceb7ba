/*
 * Code-behind for the plate view control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PlateRecognition.Client.Visualizing
{
    internal partial class CarViewerPlateView
    {
        public CarViewerPlateView()
        {
            InitializeComponent();
        }
    }
}
