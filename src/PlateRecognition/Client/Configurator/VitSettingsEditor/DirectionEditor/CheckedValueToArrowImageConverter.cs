/*
 * Converts a bound bool into a pack URI that points at one of two arrow images in the client
 * assembly; conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor.DirectionEditor
{
    class CheckedValueToArrowImageConverter : IValueConverter
    {
        private const string ArrowSelect = "pack://application:,,,/PlateRecognition.Client;component/Common/Images/arrow_select.png";
        private const string ArrowNoSelect = "pack://application:,,,/PlateRecognition.Client;component/Common/Images/arrow_no_select.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-bool value throws; false picks the
            // unselected arrow and true the selected one.
            if ((bool)value == false)
            {
                return new Uri(ArrowNoSelect);
            }
            else
            {
                return new Uri(ArrowSelect);
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
