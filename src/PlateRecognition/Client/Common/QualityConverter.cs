/*
 * Maps a numeric detection threshold to a DetectionQuality level and back, and shows the level
 * through EnumDescriptionConverter. GetQuality sorts a value into ranges, and GetValue returns one
 * value that lies inside each range.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Common
{
    public class QualityConverter : IValueConverter
    {
        private EnumDescriptionConverter _internalConverter = new EnumDescriptionConverter();

        /// <summary>
        /// The upper bounds are inclusive: 0–5 is Minimum, 6–10 Low, 11–25 Medium, 26–50 High, and
        /// anything above 50 is Maximum. For example, 7 gives Low.
        /// </summary>
        public static DetectionQuality GetQuality(uint value)
        {
            if (value <= 5)
            {
                return DetectionQuality.Minimum;

            }
            if (value <= 10)
            {
                return DetectionQuality.Low;
            }
            if (value <= 25)
            {
                return DetectionQuality.Medium;
            }
            if (value <= 50)
            {
                return DetectionQuality.High;
            }
            return DetectionQuality.Maximum;

        }

        /// <summary>
        /// Each returned value falls back into its own level under GetQuality. For example, Low
        /// gives 10 and 10 gives Low again, and Maximum gives 80, which is above 50.
        /// </summary>
        public static uint GetValue(DetectionQuality q)
        {
            switch (q)
            {
                case DetectionQuality.Minimum:
                    return 5;
                case DetectionQuality.Low:
                    return 10;
                case DetectionQuality.Medium:
                    return 25;
                case DetectionQuality.High:
                    return 50;
                case DetectionQuality.Maximum:
                    return 80;
                default:
                    throw new ArgumentException("Unsupported Detection Quality: " + q);
            }
        }

        /// <summary>
        /// The bound value must be a boxed uint. A boxed int makes this unboxing cast throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var newQualuty = GetQuality((uint)value);
            return _internalConverter.Convert(newQualuty, targetType, parameter, culture);
        }

        /// <summary>
        /// The inner converter's result is cast to DetectionQuality, so it must return that enum.
        /// The level then becomes its value from GetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var convBack = (DetectionQuality)_internalConverter.ConvertBack(value, targetType, parameter, culture);
            return GetValue(convBack);
        }
    }
}
