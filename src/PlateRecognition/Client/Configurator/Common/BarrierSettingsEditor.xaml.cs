/*
 * Code-behind for the barrier settings XAML control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PlateRecognition.Client.Configurator.Common
{
    /// <summary>
    /// Interaction logic for BarrierSettingsEditor.xaml
    /// </summary>
    internal partial class BarrierSettingsEditor : UserControl
    {
        public BarrierSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
