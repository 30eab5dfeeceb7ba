/*
 * One-way WPF value converter that shows a PeopleCountingVariant value as its localized
 * description from EnumLocalizationExtensions. Any other value, including null, converts to null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Gardalor.Analysis.TrackerNS;
using GUISDK.Helpers;

namespace PeopleCounting.Client.GUI.Configurator.Utils
{
    public class PeopleCountingVariantConvertor : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PeopleCountingVariant v)
                return EnumLocalizationExtensions.GetLocalizedDescription(v);

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so bindings that use this converter must be
            // one-way.
            throw new NotSupportedException();
        }

        #endregion
    }
}
