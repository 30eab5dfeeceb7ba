using System;
using System.Windows;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// The reports' time interval picker: a start and an end time. UpdateTime hands the values being edited
    /// to whatever the two times are bound to, so a report reads the interval as shown.
    /// </summary>
    public class McDateTimeIntervalSelector : UserControl
    {
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register(
            nameof(StartTime), typeof(DateTime), typeof(McDateTimeIntervalSelector),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register(
            nameof(EndTime), typeof(DateTime), typeof(McDateTimeIntervalSelector),
            new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public void UpdateTime()
        {
            GetBindingExpression(StartTimeProperty)?.UpdateSource();
            GetBindingExpression(EndTimeProperty)?.UpdateSource();
        }
    }
}
