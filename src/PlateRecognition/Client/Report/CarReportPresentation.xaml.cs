/*
 * Hosts the car plate report: a scrollable list of recognized-plate records, a full-screen archive
 * preview and an export dialog. StartSearch stops any running list search on the UI dispatcher,
 * sets the sort direction, builds a fresh CarReportArchiveProvider wired to the license-error and
 * full-screen handlers, and hands it to the list. List selection changes feed the bindable
 * selection properties and `_selectedItem`, which the database commands and the preview then read.
 * When the list reports that its request has ended, the first item (or the one by index) is
 * selected before SearchFinished is raised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Controls;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using Localization.Strings;

namespace PlateRecognition.Client.Report
{
    internal partial class CarReportPresentation
	{
		/// <summary>
		/// One viewer instance is reused for every preview; only its Visibility is toggled between
		/// shows.
		/// </summary>
		private readonly ArchiveVideoViewer _archiveVideoViewer = new ArchiveVideoViewer();
		/// <summary>
		/// Created once and initialized in the constructor, then reused by every export dialog.
		/// </summary>
		private readonly CarReportExport _carReportExport = new CarReportExport();
		/// <summary>
		/// Set by SelectionChanged; null whenever the current selection is not a CarReportRecordVm.
		/// </summary>
		private CarReportRecordVm _selectedItem;
		private readonly ICarContext _carContext;
		private readonly IFullScreenController _fullScreenController;
		private readonly IPluginClientToolSet _pluginToolSet;
		/// <summary>
		/// Assigned by StartSearch only after its null check passes.
		/// </summary>
		private CarReportSearchOptions _lastQueryOptions;

		/// <summary>
		/// Raised after EndingRequest has already selected an item, so handlers see the updated
		/// selection properties.
		/// </summary>
		public event Action SearchFinished;

		/// <summary>
		/// This class only ever sets it to true, from the provider's LicenseErrorDetected handler.
		/// </summary>
		public bool IsLicenseError
		{
			get { return (bool)GetValue(IsLicenseErrorProperty); }
			set { SetValue(IsLicenseErrorProperty, value); }
		}

		public static readonly DependencyProperty IsLicenseErrorProperty =
			DependencyProperty.Register("IsLicenseError", typeof(bool), typeof(CarReportPresentation), new PropertyMetadata(false));

		/// <summary>
		/// Null when nothing is selected; otherwise whether the selected record was found in the
		/// car database.
		/// </summary>
		public bool? SelectedCarIsIdetified
		{
			get { return (bool?)GetValue(SelectedCarIsIdetifiedProperty); }
			set { SetValue(SelectedCarIsIdetifiedProperty, value); }
		}

		public static readonly DependencyProperty SelectedCarIsIdetifiedProperty =
			DependencyProperty.Register("SelectedCarIsIdetified", typeof(bool?), typeof(CarReportPresentation), new PropertyMetadata(null));

		public bool SelectedCarIsRecognized
		{
			get { return (bool)GetValue(SelectedCarIsRecognizedProperty); }
			set { SetValue(SelectedCarIsRecognizedProperty, value); }
		}

		public static readonly DependencyProperty SelectedCarIsRecognizedProperty =
			DependencyProperty.Register("SelectedCarIsRecognized", typeof(bool), typeof(CarReportPresentation), new PropertyMetadata(false));

		public bool? SelectedItemNotNull
		{
			get { return (bool?)GetValue(SelectedItemNotNullProperty); }
			set { SetValue(SelectedItemNotNullProperty, value); }
		}

		public static readonly DependencyProperty SelectedItemNotNullProperty =
			DependencyProperty.Register("SelectedItemNotNull", typeof(bool), typeof(CarReportPresentation), new PropertyMetadata(false));


		public ICommand StartExportCommand
		{
			get { return (ICommand)GetValue(StartExportCommandProperty); }
			set { SetValue(StartExportCommandProperty, value); }
		}

        public static readonly DependencyProperty StartExportCommandProperty =
			DependencyProperty.Register("StartExportCommand", typeof(ICommand), typeof(CarReportPresentation), new PropertyMetadata(null));

		public ICommand EditCarDatabaseCommand
		{
			get { return (ICommand)GetValue(EditCarDatabaseCommandProperty); }
			set { SetValue(EditCarDatabaseCommandProperty, value); }
		}

        public static readonly DependencyProperty EditCarDatabaseCommandProperty =
			DependencyProperty.Register("EditCarDatabaseCommand", typeof(ICommand), typeof(CarReportPresentation), new PropertyMetadata(null));

		public ICommand AddToCarDatabaseCommand
		{
			get { return (ICommand)GetValue(AddToCarDatabaseCommandProperty); }
			set { SetValue(AddToCarDatabaseCommandProperty, value); }
		}

		public static readonly DependencyProperty AddToCarDatabaseCommandProperty =
			DependencyProperty.Register("AddToCarDatabaseCommand", typeof(ICommand), typeof(CarReportPresentation), new PropertyMetadata(null));


		public ICommand ShowPreviewCommand
		{
			get { return (ICommand)GetValue(ShowPreviewCommandProperty); }
			set { SetValue(ShowPreviewCommandProperty, value); }
		}

		public static readonly DependencyProperty ShowPreviewCommandProperty =
			DependencyProperty.Register("ShowPreviewCommand", typeof(ICommand), typeof(CarReportPresentation), new PropertyMetadata(null));

		/// <summary>
		/// Read from the plugin tool set on every get rather than cached.
		/// </summary>
		public bool CanUseDatabase
		{
			get { return _carContext.PluginToolSet.CanUseDatabase; }
		}

		public CarReportPresentation(ICarContext carContext, IFullScreenController fullScreenController, IPluginClientToolSet pluginToolSet)
		{
			_carContext = carContext;
			_fullScreenController = fullScreenController;
			_pluginToolSet = pluginToolSet;

			// Must run before the handlers below are attached, because ScrollableListView is
			// created by the XAML.
			InitializeComponent();

			// Captured once, so both database commands keep this CanExecute result for the
			// lifetime of the control.
			var canEdit = _carContext.PluginToolSet.CanAccessEditingAnalystPluginsInClient;

			ScrollableListView.SelectionChanged += SelectionChanged;
			ScrollableListView.EndingRequest += EndingRequest;

			// Both database commands also do nothing when no record is selected.
			AddToCarDatabaseCommand = new RelayCommand(AddToCarDatabase, o => canEdit);
			EditCarDatabaseCommand = new RelayCommand(GoToCarDatabase, o => canEdit);

			ShowPreviewCommand = new RelayCommand(ShowPreviewFullScreenOnCommand);

			StartExportCommand = new RelayCommand(StartExport);

			_carReportExport.Initialize(_carContext);
		}

        private void StartExport(object o)
		{
			// The export control is shared across dialogs, so its filters are reset before each
			// showing.
			_carReportExport.ResetFilters();

			// The owner is the currently active window; the size is fixed and resizing is
			// disabled.
			var window = new McStyledWindow
			{
				Content = _carReportExport,
				Width = 520,
				Height = 685,
				Title = Localization.Strings.AutoVPRSPlugin.Reports.ExportHeader,
				Owner = AncestorHelper.FindActiveWindow(),
				ResizeMode = ResizeMode.NoResize
			};
			// Blocks until the user closes the export dialog.
			window.ShowDialog();
		}

		/// <summary>
		/// Reached both from the preview command and from the provider's NeedShowFullScreen event;
		/// it reads the selected record once and uses it for all three calls.
		/// </summary>
		private void ShowPreviewFullScreen()
		{
			var item = _selectedItem;

			_archiveVideoViewer.Visibility = Visibility.Visible;

			_archiveVideoViewer.SwitchToChannel(item.ChannelId, item.DateTime);
			// Asks the viewer to mark the plate event at the record's time once a frame arrives.
			_archiveVideoViewer.VisualizeEventAfterFrameCame(PluginDefinition.PlateEventId, item.DateTime);
			_fullScreenController.Present(_archiveVideoViewer, false, true, true);
            
			// The handler removes itself on hide, so each preview leaves exactly one subscription
			// until its full-screen view closes.
			_fullScreenController.PresentedElementHidden += FullScreenControllerOnClosed;
		}

		private void ShowPreviewFullScreenOnCommand(object o)
		{
			ShowPreviewFullScreen();
		}

		private void FullScreenControllerOnClosed()
		{
			_archiveVideoViewer.Visibility = Visibility.Hidden;
			_fullScreenController.PresentedElementHidden -= FullScreenControllerOnClosed;
		}

		private void AddToCarDatabase(object o)
		{
			if (_selectedItem == null)
				return;

			_carContext.DatabasePresenter.AddNewRecord(_selectedItem.PlateStr);
		}

		private void GoToCarDatabase(object o)
		{
			if (_selectedItem == null)
				return;

			_carContext.DatabasePresenter.UpdateRecord(_selectedItem.PlateStr);
		}

		private void EndingRequest()
		{
			// Selecting an item here runs SelectionChanged, refreshing the bound properties once
			// loading ends.
			ScrollableListView.SelectFirstItemOrByIndex();

			// Copying to a local prevents a race if the last subscriber leaves between the check
			// and the call.
			var handler = SearchFinished;
			if (handler != null)
				handler();
		}

		/// <summary>
		/// Null options are ignored and the current results stay. Dispatcher.Invoke is synchronous,
		/// so the previous search is stopped before the new provider is built, and the method may
		/// be called from a non-UI thread.
		/// </summary>
		public void StartSearch(CarReportSearchOptions queryOptions)
		{
			if (queryOptions == null)
				return;
			_lastQueryOptions = queryOptions;

			Application.Current.Dispatcher.Invoke(() =>
			{
				ScrollableListView.StopSearch();
				// Searching from the beginning gives ascending order; otherwise SortDesc is true
				// and the list is descending.
				ScrollableListView.SortDesc = !queryOptions.UnifiedLogEventsSearchParams.IsSearchFromBegin;
			});

			// A new provider per search, so the event handlers below are attached only to this
			// search's provider.
			var provider = new CarReportArchiveProvider(_carContext, _pluginToolSet);
            
			provider.LicenseErrorDetected += () => { IsLicenseError = true; };
			provider.NeedShowFullScreen += ShowPreviewFullScreen;
			provider.SetParams(queryOptions.UnifiedLogEventsSearchParams, queryOptions.RawQueryOptions);
            
			Application.Current.Dispatcher.Invoke(() =>
				ScrollableListView.StartSearch(provider));
		}

		/// <summary>
		/// A null item or any item that is not a CarReportRecordVm clears the selection state and
		/// all bound flags.
		/// </summary>
		private void SelectionChanged(IScrollableListViewItem item)
		{
			var realitem = item as CarReportRecordVm;
			if (realitem != null)
			{
				SelectedCarIsIdetified = realitem.HasInCarDatabase;
				SelectedCarIsRecognized = realitem.IsRecognized;
				SelectedItemNotNull = true;
				_selectedItem = realitem;
			}
			else
			{
				_selectedItem = null;
				SelectedCarIsIdetified = null;
				SelectedCarIsRecognized = false;
				SelectedItemNotNull = false;
			}
		}
	}

	/// <summary>
	/// Bundles the two parameter sets StartSearch passes on to the archive provider; the fields are
	/// readonly, but the list itself can still be changed.
	/// </summary>
	public class CarReportSearchOptions
	{
		public readonly List<RawQueryOptions> RawQueryOptions;
		public readonly UnifiedLogEventsSearchParams UnifiedLogEventsSearchParams;

		public CarReportSearchOptions(List<RawQueryOptions> rawQueryOptions,
			UnifiedLogEventsSearchParams unifiedLogEventsSearchParams)
		{
			RawQueryOptions = rawQueryOptions;
			UnifiedLogEventsSearchParams = unifiedLogEventsSearchParams;
		}
	}
}
