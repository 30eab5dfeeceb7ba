/*
 * Builds the settings window for one camera: it creates a view model, loads the given settings (or
 * defaults when none are passed) and ties the zone editor and two size setters to view model
 * properties through bindings made in code. Add and delete actions raised by the zone editor are
 * forwarded to the view model, while the zone list and selected index flow both ways through
 * bindings. Each size setter gets one-way bounds, a two-way chosen size and the camera id as its
 * channel. GetAnalystSettings returns the view model's settings, and Dispose releases the zone
 * editor.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using GUISDK;
using MacroscopSDK;
using AnalyseSDK.AnalyseAPI;

namespace AbandonedObjectDetection.GUI.MVVM
{
    /// <summary>
    /// Interaction logic for AnalystSettigsView.xaml
    /// </summary>
    public partial class AnalystSettingsView : Window, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Created once in the constructor and used both as the DataContext and as the explicit
        /// Source of every binding below.
        /// </summary>
        private readonly AnalystSettingsViewModel _ViewModel;
        #endregion

        #region Constructor
        public AnalystSettingsView (Guid cameraId, AnalystSettings analystSettings)
        {
            InitializeComponent ();

            this._ViewModel = new AnalystSettingsViewModel ();
            this.DataContext = _ViewModel;

            // A null argument falls back to defaults. The same newSettings seeds the editor below,
            // so the view model and the editor start from the same zones.
            var newSettings = analystSettings ?? AnalystSettings.DefaultSettings ();
            _ViewModel.LoadSettings (newSettings);

            SceneTypeComboBox.Items.Add (SceneType.Outdoor);
            SceneTypeComboBox.Items.Add (SceneType.Indoor);

            // Zones added or deleted in the editor reach the view model through these actions, not
            // through the zone list binding.
            ZoneEditor.AddNewZoneAction += (newZoneBase) => { _ViewModel.OnAddNewZoneAction (newZoneBase); };
            ZoneEditor.DeleteZoneAction += OnDeleteZone;

            var zonesBinding =
                new Binding ("ZonesList")
                    {
                        Mode = BindingMode.TwoWay,
                        Source = _ViewModel,
                    };
            ZoneEditor.SetBinding (ZoneEditorBrush.ZoneListProperty, zonesBinding);

            // The editor is seeded with only each zone's ZoneBase, in the settings' order, so
            // editor positions line up with indexes into ZonesWithSettings.
            var baseZones = new ObservableCollection<ZoneBase> ();
            foreach (var zone in newSettings.ZonesWithSettings)
            {
                baseZones.Add (zone.Base);
            }
            ZoneEditor.Initialize (cameraId, baseZones);

            var selectedIndexBinding =
                new Binding ("SelectedIndex")
                    {
                        Mode = BindingMode.TwoWay,
                        Source = _ViewModel
                    };
            ZoneEditor.SetBinding (ZoneEditorBrush.SelectedIndexProperty, selectedIndexBinding);

            // Bounds are bound OneWay, so a setter never writes its limits back. The chosen size
            // is TwoWay, so the user's change reaches the view model.
            var minSizeMinBinding =
                new Binding ("MinSetterMinimum")
                    {
                        Mode = BindingMode.OneWay,
                        Source = _ViewModel
                    };
            MinSizeSetter.SetBinding (InteractiveSizeSetter.MinSizeProperty, minSizeMinBinding);

            var minSizeMaxBinding =
                new Binding ("MinSetterMaximum")
                    {
                        Mode = BindingMode.OneWay,
                        Source = _ViewModel
                    };
            MinSizeSetter.SetBinding (InteractiveSizeSetter.MaxSizeProperty, minSizeMaxBinding);

            var minSizeSettedBinding =
                new Binding ("MinSetterSet")
                    {
                        Mode = BindingMode.TwoWay,
                        Source = _ViewModel,
                    };
            MinSizeSetter.SetBinding (InteractiveSizeSetter.SettedSizeProperty, minSizeSettedBinding);
            // Both size setters are given the same camera id as their channel.
            MinSizeSetter.ChannelId = cameraId;

            var maxSizeMinBinding =
                new Binding ("MaxSetterMinimum")
                    {
                        Mode = BindingMode.OneWay,
                        Source = _ViewModel
                    };
            MaxSizeSetter.SetBinding (InteractiveSizeSetter.MinSizeProperty, maxSizeMinBinding);

            var maxSizeMaxBinding =
                new Binding ("MaxSetterMaximum")
                    {
                        Mode = BindingMode.OneWay,
                        Source = _ViewModel
                    };
            MaxSizeSetter.SetBinding (InteractiveSizeSetter.MaxSizeProperty, maxSizeMaxBinding);

            var maxSizeSettedBinding =
                new Binding ("MaxSetterSet")
                    {
                        Mode = BindingMode.TwoWay,
                        Source = _ViewModel,
                    };
            MaxSizeSetter.SetBinding (InteractiveSizeSetter.SettedSizeProperty, maxSizeSettedBinding);

            MaxSizeSetter.ChannelId = cameraId;
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Delegates to the view model, which received newSettings in the constructor.
        /// </summary>
        public AnalystSettings GetAnalystSettings ()
        {
            return this._ViewModel.GetSettings ();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Disposes only the zone editor and does not close the window.
        /// </summary>
        public void Dispose ()
        {
            ZoneEditor.Dispose ();
        }

        /// <summary>
        /// Forwards the zone id from the editor's delete action to the view model.
        /// </summary>
        private void OnDeleteZone (Guid obj)
        {
            this._ViewModel.RemoveZone (obj);
        }

        #endregion
    }
}
