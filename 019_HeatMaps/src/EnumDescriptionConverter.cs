using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using Localization;

/// <summary>
/// Конвертер, преобразующий Enum значение в отображаемую строку.
/// </summary>
public class EnumDescriptionConverter : IValueConverter
{
    /// <summary>
    /// Конвертация из <see cref="object" /> в <see cref="string" />.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Looks up the enum field by its name, so value must be a non-null enum member; a combined
        // flags value that names no single field leaves fi null.
        var fi = value.GetType().GetField(value.ToString());
        var attributes = (DescriptionAttribute[]) fi.GetCustomAttributes(typeof (DescriptionAttribute), false);

        // A Description attribute is treated as a localization key; without one the raw member
        // name is shown.
        if (attributes.Length > 0)
        {
            return LocalizationManager.Instance.Translate(attributes[0].Description);
        }

        return value.ToString();
    }

    /// <summary>
    /// Конвертация из <see cref="string" /> в <see cref="object" />.
    /// Игнорируем.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
