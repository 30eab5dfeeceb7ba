public partial class App : System.Windows.Application
{
    public App()
    {
        // Loads the application's XAML markup before the rest of the constructor runs.
        InitializeComponent();
    }
}
