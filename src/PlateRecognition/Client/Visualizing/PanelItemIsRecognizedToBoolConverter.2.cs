/*
 * Turns a panel item into a nullable flag for bindings: a null item gives null, and otherwise the
 * result is the item's IsRecognized value.
 */
using GUISDK;

namespace PlateRecognition.Client.Visualizing
{
    internal class PanelItemIsRecognizedToBoolConverter : ValueConverter<CarViewerPanelItemVm, bool?>
    {
        protected override bool AllowNullValue => true;

        protected override bool? Convert(CarViewerPanelItemVm panelItem)
        {
            if (panelItem == null)
            {
                return null;
            }

            if (panelItem.IsRecognized)
            {
                return true;
            }

            return false;
        }
    }
   
}
