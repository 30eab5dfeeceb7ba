using System.Windows;


/// <summary>
/// Логика взаимодействия для App.xaml
/// </summary>
internal partial class App : Application
{
    public App()
    {
        // Loads the markup from App.xaml; the element there is empty, so this creates no resources
        // of its own.
        InitializeComponent();
    }
}
