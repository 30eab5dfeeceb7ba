/*
 * Code-behind for the database settings XAML control; its constructor only loads the markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace PlateRecognition.Client.Configurator.Common
{
    /// <summary>
    /// Interaction logic for DataBaseSettingsEditor.xaml
    /// </summary>
    internal partial class DataBaseSettingsEditor : UserControl
    {
        public DataBaseSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
