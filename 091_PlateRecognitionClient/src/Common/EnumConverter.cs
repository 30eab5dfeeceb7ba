using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using Localization;

namespace PlateRecognition.Client.Common
{
    /// <summary>
    /// An enum value shown as the text of its Description key (as DetectionQuality's), and back: the value chosen (an
    /// enum member) or its text.
    /// </summary>
    public class EnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum))
                return value;
            var field = value.GetType().GetField(value.ToString());
            var attributes = field == null ? new DescriptionAttribute[0] : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? LocalizationManager.Instance.Translate(attributes[0].Description) : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum || !(parameter is Type))
                return value;
            foreach (var member in Enum.GetValues((Type)parameter))
                if (Equals(Convert(member, typeof(string), null, culture), value))
                    return member;
            return value;
        }
    }
}
