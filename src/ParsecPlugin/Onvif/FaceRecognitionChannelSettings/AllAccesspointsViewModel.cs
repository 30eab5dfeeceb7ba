/*
 * Checkable tree node used as the one parent folder for all access points; it passes the given
 * name and a fixed string to its base class.
 */
using static Localization.Strings.Plugins.Integration.Parsec.Onvif;
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;

namespace ParsecPlugin.Onvif.FaceRecognitionChannelSettings
{
    internal class AllAccessPointsViewModel : CheckableTreeViewModelWithIcon
    {
        public AllAccessPointsViewModel(string name) : base(name, "ConfiguratorFilledFolder19Px")
        {
        }
    }
}
