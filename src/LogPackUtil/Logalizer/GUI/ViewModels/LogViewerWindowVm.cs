/*
 * Drives the main log viewer window. The open commands find app log descriptions in the local
 * folder or a user-chosen folder, let the user pick one when needed, and set the shared date
 * filter from that app's log folders. The download command then parses the chosen logs
 * asynchronously within that date range, reports progress, and hands the result to the
 * general-info and graph view models. Busy flags, the progress bar mode and the status string
 * change along the way, and failures end as a status message rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using RelayCommand = GUISDK.Controls.RelayCommand;
using GUISDK.Helpers;
using LogPackUtil.Logalizer.Common;
using LogPackUtil.Logalizer.Common.Logging;
using LogPackUtil.Logalizer.GUI.FilterViewModels;
using LogPackUtil.Logalizer.GUI.Views;
using LogPackUtil.Logalizer.Parsers;
using LogViewerWindowVmStrings = Localization.Strings.LogPackUtil.LogViewerWindowVm;

namespace LogPackUtil.Logalizer.GUI.ViewModels
{
    using Logger = LogPackUtil.Logalizer.Common.Logging.Logger;

    /// <summary>
    /// Provides data bindings for app's main window.
    /// </summary>
    internal class LogViewerWindowVm : BaseViewModel
    {
        /// <summary>
        /// Supplies the owner window for the app-choice dialog.
        /// </summary>
        private readonly ParentWindowResolver _parentWindowResolver;
        /// <summary>
        /// Used here only to show the folder picker.
        /// </summary>
        private readonly MessageBoxService _messageBoxService;
        private readonly AppLogFinder _appLogFinder = new AppLogFinder();
        private readonly AnalyzeRoutine _analyzeRoutine = new AnalyzeRoutine();
        /// <summary>
        /// Replaced at the start of every parse, so a cancel requested for one run does not carry
        /// over to the next.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Set by the open commands and checked by DownloadApps before parsing starts.
        /// </summary>
        private AppLogsDescription _currentAppLogsDescription;
        /// <summary>
        /// Holds whatever the last parse returned, even when it turned out to contain no logs.
        /// </summary>
        private AppLogsStorage _appLogsStorage;

        public LogViewerWindowVm(ParentWindowResolver parentWindowResolver, MessageBoxService messageBoxService)
        {
            _parentWindowResolver = parentWindowResolver;
            _messageBoxService = messageBoxService;

            IsParseRunning = false;
            IsNotAnalyzedLogsYet = true;
            IsLogsSelected = false;
            // One DateTimeFilterVm instance is created and handed to both child view models, so
            // the range set by the open commands is on the same object they receive.
            DateTimeFilterVm = new DateTimeFilterVm();
            GeneralInfoVm = new GeneralInfoVm(DateTimeFilterVm);
            GraphViewModel = new GraphVm(DateTimeFilterVm);
        }

        public ObservableCollection<AppLogsDescription> AppsInCurrentFolder
        {
            get { return NotifyPropertyGet(() => AppsInCurrentFolder); }
            set { NotifyPropertySet(() => AppsInCurrentFolder, value); }
        }

        public AppLogsDescription SelectedApp
        {
            get { return NotifyPropertyGet(() => SelectedApp); }
            set { NotifyPropertySet(() => SelectedApp, value); }
        }

        public string StatusString
        {
            get { return NotifyPropertyGet(() => StatusString); }
            set { NotifyPropertySet(() => StatusString, value); }
        }

        public int ProgressValue
        {
            get { return NotifyPropertyGet(() => ProgressValue); }
            set
            {
                NotifyPropertySet(() => ProgressValue, value);
                // A value of 0 means no progress has been reported, so the bar runs indeterminate;
                // any other value turns the indeterminate mode off.
                IsIndetermProgressBar = ProgressValue == 0;
            }
        }

        public bool IsIndetermProgressBar
        {
            get { return NotifyPropertyGet(() => IsIndetermProgressBar); }
            set { NotifyPropertySet(() => IsIndetermProgressBar, value); }
        }

        public bool IsParseRunning
        {
            get { return NotifyPropertyGet(() => IsParseRunning); }
            set { NotifyPropertySet(() => IsParseRunning, value); }
        }

        public GeneralInfoVm GeneralInfoVm
        {
            get { return NotifyPropertyGet(() => GeneralInfoVm); }
            set { NotifyPropertySet(() => GeneralInfoVm, value); }
        }

        public GraphVm GraphViewModel
        {
            get { return NotifyPropertyGet(() => GraphViewModel); }
            set { NotifyPropertySet(() => GraphViewModel, value); }
        }

        public bool IsNotAnalyzedLogsYet
        {
            get { return NotifyPropertyGet(() => IsNotAnalyzedLogsYet); }
            set { NotifyPropertySet(() => IsNotAnalyzedLogsYet, value); }
        }

        public bool IsLogsSelected
        {
            get { return NotifyPropertyGet(() => IsLogsSelected); }
            set { NotifyPropertySet(() => IsLogsSelected, value); }
        }

        public DateTimeFilterVm DateTimeFilterVm
        {
            get { return NotifyPropertyGet(() => DateTimeFilterVm); }
            set { NotifyPropertySet(() => DateTimeFilterVm, value); }
        }

        #region Commands

        /// <summary>
        /// Days back from now used as the range start when the selected app has no log folders.
        /// </summary>
        private const int DefaultDateTimeInterval = 3;

        private ICommand _openAppsFromLocalFolderCommand;
        /// <summary>
        /// Each command is created on first read and then reused.
        /// </summary>
        public ICommand OpenAppsFromLocalFolderCommand
            => _openAppsFromLocalFolderCommand ?? (_openAppsFromLocalFolderCommand = new RelayCommand(OpenAppsFromLocalFolder));

        private ICommand _openAppsFromSelectedFolderCommand;
        public ICommand OpenAppsFromSelectedFolderCommand
            => _openAppsFromSelectedFolderCommand ?? (_openAppsFromSelectedFolderCommand = new RelayCommand(OpenAppsFromSelectedFolder));

        private ICommand _closeErrorLogCommand;
        public ICommand CloseErrorLogCommand
            => _closeErrorLogCommand ?? (_closeErrorLogCommand = new RelayCommand(ResetStatusString));

        private ICommand _cancelParseDataCommand;
        public ICommand CancelParseDataCommand
            => _cancelParseDataCommand ?? (_cancelParseDataCommand = new RelayCommand(CancelParseData));

        private ICommand _downloadAppsCommand;
        public ICommand DownloadAppsCommand
            => _downloadAppsCommand ?? (_downloadAppsCommand = new RelayCommand(DownloadApps));

        #endregion Commands

        private void OpenAppsFromLocalFolder(object obj)
        {
            try
            {
                // The choice dialog is shown even when only one description is found, unlike the
                // selected-folder path.
                var localAppsLogsDescriptions = _appLogFinder.GetLocalAppsLogsDescriptions();
                // SelectApp throws OperationCanceledException when the user backs out; because
                // nothing is assigned before it returns, the list and the selection then stay as
                // they were.
                var appLogsDescription = SelectApp(localAppsLogsDescriptions);
                // With null folders the date range keeps its previous values.
                if (appLogsDescription.Folders != null)
                {
                    SetDateTime(appLogsDescription.Folders);
                }
                
                AppsInCurrentFolder = new ObservableCollection<AppLogsDescription>(localAppsLogsDescriptions);
                SelectedApp = appLogsDescription;
                
                _currentAppLogsDescription = appLogsDescription;
                IsLogsSelected = true;
            }
            catch (OperationCanceledException)
            {
                //ignored
            }
            catch (GardalorException e)
            {
                // A GardalorException carries a message for display; any other exception gets a
                // generic message and is logged.
                ShowStatusString(e.Message);
            }
            catch (Exception e)
            {
                ShowStatusString(LogViewerWindowVmStrings.UnknownError);
                Logger.Exception(e, "Error occurred while selecting folder for parsing.");
            }
        }

        private void SetDateTime(ICollection<string> folders)
        {
            if (folders.Count == 0)
            {
                // Example: with no folders, the range becomes the last three days ending now.
                DateTimeFilterVm.StartDateTime = DateTime.Now - TimeSpan.FromDays(DefaultDateTimeInterval);
                DateTimeFilterVm.EndDateTime = DateTime.Now;
                return;
            }

            // Otherwise the range spans the first to the last record found in the folders.
            DateTimeFilterVm.EndDateTime = ParseHelper.GetLastRecordDateTime(folders);
            DateTimeFilterVm.StartDateTime = ParseHelper.GetFirstRecordDateTime(folders);
        }

        private void OpenAppsFromSelectedFolder(object obj)
        {
            try
            {
                // A dismissed folder dialog ends the command with no change.
                if (!_messageBoxService.OpenFolderDialog(out string folderPath))
                {
                    return;
                }

                var appLogsDescriptions = _appLogFinder.GetAppTypesFromFolder(folderPath);
                
                // The list is replaced before any choice is made, so a cancelled choice below
                // leaves the new list shown with the old selection.
                AppsInCurrentFolder = new ObservableCollection<AppLogsDescription>(appLogsDescriptions);
                if (!appLogsDescriptions.Any())
                {
                    // With no recognised app, the chosen folder is wrapped in a new description
                    // and becomes the selection.
                    var appLogsDescription = new AppLogsDescription(new List<string> { folderPath });
                    SelectedApp = appLogsDescription;
                }
                else
                {
                    // A single description is taken without asking; several open the choice
                    // dialog.
                    var appLogsDescription = appLogsDescriptions.Count == 1 ? appLogsDescriptions.First() : SelectApp(appLogsDescriptions);
                    SelectedApp = appLogsDescription;
                }

                _currentAppLogsDescription = SelectedApp;

                SetDateTime(SelectedApp.Folders);
                
                IsLogsSelected = true;
            }
            catch (OperationCanceledException)
            {
                //ignored
            }
            catch (Exception e)
            {
                // Every other failure shows the same message and is
                // logged.
                ShowStatusString(LogViewerWindowVmStrings.ErrorWhileFindingLogs);
                Logger.Exception(e, "Error occurred while selecting folder for parsing.");
            }
        }

        /// <summary>
        /// Allows the user to select an appropriate application for loading the log from the ones suggested.
        /// </summary>
        /// <param name="apps">The appropriate application to load.</param>
        /// <returns>Selected log.</returns>
        private AppLogsDescription SelectApp(IEnumerable<AppLogsDescription> apps)
        {
            var parentWindow = _parentWindowResolver.ResolveParentWindow();
            
            var choiceAppsWindow = new ChoiceAppsWindow(apps)
            {
                Owner = parentWindow
            };
            var showChoiceWindow = choiceAppsWindow.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit false counts as a cancel, and a
            // null result falls through to the checked-item test.
            if (showChoiceWindow.HasValue && showChoiceWindow.Value == false)
            {
                throw new OperationCanceledException();
            }

            var selectedApp = choiceAppsWindow.AppInfos.FirstOrDefault(appInfo => appInfo.IsChecked);

            // Closing the dialog with nothing checked is treated as a cancel too; when several are
            // checked, the first one wins.
            if (selectedApp == null)
            {
                throw new OperationCanceledException();
            }

            return selectedApp.AppLogsDescription;
        }

        /// <summary>
        /// Being async void, it cannot pass failures to a caller; the catch blocks below turn each
        /// one into a status message, and finally resets the progress state whatever the outcome.
        /// </summary>
        private async void ParseDataFromFolders(AppLogsDescription appLogsDescription)
        {
            BeginParsing();

            try
            {
                // Progress<T> posts reports to the synchronization context captured when it is
                // built, so ProgressValue is set on the thread that started the parse.
                IProgress<int> progress = new Progress<int>(percent => { ProgressValue = percent; });

                _appLogsStorage = await _analyzeRoutine.ParseDataAsync(appLogsDescription, _cancellationTokenSource.Token, progress,
                    DateTimeFilterVm.StartDateTime, DateTimeFilterVm.EndDateTime);
                // An empty result is turned into a GardalorException so that it reaches the
                // handler below, which shows its message.
                if (!_appLogsStorage.IsLogsExists())
                {
                    throw new GardalorException(LogViewerWindowVmStrings.LogsNotFound);
                }

                // Parsing is done; the flags are reset and then set busy again for the analysis
                // phase.
                ResetProgressBarValue();

                BeginAnalyze();

                GeneralInfoVm.AnalyzeProblems(_appLogsStorage);
                GraphViewModel.SetAppLogsStorage(_appLogsStorage);

                ResetProgressBarValue();

                // Clears the parsing status that BeginParsing set.
                ResetStatusString(null);
            }
            catch (OperationCanceledException)
            {
                // Reached when cancellation surfaces from the parse, for example after
                // CancelParseData.
                ShowStatusString(LogViewerWindowVmStrings.ParsingCanceled);
            }
            catch (GardalorException e)
            {
                ShowStatusString(e.Message);
            }
            catch (Exception e)
            {
                ShowStatusString(LogViewerWindowVmStrings.ErrorWhileParsingLogs);
                Logger.Exception(e, "Error occurred while parsing logs.");
            }
            finally
            {
                // Runs on success too, so after any outcome the busy flag is off and the progress
                // value is back at 0.
                ResetProgressBarValue();
            }
        }

        private void DownloadApps(object obj)
        {
            // Checks the description from the last open command, then parses whatever SelectedApp
            // holds now, which may differ if the user has changed the selection since.
            if (String.IsNullOrEmpty(_currentAppLogsDescription.AppLogsFolderName))
            {
                return;
            }

            _currentAppLogsDescription = SelectedApp;

            ParseDataFromFolders(SelectedApp);
        }

        private void ShowStatusString(string error)
        {
            StatusString = error;
        }

        private void ResetStatusString(object obj)
        {
            // Takes an object parameter so it can also serve as the close-error command.
            StatusString = String.Empty;
        }

        private void CancelParseData(object obj)
        {
            // Only signals the current token; the running parse ends through its cancellation
            // handler if it observes the token.
            _cancellationTokenSource.Cancel();
            IsIndetermProgressBar = true;
        }

        private void BeginParsing()
        {
            // A fresh source is needed because a source stays cancelled once cancelled, which
            // would carry into this run.
            _cancellationTokenSource = new CancellationTokenSource();
            IsParseRunning = true;
            // Once any parse starts, this flag stays false for the rest of the window's life.
            IsNotAnalyzedLogsYet = false;
            IsIndetermProgressBar = true;
            ShowStatusString(LogViewerWindowVmStrings.Parsinglogs);
        }

        private void BeginAnalyze()
        {
            IsParseRunning = true;
            IsIndetermProgressBar = true;
        }

        private void ResetProgressBarValue()
        {
            // Setting 0 already makes the bar indeterminate through the setter; the explicit
            // assignment below keeps it so either way.
            ProgressValue = 0;
            IsParseRunning = false;
            IsIndetermProgressBar = true;
        }
    }
}
