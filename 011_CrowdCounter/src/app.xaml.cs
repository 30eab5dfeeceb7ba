/*
 * WPF application class whose constructor loads its XAML-defined components.
 */
using System.Windows;

public partial class App : Application {
    public App() {
        InitializeComponent();
    }
}
