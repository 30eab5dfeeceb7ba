/*
 * View model that exposes the start and finish times of a heat map request to data binding,
 * reading and writing both through the object returned by Settings.Getter(). The setters do not
 * raise PropertyChanged themselves.
 */
using System;
using System.ComponentModel;
using Gardalor.Analysis;

namespace HeatMaps.GUI
{
    public class HeatMapsFieldOfViewViewModel : PictureRequest, INotifyPropertyChanged
    {
        private HeatMapsSettings _settings;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public HeatMapsFieldOfViewViewModel(HeatMapsSettings settings)
        {
            if (settings == null)
            {
                // A null settings object is rejected here with NullReferenceException, so the time
                // properties can call Settings without a check.
                throw new NullReferenceException("settings");
            }

            Settings = settings;
        }

        public HeatMapsSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public DateTime StartTime
        {
            get { return Settings.Getter().StartTime; }
            set { Settings.Getter().StartTime = value; }
        }

        public DateTime FinishTime
        {
            get { return Settings.Getter().FinishTime; }
            set { Settings.Getter().FinishTime = value; }
        }
    }
}
