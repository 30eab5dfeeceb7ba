/*
 * Exports face events to a CSV or Excel file and reports progress to the UI through delegate
 * fields. The caller sets the filter and flags, calls SetOptions, then calls StartExport. With a
 * time filter, StartExport builds an ExportHelper that reads archive events for the chosen
 * channels and period; without one, it writes the records already listed. A background thread then
 * runs the archive read and marks completion through the WPF dispatcher, while FinishExport stops
 * the helper and re-enables the parent elements.
 */
using System;


using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Generic;
using Gardalor.GUISDK;
using Localization;


namespace FaceVACSPlugin.GUI
{
    internal class ExportModel
    {
        /// <summary>
        /// Each delegate is called through its On method only when assigned, on whatever thread
        /// that method runs.
        /// </summary>
        public Action<bool> ExportIsFinished;
        public Action<string> ChangeExportStatus;
        public Action<double> ChangeProgressPercentValue;
        public Action<string> SelectStopOrExitOption;
        public Action<Visibility> ExportIsClosed;

        /// <summary>
        /// FinishExport re-enables these elements and makes them opaque again, skipping null
        /// entries.
        /// </summary>
        private List<UIElement> _parent;
        /// <summary>
        /// Its keys become the channel list when the filter names no channels.
        /// </summary>
        private Dictionary<Guid, string> _channelsMap;
        /// <summary>
        /// Passed to the archive reader only when UseQueryParams is set; otherwise null is passed.
        /// </summary>
        private Gardalor.Archiving.RawQueryOptions _options;
        /// <summary>
        /// Supplies the rows written when the time filter is off.
        /// </summary>
        private List<ListViewRecordRT> _lvEvents;
        /// <summary>
        /// Must be set before StartExport, which reads UseTimeFilter from it straight away.
        /// </summary>
        private FaceVACSPlugin.Database.DBFilterARC _curFilter;
        private bool _useQueryParams = false;
        private bool _openFileAfter = false;

        private System.Threading.Thread _exportThread;
        private ExportHelper _exportHelper;

        private string _fileName;
        /// <summary>
        /// A value of 0 selects CSV; any other value selects Excel.
        /// </summary>
        private int _index;

        #region Public Properties
        /// <summary>
        /// These properties are write-only, and their values are read during StartExport and the
        /// export thread.
        /// </summary>
        public FaceVACSPlugin.Database.DBFilterARC CurFilter
        {
            set { _curFilter = value; }
        }

        public bool UseQueryParams
        {
            set { _useQueryParams = value; }
        }

        public bool OpenFileAfter
        {
            set { _openFileAfter = value; }
        }
        #endregion

        #region Events
        private void OnExportIsFinished(bool value)
        {
            if (ExportIsFinished != null)
                ExportIsFinished(value);
        }

        private void OnChangeExportStatus(string value)
        {
            if (ChangeExportStatus != null)
                ChangeExportStatus(value);
        }

        private void OnChangeProgressPercentValue(double value)
        {
            if (ChangeProgressPercentValue != null)
                ChangeProgressPercentValue(value);
        }

        private void OnSelectStopOrExitOption(string value)
        {
            if (SelectStopOrExitOption != null)
            {
                SelectStopOrExitOption(value);
            }
        }

        private void OnExportIsClosed(Visibility value)
        {
            if (ExportIsClosed != null)
                ExportIsClosed(value);
        }
        #endregion

        /// <summary>
        /// Keeps the given references; the lists are read later, during export.
        /// </summary>
        public void SetOptions(List<UIElement> parent, Dictionary<Guid, string> channelsMap, List<ListViewRecordRT> lvEvents, Gardalor.Archiving.RawQueryOptions options)
        {
            _parent = parent;
            _channelsMap = channelsMap;
            _lvEvents = lvEvents;
            _options = options;
        }

        //запускаем экспорт, у нас каждый раз создается новый объект ExportModel
        public void StartExport(string fileName, int filterIndex)
        {
            // Resets the status, progress and button text before any work begins.
            OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.Initialization);
            OnChangeProgressPercentValue(0);
            OnExportIsFinished(false);
            OnSelectStopOrExitOption(Localization.Strings.AutoVPRSPlugin.ExportControlMain.BCancel);
            _fileName = fileName;
            _index = filterIndex;

