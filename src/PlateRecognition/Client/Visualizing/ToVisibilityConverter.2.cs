/*
 * Turns a bound value into a boolean: null stays null, a non-item gives false, an item with
 * catalog editing disabled gives true, and any other item gives whether it is in the car database.
 * Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Visualizing
{
    public class ToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            var panelItem = value as CarViewerPanelItemVm;

            if (panelItem == null)
            {
                return false;
            }

            if (panelItem.IsEditCatalogDisabled)
            {
                return true;
            }

            return panelItem.HasInCarDatabase;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
