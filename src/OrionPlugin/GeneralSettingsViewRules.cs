using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using OrionPlugin.GUI;

namespace OrionPlugin
{
    /// <summary>The server address of the general settings tab: an IP address or a host name.</summary>
    internal class IPHostValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return Uri.CheckHostName(value as string) != UriHostNameType.Unknown
                ? ValidationResult.ValidResult
                : new ValidationResult(false, LocalizationHelper.Translate("Plugins.Integration.Orion.Settings.WrongAddress"));
        }
    }

    /// <summary>The port of the general settings tab: 1 to 65535.</summary>
    internal class PortValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return int.TryParse(Convert.ToString(value, cultureInfo), out var port) && port > 0 && port <= 65535
                ? ValidationResult.ValidResult
                : new ValidationResult(false, LocalizationHelper.Translate("Plugins.Integration.Orion.Settings.WrongPort"));
        }
    }

    /// <summary>The text of a connection test's status (its Description key, translated).</summary>
    internal class ConnectionTestStatusConverter : IValueConverter
    {
        public static readonly ConnectionTestStatusConverter Instance = new ConnectionTestStatusConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ConnectionTestStatus status ? EnumDescriptionProvider.GetLocalizedDescription(status) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The template shown beside the status text; none of the statuses has one of its own.</summary>
    internal class ConnectionTestStatusTemplateSelector : DataTemplateSelector
    {
        public static readonly ConnectionTestStatusTemplateSelector Instance = new ConnectionTestStatusTemplateSelector();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }
    }
}
