/*
 * Exports plate-recognition events to a CSV or XLS file and reports progress to the UI only
 * through five optional Action callbacks. Callers set CurFilter and the flags, call SetOptions,
 * then StartExport. With a time filter, StartExport builds an archive export helper: its
 * per-result callback collects rows and updates progress, and its completion callback writes the
 * file. Without a time filter, the rows already loaded in the list are converted and written at
 * once. In both cases a background thread then runs the archive query (time filter only) and
 * signals completion on the dispatcher; FinishExport stops the helper and restores the parent
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Archiving;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using PlateRecognition.Common;
using PlateRecognition.Common.Export;
using Localization;
using Strings = Localization.Strings;

namespace PlateRecognition.Client.FileWindow.Export
{
    class ExportModel
    {
        /// <summary>
        /// The callbacks are public fields, so a subscriber can replace or clear them, and each is
        /// invoked only through its null-checking On... wrapper. ExportIsFinished gets false when
        /// an export starts and true when it ends or fails.
        /// </summary>
        public Action<bool> ExportIsFinished;
        public Action<string> ChangeExportStatus;
        public Action<double> ChangeProgressPercentValue;
        public Action<string> SelectStopOrExitOption;
        /// <summary>
        /// Receives Visibility.Hidden from FinishExport once the export UI is torn down.
        /// </summary>
        public Action<Visibility> ExportIsClosed;

        /// <summary>
        /// Elements that FinishExport re-enables and makes fully opaque; null entries are skipped.
        /// </summary>
        private List<UIElement> _parent;
        /// <summary>
        /// Its keys are the channels exported when the filter lists no channels; its values are not
        /// read here.
        /// </summary>
        private Dictionary<Guid, string> _channelsMap;
        /// <summary>
        /// Rows already shown in the list, exported as they are when the filter has no time range.
        /// </summary>
        private List<LvMetaInfoEventRecord> _lvEvents;

        /// <summary>
        /// Passed to the archive helper only when UseQueryParams is true; otherwise the helper gets
        /// null.
        /// </summary>
        private RawQueryOptions _options;
        private DbFilter _curFilter;
        /// <summary>
        /// Must be set before StartExport, which reads UseTimeFilter straight away.
        /// </summary>
        public DbFilter CurFilter{set{_curFilter = value;}}

        private bool _useQueryParams;
        public bool UseQueryParams { set { _useQueryParams = value; } }

        private bool _openFileAfter;
        /// <summary>
        /// When true, the worker opens the finished file with Process.Start, which uses the shell's
        /// default handler for its type.
        /// </summary>
        public bool OpenFileAfter { set { _openFileAfter = value; } }

        private void OnExportIsFinished(bool value)
        {
            if (ExportIsFinished != null) ExportIsFinished(value);
        }

        private void OnChangeExportStatus(string value)
        {
            if (ChangeExportStatus != null) ChangeExportStatus(value);
        }
        private void OnChangeProgressPercentValue(double value)
        {
            if (ChangeProgressPercentValue != null) ChangeProgressPercentValue(value);
        }
        private void OnSelectStopOrExitOption(string value)
        {
            if (SelectStopOrExitOption != null) SelectStopOrExitOption(value);
        }
        private void OnExportIsClosed(Visibility value)
        {
            if (ExportIsClosed != null) ExportIsClosed(value);
        }

        /// <summary>
        /// Stores the references as given, so later changes the caller makes to these collections
        /// are seen by the next export.
        /// </summary>
        public void SetOptions(List<UIElement> parent, Dictionary<Guid, string> channelsMap, 
                               List<LvMetaInfoEventRecord> lvEvents, RawQueryOptions options)
        {
            _parent = parent;
            _channelsMap = channelsMap;
            _lvEvents = lvEvents;
            _options = options;
        }

        /// <summary>
        /// Created anew by each StartExport and runs ExportFunc.
        /// </summary>
        private System.Threading.Thread _exportThread;

        /// <summary>
        /// Assigned only on the time-filter path, by CreateExportHelper.
        /// </summary>
        private AutoVPRSExportHelper _exportHelper;

        private string _fileName;
        /// <summary>
        /// Output format selector: 1 writes CSV and any other value writes XLS.
        /// </summary>
        private int _index;
        /// <summary>
        /// The UI state is reset first (status text, 0%, not finished, button reads Cancel). On the
        /// list path the file is written synchronously here, before the worker starts, so the
        /// worker only reports completion.
        /// </summary>
        public void StartExport(string fileName, int filterIndex)
        {
            OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.Initialization);
            OnChangeProgressPercentValue(0);
            OnExportIsFinished(false);
            OnSelectStopOrExitOption(Strings.AutoVPRSPlugin.ExportControlMain.BCancel);
            _fileName = fileName;
            _index = filterIndex;

            if (_curFilter.UseTimeFilter)
                CreateExportHelper();
            else
                SaveLvRecordsToFile();

            // The stack is limited to 1024 * 200 = 204800 bytes; IsBackground stops the thread
            // from keeping the process alive on exit.
            _exportThread = new System.Threading.Thread(ExportFunc, 1024 * 200)
                                {IsBackground = true};

            _exportThread.Start();
        }

        /// <summary>
        /// Any exception from stopping the helper, including the one raised when no helper was
        /// created, is logged and not rethrown. The finally block therefore always re-enables the
        /// parents, clears the status and hides the export UI.
        /// </summary>
        public void FinishExport()
        {
            try
            {
                _exportHelper.Stop();
            }
            catch (Exception exc)
            {
                PlateRecognitionCommon.Logger.LogError("dfewrf43t3aaew" + exc);
            }
            finally
            {
                foreach (var element in _parent)
                {
                    if (element != null)
                    {
                        element.IsEnabled = true;
                        element.Opacity = 1;
                    }
                }

                OnChangeExportStatus("");
                OnChangeProgressPercentValue(0);
                OnExportIsClosed(Visibility.Hidden);
            }
        }

        /// <summary>
        /// Runs the action inline when there is no WPF application or the caller is already on the
        /// dispatcher thread. Otherwise the action is queued asynchronously, so this returns before
        /// the action runs.
        /// </summary>
        private static void BeginInvokeIfRequired(Action action)
        {
            if (Application.Current == null || System.Threading.Thread.CurrentThread == Application.Current.Dispatcher.Thread)
                action();
            else
                Application.Current.Dispatcher.BeginInvoke(action, SDKCommon.DefaultPluginDispatcherPriority);
        }

        /// <summary>
        /// Only builds the helper; no archive data is read until ExportFunc calls Export. Errors
        /// raised while the file is written are caught inside the completion callback, not by the
        /// outer catch.
        /// </summary>
        private void CreateExportHelper()
        {
            try
            {
                // The time of the first result received becomes the origin for progress; these two
                // locals are read and written only inside dispatched actions.
                DateTime? curStartTime = null;
                var firstTime = true;

                // The per-result callback may run off the UI thread, so additions and the counter
                // are locked; the completion callback writes this list.
                var resultsList = new List<AutoVPRSExportResult>();
                var loadedCnt = 0;

                var options = _useQueryParams ? _options : null;

                // An empty channel list in the filter means every channel in the map.
                var channelsUid = _curFilter.Channels.Count == 0
                                      ? new List<Guid>(_channelsMap.Keys.ToArray())
                                      : _curFilter.Channels;

                _exportHelper = new AutoVPRSExportHelper(PlateRecognitionCommon.HostToolSet.GetArchiveReader(),
                        channelsUid, _curFilter.StartTime.ToUniversalTime(), _curFilter.EndTime.ToUniversalTime(), options,
                        exportResult =>
                        {
                            lock (resultsList)
                            {
                                resultsList.Add(exportResult);
                                loadedCnt++;
                            }
                            // The queued action reads loadedCnt when it runs, so the shown count
                            // may already include later results.
                            BeginInvokeIfRequired(() =>
                            {
                                double percDone = 0;
                                try
                                {
                                    // Progress is the time elapsed since the first result over the
                                    // span from the first result to the filter end. Example: first
                                    // result at 10:00, end at 12:00, result at 11:00 gives 100 *
                                    // 3600 / 7200 = 50. The first result itself always reports 0.
                                    if (firstTime)
                                    {
                                        curStartTime = exportResult.TimeUtc;
                                        firstTime = false;
                                    }
                                    else if (curStartTime != null)
                                        percDone = (100 * (exportResult.TimeUtc - (DateTime)curStartTime).TotalSeconds /
                                                    (_curFilter.EndTime.ToUniversalTime() - (DateTime)curStartTime).TotalSeconds);
                                    OnChangeProgressPercentValue(percDone);
                                }
                                catch (Exception ex)
                                {
                                    PlateRecognitionCommon.Logger.LogException(ex, "dfifmfmfdjdfjdf");
                                }
                                // Results earlier than the first one or later than the filter end
                                // give values outside 0..100, so the displayed integer is clamped.
                                int intpercDone = (int)percDone;
                                if (intpercDone > 100)
                                    intpercDone = 100;
                                if (intpercDone < 0)
                                    intpercDone = 0;
                                OnChangeExportStatus(String.Format(Strings.AutoVPRSPlugin.ExportControlMain.GetObject + " {0} ({1}%)", loadedCnt, intpercDone));
                            });
                        }, () =>
                        {
                            // The completion callback writes all collected rows in one pass on the
                            // UI thread, then reports the total count.
                            BeginInvokeIfRequired(() =>
                            {
                                try
                                {
                                    OnChangeProgressPercentValue(100);
                                    OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.WriteOnDisk);

                                    var exportHelper = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(resultsList, false);
                                    if (_index == 1)
                                        exportHelper.ExportCsvToFile(_fileName);
                                    else
                                        exportHelper.ExportXlsToFile(_fileName);
                                    OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.Ending + " " + loadedCnt);
                                } catch (Exception ex)
                                {
                                    OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                                    PlateRecognitionCommon.Logger.LogException(ex, "fdfkmbfmkfjdufrfdj");
                                }
                            });
                        });
            }
            catch (Exception exc)
            {
                OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg );
                PlateRecognitionCommon.Logger.LogException(exc, "e4234r3eqwr54eylp[56lu ");
            }
        }

        /// <summary>
        /// Runs on the worker thread, and the helper's Export call runs here. Completion is posted
        /// with a blocking Dispatcher.Invoke, which marks the export finished, turns the button
        /// into Close and optionally opens the file. Thread abort and interrupt are swallowed
        /// silently, so a cancelled export leaves the UI cleanup to FinishExport.
        /// </summary>
        private void ExportFunc()
        {
            try
            {
                // On the list path the file is already written, so only the completion signal
                // remains.
                if (_curFilter.UseTimeFilter && _exportHelper != null)
                        _exportHelper.Export();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnExportIsFinished(true);
                    OnSelectStopOrExitOption(Strings.AutoVPRSPlugin.ExportControlMain.CloseButton);
                    if (_openFileAfter)
                        Process.Start(_fileName);
                }, SDKCommon.DefaultPluginDispatcherPriority);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (System.Threading.ThreadInterruptedException)
            {
            }
            catch (System.ComponentModel.Win32Exception winE)
            {
                // A Win32Exception can come from Process.Start when the file cannot be opened,
                // because Dispatcher.Invoke rethrows exceptions raised inside it.
                OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                PlateRecognitionCommon.Logger.LogError("et4t54ty34658" + winE);
            }
            catch (Exception exc)
            {
                PlateRecognitionCommon.Logger.LogException(exc, "fdfgfdogkgkfkfk");
                BeginInvokeIfRequired(() =>
                {
                    OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                    OnExportIsFinished(true);
                    OnSelectStopOrExitOption(Strings.AutoVPRSPlugin.ExportControlMain.CloseButton);
                });
            }
        }

        /// <summary>
        /// Maps each list row to an export result, resolving the direction text from its channel,
        /// then writes every row in one pass on the calling thread. The final status shows the
        /// number of list rows.
        /// </summary>
        private void SaveLvRecordsToFile()
        {
            try
            {
                var export = new List<AutoVPRSExportResult>();
                foreach (var res in _lvEvents)
                {
                    var direction = PlateRecognitionCommon.GetDirectionDescr(res.ChannelId, res.Direction);
                    var ex = new AutoVPRSExportResult
                        {
                            CarBrand = res.Model,
                            CarColor = res.CarColor,
                            Channels = res.ChannelName,
                            FirstName = res.FirstName,
                            Groups = res.Groups,
                            LastName = res.LastName,
                            Patronymic = res.Patronymic,
                            PlateText = res.CarPlateText,
                            PlateTextFormat = res.PlateEvent.PlateTextFormat,
                            TimeUtc = res.LocalPlateTime,
                            Direction = direction
                        };

                    export.Add(ex);
                }

                OnChangeProgressPercentValue(100);
                OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.WriteOnDisk);

                var exportHelper = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(export, false);
                if (_index == 1)
                    exportHelper.ExportCsvToFile(_fileName);
                else
                    exportHelper.ExportXlsToFile(_fileName);

                OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.Ending + " " + _lvEvents.Count);
            }
            catch (Exception exc)
            {
                OnChangeExportStatus(Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                PlateRecognitionCommon.Logger.LogException(exc, "fdfkmbfmkfjdufrfdj");
            }
        }
    }
}
