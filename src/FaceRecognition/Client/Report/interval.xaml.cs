/*
 * Draws one WorkTimeIntervalVm as a bar across a one-day timeline. The control finds its enclosing
 * ItemsControl and, on each of its layout passes, sets the bar's width and horizontal offset from
 * the interval's times, as fractions of a day multiplied by the panel width. OnlyEnd intervals
 * show a fixed 5-pixel mark centred on the exit time.
 */
using System;

using GUISDK.Helpers;

namespace FaceRecognition.Client.Report
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Интервал рабочего времени.
    /// </summary>
    public partial class Interval : UserControl
    {
        private WorkTimeIntervalVm _intervalVm;
        private ItemsControl _panel;

        /// <summary>
        /// Width in pixels of the mark drawn for an OnlyEnd interval.
        /// </summary>
        private const int DefaultWidthOfEndMark = 5;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public Interval()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Null when the new DataContext is not a WorkTimeIntervalVm; RedrawInterval then
            // leaves the bar as it is.
            this._intervalVm = e.NewValue as WorkTimeIntervalVm;
            if (this._panel != null)
            {
                this._panel.LayoutUpdated -= this.RedrawInterval;
            }

            this._panel = AncestorHelper.FindAncestor<ItemsControl>(this);
            // Repositioning on every layout pass keeps the bar in step with the panel width. The
            // handler on the previous panel is removed first, so only one stays attached.
            this._panel.LayoutUpdated += this.RedrawInterval;
        }

        private void RedrawInterval(object sender, EventArgs e)
        {
            if (this._intervalVm is null)
            {
                return;
            }

            var start = this._intervalVm.EnteringInZoneLocalDateTime;
            var end = this._intervalVm.ExitingFromZoneLocalDateTime;

            // Fraction of a day the interval covers; fullScale is 1, so dividing by it leaves the
            // value unchanged.
            var intervalLength = Math.Abs((end - start).TotalDays);
            var fullScale = TimeSpan.FromDays(1).TotalDays;

            var rectangleLengthInPercents = intervalLength / fullScale;

            double width, translate;
            if (this._intervalVm.IntervalType == IntervalType.Standard)
            {
                var rectangleWidthBySetDays = this._panel.ActualWidth * rectangleLengthInPercents;
                width = rectangleWidthBySetDays;

                this.Rectangle.Width = rectangleWidthBySetDays;
            }
            else
            {
                // Half the mark width is subtracted below, so the 5-pixel mark is centred on the
                // exit time.
                width = DefaultWidthOfEndMark / 2d;

                this.Rectangle.Width = DefaultWidthOfEndMark;
            }

            // Fraction of the day left between end and the midnight that follows start's date.
            translate = (start.Date.AddDays(1) - end).TotalDays / fullScale;

            // Example: panel 240 px and interval 09:00 to 12:00 give width 30 and translate 0.5,
            // so X = 120 − 30 = 90, which is 9/24 of 240; an OnlyEnd at 12:00 gets X = 117.5.
            this.Transform.X = (this._panel.ActualWidth * (1 - translate)) - width;
        }
    }
}
