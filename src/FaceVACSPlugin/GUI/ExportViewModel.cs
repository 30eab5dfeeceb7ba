/*
 * Connects an export dialog's bindings to an ExportModel. OpenExport passes the filter, options,
 * channels and events to the model, resets the dialog to its idle state and disables the parent
 * elements. On its first call it also subscribes to the model's events, which write status,
 * progress, button label, visibility and the finished flag back into the bound properties. Setting
 * CurFilter, UseQueryParams or OpenFileAfter also sets the same value on the model. StartExport
 * asks for a target file and hands it to the model. FinishExport tells the model and then raises
 * EndExport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Gardalor.GUI;
using RelayCommand = GUISDK.Controls.RelayCommand;
using FaceVACSPlugin.Database;
using FaceVACSPlugin.Log;
using Localization;
using Strings = Localization.Strings;
using Microsoft.Win32;


namespace FaceVACSPlugin.GUI
{
	class ExportViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Field initializers run before the constructor body, so the model already exists when the
		/// constructor sets UseQueryParams to true, and that value is passed to it.
		/// </summary>
		private readonly ExportModel _model = new ExportModel();

		private readonly ICommand _startExportCommand;

		/// <summary>
		/// Raised by FinishExport after the model has been told, with null for both sender and
		/// arguments.
		/// </summary>
		public event EventHandler EndExport;

		private readonly ICommand _finishExportCommand;

		private readonly ICommand _showPresetsCommand;

		private DBFilterARC _curFilter;
		public DBFilterARC CurFilter
		{
			get => _curFilter;
            set
            {
                if (_curFilter != value)
                {
                    _curFilter = value;
                    if (_model != null)
                    {
                        _model.CurFilter = value;
                    }
                    OnPropertyChanged("CurFilter");
                }
            }
        }

		private bool _openFileAfter;
		private bool _useQueryParams;

		private Visibility _exportIsClosed;


		private string _selectStopOrExitOption;



		private double _progressPercentValue;


		private string _exportStatus;
		private bool _exportIsFinished;
		/// <summary>
		/// Set on the first OpenExport call and never cleared, so the lambdas below are added to
		/// the model only once for the life of this view model.
		/// </summary>
		private bool _modelEventsAttached;

		public ExportViewModel()
		{
			// Initial state: dialog hidden, button labelled as the close option, query parameters
			// switched on.
			ExportIsClosed = Visibility.Hidden;
			SelectStopOrExitOption = Strings.AutoVPRSPlugin.ExportControlMain.CloseButton;
			UseQueryParams = true;

			// Every command can always execute, so the bound buttons are never disabled through
			// CanExecute.
			_startExportCommand = new RelayCommand(StartExport, o => true);
			_finishExportCommand = new RelayCommand(FinishExport, o => true);
			_showPresetsCommand = new RelayCommand(ShowPresets, o => true);
		}

		public void OpenExport(List<UIElement> parent, Gardalor.Archiving.RawQueryOptions options, Dictionary<Guid, string> channelsMap, DBFilterARC curFilter, List<ListViewRecordRT> lvEvents)
        {
            try
            {
                // The result of GetObjectDeepCopy goes through the CurFilter setter, which also
                // hands it to the model.
                CurFilter = (DBFilterARC)Common.GetObjectDeepCopy(curFilter);

                // Each opening starts in the finished, not-running state with the close label,
                // whatever state an earlier export left.
                ExportIsFinished = true;
                SelectStopOrExitOption = Strings.AutoVPRSPlugin.ExportControlMain.CloseButton;
                ExportIsClosed = Visibility.Visible;
                _model.SetOptions(parent, channelsMap, lvEvents, options);
                // The handlers are added on the first OpenExport call only, so each model event
                // runs through one handler however often the export is opened.
                if (!_modelEventsAttached)
                {
                    _modelEventsAttached = true;
                    _model.ExportIsFinished += b => ExportIsFinished = b;
                    _model.SelectStopOrExitOption += s => SelectStopOrExitOption = s;
                    _model.ExportIsClosed += visibility => ExportIsClosed = visibility;
                    _model.ChangeExportStatus += s => ExportStatus = s;
                    _model.ChangeProgressPercentValue += d => ProgressPercentValue = d;
                }
                // Each parent element is disabled and drawn at half opacity. FinishExport in this
                // class does not restore them.
                foreach (var border in parent)
                {
                    border.IsEnabled = false;
                    border.Opacity = .5;
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so the steps that already ran before the
                // exception stay in effect.
                FaceVACSPlugin.Log.AlrLogMgr.LogError("fef4tgf54t65yh6hgbgbfd" + e);
			}
		}
		private void ShowPresets(object obj)
        {
            var curFilter = CurFilter;
            // The command parameter must be an object array holding the click sender at index 0
            // and the owning UserControl at index 1. Any other shape throws here, outside any
            // catch.
            var objs = (object[])obj;
            // The local holds the same filter object as CurFilter and the model, and the chosen
            // preset writes its times straight into that object.
            Presets.Presets_Click(objs[0], new RoutedEventArgs(), ref curFilter, (System.Windows.Controls.UserControl)objs[1]);
        }

		private void FinishExport(object obj)
		{
			// The model is finished before EndExport is raised, so handlers see the model after
			// its FinishExport has returned.
			_model.FinishExport();

			if (EndExport != null)
			{
				EndExport(null, null);
			}

		}

		private void StartExport(object obj)
		{
			try
			{
				// The suggested name is the localized sheet label, an underscore and the current
				// UTC time as day-month-two-digit-year_hour-minute-second, which keeps names
				// unique to the second.
				var saveFileDialog = new SaveFileDialog()
				{
					CheckPathExists = true,
					OverwritePrompt = true,
					Title = Strings.AutoVPRSPlugin.ExportControlMain.BStartExport,
					FileName = Strings.AutoVPRSPlugin.ExportControlMain.Sheet + "_" + DateTime.UtcNow.ToString("dd-MM-yy_HH-mm-ss"),
					Filter = Strings.AutoVPRSPlugin.ExportControlMain.ExportType
				};
				// ShowDialog returns a nullable bool. A cancelled or closed dialog gives false or
				// null, and then no export starts.
				if (saveFileDialog.ShowDialog() == true)
				{
					// FilterIndex is the one-based position of the chosen entry in the Filter
					// string, so the model can pick the output type from it.
					_model.StartExport(saveFileDialog.FileName, saveFileDialog.FilterIndex);
				}
			}
			catch (Exception e)
			{
				// Only exceptions thrown synchronously by the dialog or by the model's StartExport
				// reach this point. The user sees the generic error text and the details go to the
				// log.
				ExportStatus = Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg;
				AlrLogMgr.LogException(e, "frfrqe[;[;[pl[ ");
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public bool ExportIsFinished
		{
			get => _exportIsFinished;
            set
            {
                if (_exportIsFinished != value)
                {
                    _exportIsFinished = value;
                    OnPropertyChanged("ExportIsFinished");
                }
            }
        }

		public string ExportStatus
		{
			get => _exportStatus;
            set
            {
                if (_exportStatus != value)
                {
                    _exportStatus = value;
                    OnPropertyChanged("ExportStatus");
                }
            }
        }

		public double ProgressPercentValue
		{
			get => _progressPercentValue;
            set
            {
                // Changes of 0.001 or less are ignored. For example, going from 50.0 to 50.0005
                // raises nothing, while going to 50.01 stores the value and notifies.
                if (Math.Abs(_progressPercentValue - value) > 0.001)
                {
                    _progressPercentValue = value;
                    OnPropertyChanged("ProgressPercentValue");
                }
            }
        }

		public string SelectStopOrExitOption
		{
			get => _selectStopOrExitOption;
            set
            {
                if (_selectStopOrExitOption != value)
                {
                    _selectStopOrExitOption = value;
                    OnPropertyChanged("SelectStopOrExitOption");
                }
            }
        }

		public Visibility ExportIsClosed
		{
			get => _exportIsClosed;
            set
            {
                if (_exportIsClosed != value)
                {
                    _exportIsClosed = value;
                    OnPropertyChanged("ExportIsClosed");
                }
            }
        }

		public bool UseQueryParams
		{
			get => _useQueryParams;
            set
            {
                if (_useQueryParams != value)
                {
                    _useQueryParams = value;
                    if (_model != null)
                    {
                        _model.UseQueryParams = value;
                    }
                    OnPropertyChanged("UseQueryParams");
                }
            }
        }

		public bool OpenFileAfter
		{
			get => _openFileAfter;
            set
            {
                if (_openFileAfter != value)
                {
                    _openFileAfter = value;
                    if (_model != null)
                    {
                        _model.OpenFileAfter = value;
                    }
                    OnPropertyChanged("OpenFileAfter");
                }
            }
        }

		public ICommand StartExportCommand => _startExportCommand;

		public ICommand FinishExportCommand => _finishExportCommand;

		public ICommand ShowPresetsCommand => _showPresetsCommand;
	}
}
