/*
 * Bindable data context for the LannoNia settings editor that holds the general and channel
 * settings objects. PropertyChanged is raised when either object or IsEnabled is replaced. The
 * pass-through properties read and write straight into the current ChannelSettings and raise no
 * notification of their own.
 */
using PlateRecognition.Common.Settings.LannoNia;

using System.ComponentModel;

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    public class SettingsEditorDataContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults are created so the pass-through properties have a ChannelSettings to use before
        /// any settings are assigned.
        /// </summary>
        public SettingsEditorDataContext()
        {
            GeneralSettings = new AutoVPRSPlugin.GeneralSettings();
            ChannelSettings = new LannoNiaChannelSettings();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AutoVPRSPlugin.GeneralSettings GeneralSettings
        {
            get { return _generalSettings; }
            set
            {
                _generalSettings = value;
                // OnPropertyChanged is called without a name, so it raises with a null property
                // name. WPF treats a null name as all properties changed, so every binding
                // refreshes, including the pass-through ones.
                OnPropertyChanged();
            }
        }

        public LannoNiaChannelSettings ChannelSettings
        {
            get { return _channelSettings; }
            set
            {
                _channelSettings = value;
                OnPropertyChanged();
            }
        }

        #region Pass-through properties

        /// <summary>
        /// Reads and writes go to whichever ChannelSettings object is current; after
        /// ChannelSettings is replaced, they target the new object.
        /// </summary>
        public int MinDecisionFrames
        {
            get { return ChannelSettings.MinDecisionFrames; }
            set { ChannelSettings.MinDecisionFrames = value; }
        }

        public int UnrecognizedSymbolsMaxCount
        {
            get { return ChannelSettings.UnrecognizedSymbolsMaxCount; }
            set { ChannelSettings.UnrecognizedSymbolsMaxCount = value; }
        }

        public bool IsMotionDetectorEnabled
        {
            get { return ChannelSettings.IsMotionDetectorEnabled; }
            set { ChannelSettings.IsMotionDetectorEnabled = value; }
        }

        public int SupressIdenticalDecisionTimeS
        {
            get { return ChannelSettings.SupressIdenticalDecisionTimeS; }
            set { ChannelSettings.SupressIdenticalDecisionTimeS = value; }
        }

        public bool IsSupressIdenticalDecisionOfLastPlate
        {
            get { return ChannelSettings.IsSupressIdenticalDecisionOfLastPlate; }
            set { ChannelSettings.IsSupressIdenticalDecisionOfLastPlate = value; }
        }

        public bool IsSupressIdenticalDecisionOfFirstPlate
        {
            get { return ChannelSettings.IsSupressIdenticalDecisionOfFirstPlate; }
            set { ChannelSettings.IsSupressIdenticalDecisionOfFirstPlate = value; }
        }

	    public int MinUnrecogDecisionFrames
        {
            get { return ChannelSettings.MinUnrecogDecisionFrames; }
            set { ChannelSettings.MinUnrecogDecisionFrames = value; }
		}

        #endregion

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public virtual void OnPropertyChanged(string propertyName = null)
        {
            // With no subscribers nothing is raised; propertyName stays null unless a caller
            // passes one.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private LannoNiaChannelSettings _channelSettings;

        private AutoVPRSPlugin.GeneralSettings _generalSettings;

        private bool _isEnabled;
    }
}
