/*
 * Code-behind for a WPF window whose only work is loading its XAML-defined layout when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace FaceRecognition.Client.FaceDatabase
{
    /// <summary>
    /// Interaction logic for FaceDataBaseRecordWindow.xaml
    /// </summary>
    public partial class FaceDataBaseRecordWindow : Window
    {
        public FaceDataBaseRecordWindow()
        {
            InitializeComponent();
        }
    }
}
