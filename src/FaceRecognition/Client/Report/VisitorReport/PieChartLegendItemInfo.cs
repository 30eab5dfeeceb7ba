/*
 * Holds one pie-chart legend entry: a label, its count, the total count and a brush. It computes
 * the entry's share of the total as a whole-number percentage each time Percentage is read.
 */
using System;
using System.Windows.Media;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal class PieChartLegendItemInfo
    {
        public PieChartLegendItemInfo(
            string name,
            int value,
            int totalValue,
            SolidColorBrush background)
        {
            Name = name;
            Value = value;
            TotalValue = totalValue;
            Background = background;
        }

        public string Name { get; }

        public int Value { get; }

        public int TotalValue { get; }

        public double Percentage => GetPercentage();

        public SolidColorBrush Background { get; }

        private double GetPercentage()
        {
            // A zero total yields 0 instead of dividing by zero.
            if (TotalValue != 0)
            {
                // Math.Round defaults to banker's rounding, so 5 of 8 gives 62.5, which becomes
                // 62.
                return Math.Round(Value / (double)TotalValue * 100);
            }

            return 0;
        }
    }
}
