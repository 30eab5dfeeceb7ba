using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Gardalor.GUI
{
    /// <summary>The program's "about" window (the bridge's tray menu): the program's version.</summary>
    public class AboutWindow : Window
    {
        public AboutWindow()
        {
            Title = "О программе";
            Width = 300;
            Height = 120;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new TextBlock
            {
                Margin = new Thickness(10),
                Text = global::Localization.Strings.GUI.AboutWindow.Version + " " + Assembly.GetExecutingAssembly().GetName().Version
            };
        }
    }
}
