/*
 * Top-level plugin settings object that pairs the general settings with one ChannelSettings and
 * adds an IsEnabled flag that raises PropertyChanged for bindings. The constructor takes
 * ChannelSettings.Default() and marks it as assigned, while its required-setting flag stays false
 * and its missing-settings text is kept.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// NonSerialized, so it is false after every deserialization.
        /// </summary>
        [NonSerialized]
        private bool _isEnabled;

        public Settings()
        {
            GeneralSettings = new GeneralSettings();
            ChannelSettings = ChannelSettings.Default();
            ChannelSettings.SetAssignedSettings(true, ChannelSettings.RequiredSettingAssigned, ChannelSettings.MissedRequiredSettings);
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                 _isEnabled = value;
                 OnPropertyChanged();
            }
        }

        public ChannelSettings ChannelSettings { get; set; }
        public GeneralSettings GeneralSettings { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
             PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
