using System;
using System.ComponentModel;
using Gardalor.Plans;

namespace HeatMaps.GUI
{
    /// <summary>
    /// ViewModel поля зрения камеры.
    /// </summary>
    public class HeatMapsFieldOfViewViewModel : IGetCameraFieldOfViewPictureParameters, INotifyPropertyChanged
    {
        private ImageRenderParameters _settings;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// A null argument throws at once, so Settings is non-null right after construction; the
        /// Settings setter itself accepts null.
        /// </summary>
        public HeatMapsFieldOfViewViewModel(ImageRenderParameters o)
        {
            if (o == null) throw new NullReferenceException("settings");
            Settings = o;
        }

        /// <summary>
        /// Настройки поля зрения.
        /// </summary>
        public ImageRenderParameters Settings
        {
            // Setting this raises no PropertyChanged, so bindings to StartTime and FinishTime do
            // not refresh when it is replaced.
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Начальный момент времени для выборки данных в камере.
        /// </summary>
        public DateTime StartTime
        {
            // Reads and writes go straight through to Settings.Query, with no copy held here.
            get { return Settings.Query.FromTime; }
            set { Settings.Query.FromTime = value; }
        }

        /// <summary>
        /// Конечный момент времени для выборки данных в камере.
        /// </summary>
        public DateTime FinishTime
        {
            get { return Settings.Query.ToTime; }
            set { Settings.Query.ToTime = value; }
        }
    }
}
