using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GUISDK
{
    /// <summary>
    /// GUISDK's one-way typed converter (091's panel item converter): a value of TSource is converted by Convert; null
    /// is converted too when AllowNullValue, any other value is left unset.
    /// </summary>
    public abstract class ValueConverter<TSource, TTarget> : IValueConverter
    {
        protected virtual bool AllowNullValue => false;

        protected abstract TTarget Convert(TSource value);

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TSource || (value == null && AllowNullValue))
                return Convert((TSource)value);
            return DependencyProperty.UnsetValue;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
