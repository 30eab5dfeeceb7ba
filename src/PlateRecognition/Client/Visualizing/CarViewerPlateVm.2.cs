/*
 * View model holding a recognized plate's image and its text. Both properties read and write their
 * values through BaseViewModel's NotifyPropertyGet and NotifyPropertySet, keyed by the property
 * expression.
 */
using System.Windows.Media.Imaging;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Visualizing
{
    internal class CarViewerPlateVm : BaseViewModel
    {
        public BitmapImage RecognizedPlateImage
        {
            get => NotifyPropertyGet(() => RecognizedPlateImage);
            set => NotifyPropertySet(() => RecognizedPlateImage, value);
        }

        public string RecognizedPlateString
        {
            get => NotifyPropertyGet(() => RecognizedPlateString);
            set => NotifyPropertySet(() => RecognizedPlateString, value);
        }
    }
}
