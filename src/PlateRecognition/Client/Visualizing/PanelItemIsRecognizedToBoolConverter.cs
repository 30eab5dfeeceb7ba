/*
 * Maps a panel item to its IsRecognized flag for XAML bindings; a null item gives null rather than
 * false.
 */
using GUISDK;

namespace PlateRecognition.Client.Visualizing
{
    internal class PanelItemIsRecognizedToBoolConverter:ValueConverter<CarViewerPanelItemVm, bool?>
    {
        protected override bool AllowNullValue => true;

        protected override bool? Convert(CarViewerPanelItemVm panelItem)
        {
            if (panelItem == null)
            {
                return null;
            }
            return panelItem.IsRecognized ? (bool?) true : false;
        }
    }
}
