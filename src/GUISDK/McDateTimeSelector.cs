using System;
using System.Windows;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>A date and time field: the date picked from a calendar, the time of day typed (HH:mm:ss), in local time.</summary>
    public class McDateTimeSelector : StackPanel
    {
        private readonly DatePicker _date = new DatePicker();
        private readonly TextBox _time = new TextBox { MinWidth = 60 };

        public McDateTimeSelector()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(_date);
            Children.Add(_time);
            DateTimeLocal = DateTime.Now;
        }

        public DateTime DateTimeLocal
        {
            get
            {
                TimeSpan time;
                return (_date.SelectedDate ?? DateTime.Today).Date + (TimeSpan.TryParse(_time.Text, out time) ? time : TimeSpan.Zero);
            }
            set
            {
                _date.SelectedDate = value.Date;
                _time.Text = value.ToString("HH:mm:ss");
            }
        }
    }
}
