/*
 * Code-behind for the channel settings view: whenever its DataContext becomes a
 * ChannelSpecificSettingsViewModel, it hands that model the view's territoriesTree control, and
 * any other data context is ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace ParsecPlugin
{
    public partial class ChannelSettingsView : UserControl
    {
        public ChannelSettingsView()
        {
            InitializeComponent();
            DataContextChanged += HandleDataContextChanged;
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (e.NewValue as ChannelSpecificSettingsViewModel)?.SetTerritoriesTree(territoriesTree);
        }
    }
}
