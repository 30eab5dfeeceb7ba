/*
 * Binds a group of radio buttons to one VodiMotiondir. Each button's ConverterParameter holds its
 * own direction, and the button shows checked only when that direction equals the bound value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using AutoVPRSPlugin.Util;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor.DirectionEditor
{
    class RadioButtonToVodiMotionDirConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dir = (VodiMotiondir) value;

            if (((VodiMotiondir) parameter).Equals(dir))
                return true;
            

            return false;  
        }

        /// <summary>
        /// Returns the button's own direction as the new Dir when the button is checked.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The button being unchecked returns DoNothing and leaves Dir alone, so when the
            // selection moves, only the newly checked button writes its direction.
            if (!(value is bool && (bool)value))
                return Binding.DoNothing;
            var dir = (VodiMotiondir)parameter;
            return dir;
        }
    }
}
