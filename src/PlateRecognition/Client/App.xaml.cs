using System.Windows;

namespace PlateRecognition.Client
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Loads the resources declared in App.xaml, so it must run before anything uses them.
        /// </summary>
        public App()
        {
            this.InitializeComponent();
        }
    }
}
