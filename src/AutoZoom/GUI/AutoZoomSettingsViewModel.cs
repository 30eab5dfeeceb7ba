/*
 * Exposes auto-zoom settings to a WPF view through bindable properties and keeps them in step with
 * two interactive size setters, one for the largest object size and one for the smallest. Each
 * size property writes the settings and then pushes the value to its setter. Each setter reports
 * edits back through SizeSettingsChange, which updates the matching property. A 0.01 tolerance
 * ends the round trip so the two sides do not keep updating each other.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using GUISDK.Plugins.InteractiveSizeSetter;

namespace AutoZoom.GUI
{
    [Serializable]
    public class AutoZoomSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The empty default handler lets NotifyPropertyChanged raise the event without a null
        /// check, even when no view has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate {  };

        readonly AutoZoomSettings _settings;

        readonly InteractiveSizeSetterViewModel _maximalSizeVM;
        readonly InteractiveSizeSetterViewModel _minimalSizeVM;

        public AutoZoomSettingsViewModel(Visual owner, Guid channelID, AutoZoomSettings settings)
        {
            // Edits go to this new instance built from the passed settings, and that instance is
            // what Settings returns.
            _settings = new AutoZoomSettings(settings);

            // The saved object limits seed each setter's starting size.
            var screenVideoSizeMax = new Size(_settings.MaxObjectWidth, _settings.MaxObjectHeight);
            var screenVideoSizeMin = new Size(_settings.MinObjectWidth, _settings.MinObjectHeight);

            _maximalSizeVM = new InteractiveSizeSetterViewModel(owner, screenVideoSizeMax)
            { Limitation = Limitation.MaxObject, ChannelId = channelID };
            _minimalSizeVM = new InteractiveSizeSetterViewModel(owner, screenVideoSizeMin)
            { Limitation = Limitation.MinObject, ChannelId = channelID };

            // Both setters share one handler, which tells them apart by comparing the sender.
            _maximalSizeVM.PropertyChanged += SizeSettingsChange;
            _minimalSizeVM.PropertyChanged += SizeSettingsChange;
        }

        /// <summary>
        /// Turns an edit made in a setter into the matching settings property. For example, if the
        /// maximal setter reports ObjWidth 120 while MaxObjectWidth is 100, the difference of 20 is
        /// over 0.01, so MaxObjectWidth becomes 120. If that write raises the setter's event again,
        /// the difference is 0 and nothing more happens.
        /// </summary>
        void SizeSettingsChange(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var interactiveSizeVm = sender as InteractiveSizeSetterViewModel;
            // Events from any other sender are ignored.
            if (interactiveSizeVm == null) return;

            var propertyName = propertyChangedEventArgs.PropertyName;

            if (interactiveSizeVm == _maximalSizeVM)
            {
                switch (propertyName)
                {
                    case "ObjWidth":
                        { 
                            var val = interactiveSizeVm.ObjWidth;
                            // The tolerance check keeps a value echoed back from the property
                            // setter from being written again.
                            if (Math.Abs(MaxObjectWidth - val) > 0.01)
                                MaxObjectWidth = interactiveSizeVm.ObjWidth; break;
                        }
                    case "ObjHeight":
                        {
                            var val = interactiveSizeVm.ObjHeight;
                            if (Math.Abs(MaxObjectHeight - val) > 0.01)
                                MaxObjectHeight = interactiveSizeVm.ObjHeight;
                            break;
                        }
                    // Other setter properties have no settings counterpart and are ignored.
                    default: return;
                }
            }
            else if (interactiveSizeVm == _minimalSizeVM)
            {
                switch (propertyName)
                {
                    case "ObjWidth":
                        { 
                            var val = interactiveSizeVm.ObjWidth; 
                            if (Math.Abs(MinObjectWidth - val) > 0.01)    
                                MinObjectWidth = interactiveSizeVm.ObjWidth; break;
                        }
                    case "ObjHeight":
                        {
                            var val = interactiveSizeVm.ObjHeight;
                            if (Math.Abs(MinObjectHeight - val) > 0.01)
                                MinObjectHeight = interactiveSizeVm.ObjHeight;
                            break;
                        }
                    default: return;
                }
            }
        }


        public AutoZoomSettings Settings
        {
            get { return _settings; }
        }

        public double ZoomCoefficient
        {
            get { return _settings.ZoomCoefficient; }
            set
            {
                _settings.ZoomCoefficient = value;
                NotifyPropertyChanged("ZoomCoefficient");
            }
        }

        /// <summary>
        /// Always returns Collapsed, so the merge option is never shown.
        /// </summary>
        public Visibility ShowMergeAllObjectsOption
        {
            get { return Visibility.Collapsed; }
        }

        public bool MergeAllObjects
        {
            get { return _settings.MergeAllObjects; }
            set
            {
                _settings.MergeAllObjects = value;
                NotifyPropertyChanged("MergeAllObjects");
            }
        }

        /// <summary>
        /// The zoom coefficient is shown only while objects are not merged.
        /// </summary>
        public Visibility ShowZoomCoeff
        {
            get
            {
                if (!MergeAllObjects)
                    return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }
        
        public double MaxObjectWidth
        {
            get { return _settings.MaxObjectWidth; }
            set
            {
                // The settings are written before the setter is updated, so when the setter echoes
                // the value back, the getter already returns it and the tolerance check stops the
                // loop.
                _settings.MaxObjectWidth = value;
                _maximalSizeVM.ObjWidth = MaxObjectWidth;
                NotifyPropertyChanged("MaxObjectWidth");
            }
        }

        public double MinObjectWidth
        {
            get { return _settings.MinObjectWidth; }
            set
            {
                _settings.MinObjectWidth = value;
                _minimalSizeVM.ObjWidth = MinObjectWidth;
                NotifyPropertyChanged("MinObjectWidth");
            }
        }

        public double MaxObjectHeight
        {
            get { return _settings.MaxObjectHeight; }
            set
            {
                _settings.MaxObjectHeight = value;
                _maximalSizeVM.ObjHeight = MaxObjectHeight;
                NotifyPropertyChanged("MaxObjectHeight");
            }
        }

        public double MinObjectHeight
        {
            get { return _settings.MinObjectHeight; }
            set
            {
                _settings.MinObjectHeight = value;
                _minimalSizeVM.ObjHeight = MinObjectHeight;
                NotifyPropertyChanged("MinObjectHeight");
            }
        }

        public InteractiveSizeSetterViewModel MaximalSizeViewModel
        {
            get { return _maximalSizeVM; }
        }

        public InteractiveSizeSetterViewModel MinimalSizeViewModel
        {
            get { return _minimalSizeVM; }
        }

        /// <summary>
        /// Raises PropertyChanged with the name passed in, so that name must match the bound
        /// property's name exactly.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
