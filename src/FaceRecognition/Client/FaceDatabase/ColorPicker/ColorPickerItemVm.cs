/*
 * An empty common base that lets swatches and the plus item share one palette collection.
 */
using GUISDK.Helpers;

namespace FaceRecognition.Client.FaceDatabase.ColorPicker
{
    internal abstract class ColorPickerItemVm : BaseViewModel
    {
    }
}
