/*
 * Settings dialog content that exposes the visualizer options as dependency properties for XAML
 * binding. The constructor copies a CarVisualizerParams into these properties, inverting
 * DisableAutoSelectNewRecord and reducing ViewMode to a show/hide flag. It also fills the list of
 * additional-info choices. SaveCommand raises SettingsApplied and then closes the enclosing styled
 * window; ExitCommand closes the window without raising it. Nothing here writes the edited values
 * back into the params object.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Visualizing
{
    internal partial class CarViewerSettings : UserControl
    {
        /// <summary>
        /// Seeded from IsShowBarrier.
        /// </summary>
        public static readonly DependencyProperty ShowBarriersProperty =
            DependencyProperty.Register("ShowBarriers", typeof(bool), typeof(CarViewerSettings), new PropertyMetadata(default(bool)));

        /// <summary>
        /// True unless ViewMode is ShowNone; which non-ShowNone mode was set is not kept in this
        /// flag.
        /// </summary>
        public static readonly DependencyProperty ShowPlatesPanelProperty =
            DependencyProperty.Register("ShowPlatesPanel", typeof(bool), typeof(CarViewerSettings), new PropertyMetadata(default(bool)));

        /// <summary>
        /// The inverse of DisableAutoSelectNewRecord, so unchecked means auto-selection is
        /// disabled.
        /// </summary>
        public static readonly DependencyProperty IsAutoSelectNewRecordProperty =
            DependencyProperty.Register("IsAutoSelectNewRecord", typeof(bool), typeof(CarViewerSettings), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Seeded directly from IsGroupIdenticalPlates.
        /// </summary>
        public static readonly DependencyProperty IsGroupIdenticalPlatesProperty =
            DependencyProperty.Register("IsGroupIdenticalPlates", typeof(bool), typeof(CarViewerSettings), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty ExitCommandProperty =
            DependencyProperty.Register("ExitCommand", typeof(ICommand), typeof(CarViewerSettings), new PropertyMetadata(null));

        public static readonly DependencyProperty SaveCommandProperty =
            DependencyProperty.Register("SaveCommand", typeof(ICommand), typeof(CarViewerSettings), new PropertyMetadata(null));

        /// <summary>
        /// Choices for the additional-info selector; the constructor fills it with four values in a
        /// fixed order.
        /// </summary>
        public static readonly DependencyProperty TypesProperty =
            DependencyProperty.Register("Types", typeof(ObservableCollection<CarPanelAdditionalInfoTypes>),
                typeof(CarViewerSettings), new PropertyMetadata(null));

        /// <summary>
        /// OwnerInfo applies only until the constructor sets the value from the params.
        /// </summary>
        public static readonly DependencyProperty SelectedItemTypesProperty =
            DependencyProperty.Register("SelectedItemTypes", typeof(CarPanelAdditionalInfoTypes),
                typeof(CarViewerSettings), new PropertyMetadata(CarPanelAdditionalInfoTypes.OwnerInfo));

        /// <summary>
        /// Comes from a constructor argument rather than from the params.
        /// </summary>
        public static readonly DependencyProperty PlateRecogEnabledProperty =
            DependencyProperty.Register("PlateRecogEnabled", typeof(bool), typeof(CarViewerSettings),
                new PropertyMetadata(default(bool)));

        /// <summary>
        /// Comes from a constructor argument rather than from the params.
        /// </summary>
        public static readonly DependencyProperty BarrierEnabledProperty =
            DependencyProperty.Register("BarrierEnabled", typeof(bool), typeof(CarViewerSettings),
                new PropertyMetadata(default(bool)));

        /// <summary>
        /// Raised only by Save, before the window closes.
        /// </summary>
        public event Action SettingsApplied;


        public bool ShowBarriers
        {
            get => (bool)GetValue(ShowBarriersProperty);
            set => SetValue(ShowBarriersProperty, value);
        }
        
        public bool ShowPlatesPanel
        {
            get => (bool)GetValue(ShowPlatesPanelProperty);
            set => SetValue(ShowPlatesPanelProperty, value);
        }

        public bool IsAutoSelectNewRecord
        {
            get => (bool)GetValue(IsAutoSelectNewRecordProperty);
            set => SetValue(IsAutoSelectNewRecordProperty, value);
        }

        public bool IsGroupIdenticalPlates
        {
            get => (bool)GetValue(IsGroupIdenticalPlatesProperty);
            set => SetValue(IsGroupIdenticalPlatesProperty, value);
        }

        public ICommand ExitCommand
        {
            get { return (ICommand)GetValue(ExitCommandProperty); }
            set { SetValue(ExitCommandProperty, value); }
        }

        public ICommand SaveCommand
        {
            get { return (ICommand)GetValue(SaveCommandProperty); }
            set { SetValue(SaveCommandProperty, value); }
        }

        public ObservableCollection<CarPanelAdditionalInfoTypes> Types
        {
            get => (ObservableCollection<CarPanelAdditionalInfoTypes>)GetValue(TypesProperty);
            set { SetValue(TypesProperty, value); }
        }

        public CarPanelAdditionalInfoTypes SelectedItemTypes
        {
            get => (CarPanelAdditionalInfoTypes)GetValue(SelectedItemTypesProperty);
            set { SetValue(SelectedItemTypesProperty, value); }
        }

        public bool PlateRecogEnabled
        {
            get => (bool)GetValue(PlateRecogEnabledProperty);
            set => SetValue(PlateRecogEnabledProperty, value);
        }

        public bool BarrierEnabled
        {
            get => (bool)GetValue(BarrierEnabledProperty);
            set => SetValue(BarrierEnabledProperty, value);
        }

        public CarViewerSettings(CarVisualizerParams carVisualizerParams, bool plateRecogEnabled, bool barrierEnabled)
        {
            // Values are assigned after InitializeComponent, so they replace any set in XAML.
            InitializeComponent();
            BarrierEnabled = barrierEnabled;
            PlateRecogEnabled = plateRecogEnabled;
            IsAutoSelectNewRecord = !carVisualizerParams.DisableAutoSelectNewRecord;
            ShowBarriers = carVisualizerParams.IsShowBarrier;
            ShowPlatesPanel = carVisualizerParams.ViewMode != CarPanelViewModes.ShowNone;
            SelectedItemTypes = carVisualizerParams.CarPanelAdditionalInfoType;
            IsGroupIdenticalPlates = carVisualizerParams.IsGroupIdenticalPlates;
            // Both commands run their method for any parameter, and the parameter is ignored.
            SaveCommand = new RelayCommand(Save);
            ExitCommand = new RelayCommand(Exit);
            Types = new ObservableCollection<CarPanelAdditionalInfoTypes>
            {
                CarPanelAdditionalInfoTypes.AdditionalInfo,
                CarPanelAdditionalInfoTypes.OwnerInfo,
                CarPanelAdditionalInfoTypes.TimeAndDirectionInfo,
                CarPanelAdditionalInfoTypes.OnlyPlate
            };
        }


        private void Exit(object o)
        {
            // Closes the nearest McStyledWindow ancestor; if the control is not hosted in one,
            // nothing happens.
            AncestorHelper.FindAncestor<McStyledWindow>(this)?.Close();
        }

        private void Save(object o)
        {
            // The event fires before closing, so handlers can still read this control's properties
            // while it is in the window.
            SettingsApplied?.Invoke();
            AncestorHelper.FindAncestor<McStyledWindow>(this)?.Close();
        }
    }
}
