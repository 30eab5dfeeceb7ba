using System.Windows;
using FaceRecognition.Client.Common;

namespace FaceRecognition.Client
{
    /// <summary>
    ///     Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // InitializeComponent loads App.xaml; without it the application's XAML resources are
            // never applied.
            InitializeComponent();
        }
    }
}