            // Without the time filter, the file is written here on the caller's thread before the
            // thread starts. The thread then only reports completion.
            if (_curFilter.UseTimeFilter)
            {
                CreateExportHelper();
            }
            else
            {
                SaveLvRecordsToFile();
            }
            // The thread has a 204800-byte stack and runs in the background, so it does not keep
            // the process alive.
            _exportThread = new System.Threading.Thread(ExportFunc, 204800) {IsBackground = true};
            _exportThread.Start();
        }

        /// <summary>
        /// Any exception from Stop is logged, including when no helper was created. The finally
        /// block restores the UI and hides the export view regardless.
        /// </summary>
        public void FinishExport()
        {
            try
            {
                _exportHelper.Stop();
            }
            catch (System.Exception ex)
            {
                Log.AlrLogMgr.LogError("dfewrf43t3aaew" + ex);
            }
            finally
            {
                foreach (UIElement element in _parent) 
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
        /// Runs the action at once when there is no WPF application or the caller is already on the
        /// dispatcher thread. Otherwise it queues the action without waiting.
        /// </summary>
        private static void BeginInvokeIfRequired(Action action)
        {
            if (System.Windows.Application.Current == null || System.Threading.Thread.CurrentThread == System.Windows.Application.Current.Dispatcher.Thread)
                action();
            else
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action, Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
        }

        //создаем объект, который считает данные из архива и сохраняем результаты экспорта в список resultsList 
        //И данный список будет сохранен в файл 
        private void CreateExportHelper()
        {
            try
            {
                // The per-result lambda captures these. The first result only sets the start time
                // and is not exported.
                DateTime? curStartTime = null;
                bool firstTime = true;
                curStartTime = null;
                // Shared by the per-result and completion callbacks. Adds are made under the lock.
                List<ExportResult> resultsList = new List<ExportResult>();
                var loadedCnt = 0;
                Gardalor.Archiving.RawQueryOptions options = _useQueryParams ? _options : null;
                // An empty channel list in the filter means every channel in the map.
                List<Guid> channels = _curFilter.Channels.Count == 0
                    ? new List<Guid>(_channelsMap.Keys.ToArray())
                    : _curFilter.Channels;
                _exportHelper = new ExportHelper(Common.HostToolSet.ArchiveEventsReader,
                    channels,
                    _curFilter.StartTime.ToUniversalTime(),
                    _curFilter.EndTime.ToUniversalTime(),
                    options,
                    exportResult =>
                    {
                        lock (resultsList)
                        {
                            //объект не схватывает первую запись, она используется для временных расчетов
                            if (firstTime)
                            {
                                curStartTime = exportResult.TimeUtc;
                                firstTime = false;
                            }
                            else
                            {
                                resultsList.Add(exportResult);
                                loadedCnt++;
                            }

                        }
                        BeginInvokeIfRequired(() =>
                        {
                            double percent = 0;
                            try
                            {

                                // Progress is the share of time covered from the first result to
                                // the filter end. For example, with a start of 10:00, a current
                                // result at 10:30 and an end of 11:00, it is 100*1800/3600 = 50.
                                if (curStartTime.HasValue)
                                    percent =
                                    100 *
                                    (exportResult.TimeUtc - curStartTime.Value).TotalSeconds /
                                    (_curFilter.EndTime.ToUniversalTime() - curStartTime.Value).TotalSeconds;
                                OnChangeProgressPercentValue(percent);
                            }
                            catch (Exception e)
                            {
                                FaceVACSPlugin.Log.AlrLogMgr.LogException(e, "dfifmfmfdjdfjdf");
                            }
                            // The clamp applies only to the status text; the progress bar gets the
                            // unclamped value.
                            int percentInt = (int)percent;
                            if (percentInt > 100)
                                percentInt = 100;
                            if (percentInt < 0)
                                percentInt = 0;
                            OnChangeExportStatus(string.Format(Localization.Strings.AutoVPRSPlugin.ExportControlMain.GetObject + " {0} ({1}%)", loadedCnt, percentInt));
                        });
                    },
                    () =>
                    {
                        // Writes the collected results once the reader signals completion, through
                        // the dispatcher when an application exists.
                        BeginInvokeIfRequired(() =>
                        {
                            try
                            {
                                OnChangeProgressPercentValue(100);
                                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.WriteOnDisk);
                                var helper = new ExportCsvAndXls<ExportResult>(resultsList, false);
                                if (_index == 0)
                                    helper.ExportCsvToFile(_fileName);
                                else
                                    helper.ExportXlsToFile(_fileName);
                                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.Ending + " " + loadedCnt);
                            }
                            catch (Exception e)
                            {
                                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                                FaceVACSPlugin.Log.AlrLogMgr.LogException(e, "fdfkmbfmkfjdufrfdj");
                            }
                        });
                    });
            }
            catch (System.Exception ex)
            {
                // If building the helper fails, _exportHelper stays null, so ExportFunc skips the
                // read and reports completion.
                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                Log.AlrLogMgr.LogException(ex, "e4234r3eqwr54eylp[56lu ");
            }
            
        }

