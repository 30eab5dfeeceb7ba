/*
 * Bindable item pairing a group name with a SolidColorBrush; both are set in the constructor and
 * stored through NotifyPropertySet, so later assignments go through the base change notification.
 */
using System.Windows.Media;
using GUISDK.Helpers;

namespace FaceRecognition.Client.FaceDatabase
{
    internal class FaceDatabaseGroupItemVm : BaseViewModel
    {
        public FaceDatabaseGroupItemVm(string name, SolidColorBrush color)
        {
            Name = name;
            GroupColor = color;
        }

        public string Name
        {
            get => NotifyPropertyGet(() => Name);
            set => NotifyPropertySet(() => Name, value);
        }

        public SolidColorBrush GroupColor
        {
            get => NotifyPropertyGet(() => GroupColor);
            set => NotifyPropertySet(() => GroupColor, value);
        }
    }
}
