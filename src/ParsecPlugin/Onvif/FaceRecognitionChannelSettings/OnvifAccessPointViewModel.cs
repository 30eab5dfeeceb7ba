/*
 * Tree node for one access point, labelled with its Name and holding the item so the ids of
 * checked nodes can be read back.
 */
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;
using ParsecPlugin.Onvif.AccessControlService;
using ParsecPlugin.Onvif.ExternalAuthorization;
using OnvifObject = ParsecPlugin.AccessPointItem;

namespace ParsecPlugin.Onvif.FaceRecognitionChannelSettings
{
    internal class OnvifAccessPointViewModel : CheckableTreeViewModelWithIcon
    {
        private readonly OnvifObject _onvifObject;

        public OnvifAccessPointViewModel(OnvifObject onvifObject) : base(onvifObject.Name)
        {
            _onvifObject = onvifObject;
        }

        public OnvifObject OnvifObject => _onvifObject;
    }
}
