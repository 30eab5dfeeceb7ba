/*
 * Converts a bound bool to Visibility for WPF bindings: true gives Visible, false gives Collapsed,
 * and any value that is not a bool gives null. Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace PeopleCounting.Client.GUI.Configurator
{
	public class BoolToVisibilityConvertor : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool)
			{
				return (bool)value ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				return null;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
