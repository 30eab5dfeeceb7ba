/*
 * Exposes the analyst's per-zone settings to WPF bindings: size setters, alert mode, and alarm and
 * warning times split into minutes and seconds. Each edit goes to an AnalystSettingsViewModel2
 * together with the selected zone index, and the value the model returns is what gets stored and
 * reported. LoadSettings must run first. The handler for the model's ZoneIndexChangedEvent refills
 * the fields for the chosen zone. The bound properties keep the warning time no later than the
 * alarm time.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using GUISDK;

namespace AbandonedObjectDetection.GUI.MVVM
{
    public class AnalystSettingsViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Holds the settings and does the validation; the fields below only mirror the selected
        /// zone's values for binding.
        /// </summary>
        private readonly AnalystSettingsViewModel2 _model;
        /// <summary>
        /// Starts at 0, which matches the zone that LoadSettings reads.
        /// </summary>
        private int _selectedIndex;
        private const int SecondsMaximum = 59;
        private const int SecondsMinimum = 0;

        #endregion

        #region Constructors

        public AnalystSettingsViewModel()
        {
            this._model = new AnalystSettingsViewModel2();
            // Without this subscription, choosing another zone would leave the fields showing the
            // previous zone's values.
            this._model.ZoneIndexChangedEvent += this._model_UpdatedZoneSelection;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Needs at least one zone, because zone 0 is read directly; the fields are written without
        /// raising PropertyChanged.
        /// </summary>
        public void LoadSettings(AnalystSettings settings)
        {
            _model.LoadSettings(settings);

            // The limits are whole minutes from Hours * 60 + Minutes, so a 1:05:30 default gives
            // 65 and its seconds are dropped.
            _maxMinute = _model.GetDefaultMaxDetectionTime().Hours * 60 + _model.GetDefaultMaxDetectionTime().Minutes;
            _minMinute = _model.GetDefaultMinDetectionTime().Hours * 60 + _model.GetDefaultMinDetectionTime().Minutes;

            _minSettings = new Size(settings.ZonesWithSettings[0].ZoneSettings.MinObjectWidthKoef, settings.ZonesWithSettings[0].ZoneSettings.MinObjectHeightKoef);
            _maxSettings = new Size(settings.ZonesWithSettings[0].ZoneSettings.MaxObjectWidthKoef, settings.ZonesWithSettings[0].ZoneSettings.MaxObjectHeightKoef);
            _zoneAnalystMode = settings.ZonesWithSettings[0].ZoneSettings.ZoneAnalystMode;
            // Times are split into total minutes and seconds; for example, 0:02:45 gives minute 2
            // and second 45.
            _alarmMinute = settings.ZonesWithSettings[0].ZoneSettings.AlarmTime.Hours * 60 + settings.ZonesWithSettings[0].ZoneSettings.AlarmTime.Minutes;
            _alarmSecond = settings.ZonesWithSettings[0].ZoneSettings.AlarmTime.Seconds;
            _warningMinute = settings.ZonesWithSettings[0].ZoneSettings.WarningTime.Hours * 60 + settings.ZonesWithSettings[0].ZoneSettings.WarningTime.Minutes;
            _warningSeconds = settings.ZonesWithSettings[0].ZoneSettings.WarningTime.Seconds;
        }

        /// <summary>
        /// Copies every per-zone value from the newly selected zone and raises a change for each
        /// bound property; the mode is reported under WarningMode, the property that exposes it.
        /// </summary>
        private void _model_UpdatedZoneSelection(AodZone obj)
        {
            RaisePropertyChanged("ZonesList");

            _minSettings = new Size(obj.ZoneSettings.MinObjectWidthKoef,
                obj.ZoneSettings.MinObjectHeightKoef);
            RaisePropertyChanged("MinSetterSet");

            _maxSettings = new Size(obj.ZoneSettings.MaxObjectWidthKoef, obj.ZoneSettings.MaxObjectHeightKoef);
            RaisePropertyChanged("MaxSetterSet");

            _zoneAnalystMode = obj.ZoneSettings.ZoneAnalystMode;
            RaisePropertyChanged("WarningMode");

            _alarmMinute = obj.ZoneSettings.AlarmTime.Hours * 60 + obj.ZoneSettings.AlarmTime.Minutes;
            RaisePropertyChanged("AlarmMinute");

            _alarmSecond = obj.ZoneSettings.AlarmTime.Seconds;
            RaisePropertyChanged("AlarmSecond");

            _warningMinute = obj.ZoneSettings.WarningTime.Hours * 60 + obj.ZoneSettings.WarningTime.Minutes;
            RaisePropertyChanged("WarningMinute");

            _warningSeconds = obj.ZoneSettings.WarningTime.Seconds;
            RaisePropertyChanged("WarningSeconds");
        }

        #endregion

        #region Properties

        /// <summary>
        /// A fixed range offered to the view; the model still decides which size is kept.
        /// </summary>
        public Size MinSetterMinimum => new Size(0.03, 0.03);
        public Size MinSetterMaximum => new Size(0.9, 0.9);

        private Size _minSettings;

        public Size MinSetterSet
        {
            get { return _minSettings; }
            set
            {
                // Stores the size the model returns for the selected zone, not the raw input.
                _minSettings = ValidateMinSizeSetter(value);
                RaisePropertyChanged("MinSetterSet");
            }
        }

        public Size MaxSetterMinimum => new Size(0.03, 0.03);
        public Size MaxSetterMaximum => new Size(0.9, 0.9);

        private Size _maxSettings;

        public Size MaxSetterSet
        {
            get { return _maxSettings; }
            set
            {
                _maxSettings = ValidateMaxSizeSetter(value);
                RaisePropertyChanged("MaxSetterSet");
            }
        }

        /// <summary>
        /// The scene type lives on the model's whole settings object, so it does not depend on
        /// SelectedIndex.
        /// </summary>
        public SceneType SceneType
        {
            get { return _model._Settings.SceneType; }
            set
            {
                _model._Settings.SceneType = value;
                RaisePropertyChanged("SceneType");
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Equal values are ignored, so rebinding the same index does not notify the model
                // again.
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    this._model.ZoneIndexChanged(_selectedIndex);
                    RaisePropertyChanged("SelectedIndex");
                }
            }
        }

        public ObservableCollection<ZoneBase> ZonesList
        {
            get { return this._model.ZoneMasks; }
            set
            {
                this._model.ZoneMasks = value;
                RaisePropertyChanged("ZonesList");
            }
        }

        private ZoneAnalystMode _zoneAnalystMode;
        /// <summary>
        /// True maps to WithWarning and false to OnlyAlert; in both cases the mode is sent to the
        /// model for the selected zone.
        /// </summary>
        public bool WarningMode
        {
            get { return this._zoneAnalystMode == ZoneAnalystMode.WithWarning; }
            set
            {
                if (value)
                {
                    _zoneAnalystMode = ZoneAnalystMode.WithWarning;
                    SetZoneAnalystMode();
                }
                else
                {
                    _zoneAnalystMode = ZoneAnalystMode.OnlyAlert;
                    SetZoneAnalystMode();
                }

                RaisePropertyChanged("WarningMode");
            }
        }

        private int _alarmMinute;
        public int AlarmMinute
        {
            get { return this._alarmMinute; }
            set
            {
                // TimeSpan normalizes the parts and the model validates the result, which is then
                // split back into total minutes and seconds: minute 61 with second 30 becomes
                // 1:01:30, stored as 61 and 30 if the model keeps it.
                var time = ValidateAlarmTime(new TimeSpan(0, value, this._alarmSecond));
                _alarmMinute = time.Hours * 60 + time.Minutes;
                _alarmSecond = time.Seconds;

                // The alarm time is the warning's upper bound and the warning time is the alarm's
                // lower bound, so every bound property is raised along with the value.
                RaisePropertyChanged("AlarmMinute");
                RaisePropertyChanged("AlarmSecond");
                RaisePropertyChanged("WarningMaxSeconds");
                RaisePropertyChanged("WarningMaxMinute");
                RaisePropertyChanged("AlarmMinSecond");
                RaisePropertyChanged("AlarmMinMinute");
            }
        }

        private int _alarmSecond;
        public int AlarmSecond
        {
            get { return this._alarmSecond; }
            set
            {
                // Seconds past 59 carry into the minutes through TimeSpan: minute 2 with second 75
                // gives 0:03:15, stored as 3 and 15 unless the model changes it.
                var time = ValidateAlarmTime(new TimeSpan(0, this._alarmMinute, value));
                _alarmSecond = time.Seconds;
                _alarmMinute = time.Hours * 60 + time.Minutes;

                RaisePropertyChanged("AlarmSecond");
                RaisePropertyChanged("AlarmMinute");
                RaisePropertyChanged("WarningMaxSeconds");
                RaisePropertyChanged("WarningMaxMinute");
                RaisePropertyChanged("AlarmMinSecond");
                RaisePropertyChanged("AlarmMinMinute");
            }
        }


        private int _warningMinute;
        public int WarningMinute
        {
            get { return this._warningMinute; }
            set
            {
                // Same split as AlarmMinute, validated by the model's warning rules for the
                // selected zone.
                var time = ValidateWarningTime(new TimeSpan(0, value, this._warningSeconds));
                _warningMinute = time.Hours * 60 + time.Minutes;
                _warningSeconds = time.Seconds;

                RaisePropertyChanged("WarningMinute");
                RaisePropertyChanged("WarningSeconds");
                RaisePropertyChanged("WarningMaxSeconds");
                RaisePropertyChanged("WarningMaxMinute");
                RaisePropertyChanged("AlarmMinSecond");
                RaisePropertyChanged("AlarmMinMinute");
            }
        }

        private int _warningSeconds;
        public int WarningSeconds
        {
            get { return this._warningSeconds; }
            set
            {
                var time = ValidateWarningTime(new TimeSpan(0, this._warningMinute, value));
                _warningSeconds = time.Seconds;
                _warningMinute = time.Hours * 60 + time.Minutes;

                RaisePropertyChanged("WarningSeconds");
                RaisePropertyChanged("WarningMinute");
                RaisePropertyChanged("WarningMaxSeconds");
                RaisePropertyChanged("WarningMaxMinute");
                RaisePropertyChanged("AlarmMinSecond");
                RaisePropertyChanged("AlarmMinMinute");
            }
        }

        /// <summary>
        /// Set only in LoadSettings and 0 until then; no change is raised for them.
        /// </summary>
        private int _maxMinute;
        private int _minMinute;

        public int MaxMinute => _maxMinute;

        public int MinMinute => _minMinute;

        public int MinSeconds => SecondsMinimum;

        public int MaxSeconds => SecondsMaximum;

        /// <summary>
        /// The alarm may not start before the warning, so its lowest minute is the warning minute.
        /// With warning 2:10 and alarm 2:05, the getter first sets WarningSeconds to 5, so reading
        /// this bound can change a stored time, call the model and raise more notifications.
        /// </summary>
        public int AlarmMinMinute
        {
            get
            {
                if (_warningMinute == _alarmMinute)
                {
                    if (_alarmSecond >= _warningSeconds)
                        return _warningMinute;
                    WarningSeconds = _alarmSecond;
                    return _warningMinute;
                }
                return _warningMinute;
            }
        }

        /// <summary>
        /// With equal minutes, the alarm seconds start at the warning seconds; otherwise any second
        /// from 0 is allowed.
        /// </summary>
        public int AlarmMinSecond
        {
            get
            {
                if (_warningMinute == _alarmMinute)
                {
                    return _warningSeconds;
                }
                return SecondsMinimum;
            }
        }

        /// <summary>
        /// Mirror of AlarmMinMinute: when the minutes are equal and the warning seconds exceed the
        /// alarm seconds, the getter raises AlarmSecond to the warning seconds before returning.
        /// </summary>
        public int WarningMaxMinute
        {
            get
            {
                if (_warningMinute == _alarmMinute)
                {
                    if (_alarmSecond >= _warningSeconds)
                        return _alarmMinute;
                    AlarmSecond = _warningSeconds;
                    return _alarmMinute;
                }
                return _alarmMinute;
            }
        }

        /// <summary>
        /// With equal minutes, the warning seconds end at the alarm seconds; otherwise they go up
        /// to 59.
        /// </summary>
        public int WarningMaxSeconds
        {
            get
            {
                if (_warningMinute == _alarmMinute)
                {
                    return _alarmSecond;
                }

                return SecondsMaximum;
            }
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Each validator passes the selected zone index, so the model checks and stores the value
        /// for that zone.
        /// </summary>
        private Size ValidateMinSizeSetter(Size setter)
        {
            return _model.SetNewMinSize(setter, SelectedIndex);
        }

        private Size ValidateMaxSizeSetter(Size setter)
        {
            return _model.SetNewMaxSize(setter, SelectedIndex);
        }

        private TimeSpan ValidateAlarmTime(TimeSpan a)
        {
            return _model.SetNewAlarmTime(a, SelectedIndex);
        }

        private TimeSpan ValidateWarningTime(TimeSpan w)
        {
            return _model.SetNewWarningTime(w, SelectedIndex);
        }

        private void SetZoneAnalystMode()
        {
            _model.SetNewMode(_zoneAnalystMode, SelectedIndex);
        }
      
        /// <summary>
        /// Returns the model's settings, which is where every property edit above was sent.
        /// </summary>
        public AnalystSettings GetSettings()
        {
            return _model.GetSettings();
        }

        /// <summary>
        /// Changes to the zone list go straight to the model; no PropertyChanged is raised here.
        /// </summary>
        public void OnAddNewZoneAction(ZoneBase newZoneBase)
        {
            _model.AddNewZone(newZoneBase);
        }

        public void RemoveZone(Guid zoneId)
        {
            _model.DeleteZone(zoneId);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name must match a property name exactly, because bindings match on the string.
        /// </summary>
        public void RaisePropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
