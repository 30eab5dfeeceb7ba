/*
 * Code-behind for a WPF user control that loads its markup when constructed.
 */
using System.Windows.Controls;

namespace ParsecPlugin
{
    public partial class OnvifConnectionSettingsView : UserControl
    {
        public OnvifConnectionSettingsView()
        {
            InitializeComponent();
        }
    }
}
