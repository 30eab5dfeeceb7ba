/*
 * Returns a boolean rather than a Visibility: true when the item's catalog editing is disabled,
 * otherwise its HasInCarDatabase flag. A null value gives null, any value that is not an item
 * gives false, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Visualizing
{
    internal class ToVisibilityConverter : IValueConverter
    {
        #region Public methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            var visibility = value as CarViewerPanelItemVm;
            if (visibility == null)
            {
                return false;
            }
            if (visibility.IsEditCatalogDisabled)
            {
                return true;
            }
            return visibility.HasInCarDatabase;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