        /// <summary>
        /// Runs on the export thread. It performs the archive read when a helper exists, then waits
        /// on the dispatcher to mark the export finished, switch the button to close and optionally
        /// open the file.
        /// </summary>
        private void ExportFunc()
        {
            try
            {
                //если был необходим экспорт по времени, то у нас в списке resultsList будет содержаться необходимая хроника записей 
                //в противном случае экспорт из набора, котоырй был отфильтрован на форме просто представим список resultsList в необходимом формате
                if (_curFilter.UseTimeFilter && _exportHelper != null)
                {
                    _exportHelper.Export();
                }

                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    OnExportIsFinished(true);
                    OnSelectStopOrExitOption(Localization.Strings.AutoVPRSPlugin.ExportControlMain.CloseButton);
                    if (_openFileAfter)
                    {
                        // Opens the file with its shell association. A failure surfaces as the
                        // Win32Exception caught below, because Dispatcher.Invoke rethrows it.
                        System.Diagnostics.Process.Start(_fileName);
                    }
                }), Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (System.Threading.ThreadInterruptedException)
            {
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                Log.AlrLogMgr.LogError("et4t54ty34658" + ex);
            }
            catch (Exception e)
            {
                FaceVACSPlugin.Log.AlrLogMgr.LogException(e, "fdfgfdogkgkfkfk");
                BeginInvokeIfRequired(() =>
                {
                    OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                    OnExportIsFinished(true);
                    OnSelectStopOrExitOption(Localization.Strings.AutoVPRSPlugin.ExportControlMain.CloseButton);
                });
            }
        }
        
        //сохраняем записи, если не используется фильтр по времени, просто сохраняем то, что находится в списке записей лиц
        private void SaveLvRecordsToFile()
        {
            try
            {
                var resultsList = new List<ExportResult>();
                foreach (ListViewRecordRT lvElem in _lvEvents)
                {
                    var curEv = new ExportResult()
                    {
                        Channels = lvElem.ChannelName,
                        FirstName = lvElem.FirstName,
                        Groups = lvElem.Groups,
                        LastName = lvElem.LastName,
                        Patronymic = lvElem.Patronymic,
                        TimeUtc = lvElem.TimeStamp,
                    };
                    resultsList.Add(curEv);
                }

                OnChangeProgressPercentValue(100);
                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.WriteOnDisk);
                var helper = new ExportCsvAndXls<ExportResult>(resultsList, false);
                if (_index == 0)
                    helper.ExportCsvToFile(_fileName);
                else
                    helper.ExportXlsToFile(_fileName);
                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.Ending + " " + _lvEvents.Count);
            }
            catch (Exception e)
            {
                OnChangeExportStatus(Localization.Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg);
                FaceVACSPlugin.Log.AlrLogMgr.LogException(e, "fdfkmbfmkfjdufrfdj");
            }
        }
    }

    /// <summary>
    /// Логика взаимодействия для ExportView.xaml
    /// </summary>
    public partial class ExportView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Only loads the XAML-defined content.
        /// </summary>
        public ExportView()
        {
            InitializeComponent();
        }
    }
}
