/*
 * WPF application class whose constructor loads its markup-defined components.
 */
using System.Windows;

namespace OrionPlugin
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
