/*
 * A one-way binding converter that maps a sorting type to its path icon template. Values that are
 * not a SortingType yield UnsetValue, so the binding falls back to its default, while enum values
 * without a case yield an empty geometry.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUISDK.Themes;

namespace FaceRecognition.Client.FaceDatabase.Converters
{
    class SortingTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast gives null for a null value or for any other boxed type, so only a
            // SortingType gets past this point.
            var sortingType = value as SortingType?;
            if (!sortingType.HasValue)
            {
                return DependencyProperty.UnsetValue;
            }


            if (sortingType.HasValue)
            {
                switch (sortingType.Value)
                {
                    case SortingType.NewRecordsFirst:
                        return PathIconDictionary.GetTemplateByName("NewRecordsFirstSort32Px");
                    case SortingType.OldRecordsFirst:
                        return PathIconDictionary.GetTemplateByName("OldRecordsFirstSort32Px");
                    case SortingType.FromBeginningAlphabet:
                        return PathIconDictionary.GetTemplateByName("FromBeginningAlphabetSort32Px");
                    case SortingType.FromEndAlphabet:
                        return PathIconDictionary.GetTemplateByName("FromEndAlphabetSort32Px");
                    default:
                        break;
                }
            }

            // Reached only for enum values that have no case above.
            return System.Windows.Media.Geometry.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, and UnsetValue tells the binding that no value was
            // produced.
            return DependencyProperty.UnsetValue;
        }
    }
}
