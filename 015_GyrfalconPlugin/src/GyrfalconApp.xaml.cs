using System.Windows;

/// <summary>
/// Логика взаимодействия для App.xaml
/// </summary>
public partial class App
{
    /// <summary>
    /// Loads the resources declared in the matching XAML.
    /// </summary>
    public App()
    {
        InitializeComponent();
    }
}
