/*
 * Holds the image and text of a recognized plate as two properties, both stored and read through
 * the base view-model's NotifyPropertyGet and NotifyPropertySet helpers.
 */
using System.Runtime.CompilerServices;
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
