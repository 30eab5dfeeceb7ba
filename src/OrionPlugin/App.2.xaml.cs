using System.Windows;
using Timer = System.Timers.Timer;

namespace OrionPlugin
{
  /// <summary>
  /// Логика взаимодействия для App.xaml
  /// </summary>
    public partial class App : Application
  {
    /// <summary>
    /// Application class for App.xaml, which declares no resources.
    /// </summary>
    public App()
    {
      InitializeComponent();
    }
  }
}
