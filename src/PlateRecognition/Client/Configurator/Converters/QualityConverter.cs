/*
 * Converts between a numeric detection quality threshold and the five DetectionQuality bands, for
 * two-way WPF binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PlateRecognition.Client.Common;

namespace PlateRecognition.Client.Configurator.Converters
{
    class QualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null;}
            // Unboxing needs a boxed uint; a boxed int or any other type throws
            // InvalidCastException. Bands use inclusive upper bounds: 7 is above 5 and at most 10,
            // so it maps to Low, and anything above 50 is Maximum.
            var quality = (uint) value;
            if (quality <= 5)
            {
                return DetectionQuality.Minimum;
            }
            if (quality <= 10)
            {
                return DetectionQuality.Low;
            }
            if (quality <= 25)
            {
                return DetectionQuality.Medium;
            }
            if (quality <= 50)
            {
                return DetectionQuality.High;
            }
            return DetectionQuality.Maximum;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }
            var quality = (DetectionQuality) value;
            switch (quality)
            {
                case DetectionQuality.Minimum:
                    // Each band converts back to its top value, and Maximum to 80, so a round trip
                    // lands on the band's bound: 7 becomes Low, then 10.
                    return 5u;
                case DetectionQuality.Low:
                    return 10u;
                case DetectionQuality.Medium:
                    return 25u;
                case DetectionQuality.High:
                    return 50u;
                case DetectionQuality.Maximum:
                    return 80u;
                default:
                    throw new ArgumentException($"Unsupported Detection Quality: {quality}");
            }
        }
    }
}
