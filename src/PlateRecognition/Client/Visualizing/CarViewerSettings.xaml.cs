/*
 * Settings dialog content for the car panel. Its dependency properties mirror one
 * CarVisualizerParams object for XAML bindings, alongside the list of info-type choices and two
 * commands. The constructor copies the parameters in, inverting DisableAutoSelectNewRecord and
 * turning ViewMode into a show/hide flag. Save raises SettingsApplied and then closes the
 * enclosing McStyledWindow, while Exit closes it without the event. Neither one writes the values
 * back into the parameters object, so SettingsApplied is the only outward signal of a save.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Helpers;
using GUISDK.Controls;
using MacroscopSDK;
using DXPanel = System.Windows.Controls.DockPanel;

namespace PlateRecognition.Client.Visualizing
{
    internal partial class CarViewerSettings
    {
        #region  Fields

        /// <summary>
        /// Registered names have to match the CLR wrappers below, because XAML bindings reach these
        /// properties by name. The constructor overwrites every default.
        /// </summary>
        public static readonly DependencyProperty ShowBarriersProperty =
            DependencyProperty.Register("ShowBarriers", typeof(bool), typeof(CarViewerSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowPlatesPanelProperty =
            DependencyProperty.Register("ShowPlatesPanel", typeof(bool), typeof(CarViewerSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsAutoSelectNewRecordProperty =
            DependencyProperty.Register("IsAutoSelectNewRecord", typeof(bool), typeof(CarViewerSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsGroupIdenticalPlatesProperty =
            DependencyProperty.Register("IsGroupIdenticalPlates", typeof(bool), typeof(CarViewerSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ExitCommandProperty =
            DependencyProperty.Register("ExitCommand", typeof(ICommand), typeof(CarViewerSettings),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SaveCommandProperty =
            DependencyProperty.Register("SaveCommand", typeof(ICommand), typeof(CarViewerSettings),
                new PropertyMetadata(null));

        public static readonly DependencyProperty TypesProperty =
            DependencyProperty.Register("Types", typeof(ObservableCollection<CarPanelAdditionalInfoTypes>),
                typeof(CarViewerSettings), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemTypesProperty =
            DependencyProperty.Register("SelectedItemTypes", typeof(CarPanelAdditionalInfoTypes),
                typeof(CarViewerSettings), new PropertyMetadata(CarPanelAdditionalInfoTypes.OwnerInfo));

        /// <summary>
        /// Passed to the constructor separately from the parameters object and stored unchanged.
        /// </summary>
        public static readonly DependencyProperty BarrierEnabledProperty =
            DependencyProperty.Register("BarrierEnabled", typeof(bool), typeof(CarViewerSettings),
                new PropertyMetadata(false));

        #endregion

        #region Public Properties

        /// <summary>
        /// The wrappers only call SetValue and GetValue. Bindings and styles bypass them, so any
        /// extra logic belongs in property metadata rather than here.
        /// </summary>
        public bool ShowBarriers
        {
            set => SetValue(ShowBarriersProperty, value);
            get => (bool) GetValue(ShowBarriersProperty);
        }

        public bool ShowPlatesPanel
        {
            set => SetValue(ShowPlatesPanelProperty, value);
            get => (bool) GetValue(ShowPlatesPanelProperty);
        }

        public bool IsAutoSelectNewRecord
        {
            set => SetValue(IsAutoSelectNewRecordProperty, value);
            get => (bool) GetValue(IsAutoSelectNewRecordProperty);
        }

        public bool IsGroupIdenticalPlates
        {
            set => SetValue(IsGroupIdenticalPlatesProperty, value);
            get => (bool)GetValue(IsGroupIdenticalPlatesProperty);
        }
        public ICommand ExitCommand
        {
            set => SetValue(ExitCommandProperty, value);
            get => (ICommand)GetValue(ExitCommandProperty);
        }

        public ICommand SaveCommand
        {
            set => SetValue(SaveCommandProperty, value);
            get => (ICommand)GetValue(SaveCommandProperty);
        }

        public ObservableCollection<CarPanelAdditionalInfoTypes> Types
        {
            set => SetValue(TypesProperty, value);
            get => (ObservableCollection<CarPanelAdditionalInfoTypes>)GetValue(TypesProperty);
        }

        public CarPanelAdditionalInfoTypes SelectedItemTypes
        {
            set => SetValue(SelectedItemTypesProperty, value);
            get => (CarPanelAdditionalInfoTypes)GetValue(SelectedItemTypesProperty);
        }

        public bool BarrierEnabled
        {
            set => SetValue(BarrierEnabledProperty, value);
            get => (bool)GetValue(BarrierEnabledProperty);
        }

        /// <summary>
        /// Raised only by Save, before the window closes, so handlers can still read this control's
        /// properties.
        /// </summary>
        public event Action SettingsApplied;

        #endregion

        #region Construct/Destruct

        public CarViewerSettings(CarVisualizerParams carVisualizerParams, bool barrierEnabled)
        {
            InitializeComponent();
            BarrierEnabled = barrierEnabled;
            // Inverted: the dialog shows the positive option, while the parameters store the
            // disabling flag.
            IsAutoSelectNewRecord = !carVisualizerParams.DisableAutoSelectNewRecord;
            ShowBarriers = carVisualizerParams.IsShowBarrier;
            // Any view mode other than ShowNone counts as showing the panel; which of those modes
            // it was is not kept here.
            ShowPlatesPanel = (carVisualizerParams.ViewMode != CarPanelViewModes.ShowNone);
            SelectedItemTypes = carVisualizerParams.CarPanelAdditionalInfoType;
            IsGroupIdenticalPlates = carVisualizerParams.IsGroupIdenticalPlates;

            SaveCommand = new RelayCommand(Save);
            ExitCommand = new RelayCommand(Exit);
            // Choices for the info type. OnlyPlate is the one that hides additional info on the
            // car panel.
            Types = new ObservableCollection<CarPanelAdditionalInfoTypes>()
            {
                CarPanelAdditionalInfoTypes.AdditionalInfo,
                CarPanelAdditionalInfoTypes.OwnerInfo,
                CarPanelAdditionalInfoTypes.TimeAndDirectionInfo,
                CarPanelAdditionalInfoTypes.OnlyPlate
            };
        }

        #endregion

        #region Private methods

        private void Exit(object o)
        {
            // Finds the hosting window by walking up the element tree; outside such a window
            // nothing is closed.
            var window = AncestorHelper.FindAncestor<McStyledWindow>(this);
            window?.Close();
        }

        private void Save(object o)
        {
            // The event is raised first, then the window closes.
            this.SettingsApplied?.Invoke();
            var window = AncestorHelper.FindAncestor<McStyledWindow>(this);
            window?.Close();
        }

        #endregion
    }
}
