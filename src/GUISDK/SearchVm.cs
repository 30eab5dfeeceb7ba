using System;
using System.Windows.Threading;
using GUISDK.Helpers;

namespace GUISDK
{
    /// <summary>
    /// A search box's text: TextChangedDelayed is raised once typing has paused (300 ms after the last change), on the
    /// thread that made the model.
    /// </summary>
    public class SearchVm : BaseViewModel
    {
        private readonly DispatcherTimer _delay = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };

        public SearchVm()
        {
            _delay.Tick += (s, e) =>
            {
                _delay.Stop();
                TextChangedDelayed?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler TextChangedDelayed;

        public string Text
        {
            get => NotifyPropertyGet(() => Text) ?? string.Empty;
            set
            {
                NotifyPropertySet(() => Text, value);
                _delay.Stop();
                _delay.Start();
            }
        }
    }
}
