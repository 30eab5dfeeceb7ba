using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using AutoVPRSPlugin.Database;
using PlateRecognition.Client.Common;
using AutoVPRSPlugin;
using Localization.Strings;
using static Localization.Strings.AutoVPRSPlugin;
using Gardalor.GUI;
using GUISDK.Controls;
using Gardalor.Archiving;
using PlateRecognition.Common;

namespace PlateRecognition.Client.FileWindow.Export;

/// <summary>
/// Окно представления экспорта данных
/// </summary>
public partial class ExportView : UserControl
{
    public ExportView()
    {
        InitializeComponent();
    }
}

/// <summary>
/// Модель представления экспорта данных
/// </summary>
internal class ExportViewModel : INotifyPropertyChanged
{
    public ExportViewModel()
    {
        // Hidden keeps the panel's layout space, unlike Collapsed.
        ExportIsClosed = Visibility.Hidden;
        SelectStopOrExitOption = ExportControlMain.CloseButton;
        // The backing field starts false, so this assignment passes the equality guard and is
        // forwarded to the model. The field initializer has already created _model when the
        // constructor body runs.
        UseQueryParams = true;
        _startExportCommand = new RelayCommand(StartExport, _ => true);
        _finishExportCommand = new RelayCommand(FinishExport, _ => true);
        _showPresetsCommand = new RelayCommand(ShowPresets, _ => true);
    }
    private readonly ExportModel _model = new();

    #region Properties
    public event EventHandler? EndExport;

    /// <summary>
    /// Фильтр в котором настраивается экспорт
    /// </summary>
    public DbFilter CurFilter
    {
        get => _curFilter;
        set
        {
            if (_curFilter == value) return;
            _curFilter = value;
            if (_model != null) _model.CurFilter = value;
            OnPropertyChanged(nameof(CurFilter));
        }
    }

    /// <summary>
    /// Экспорт закончен - в результате становится видна кнопка Закрыть
    /// </summary>
    public bool ExportIsFinished
    {
        get => _exportIsFinished;
        set
        {
            if (_exportIsFinished == value) return;
            _exportIsFinished = value;
            OnPropertyChanged(nameof(ExportIsFinished));
        }
    }

    /// <summary>
    /// Текст статуса экспорта
    /// </summary>
    public string ExportStatus
    {
        get => _exportStatus;
        set
        {
            if (_exportStatus == value) return;
            _exportStatus = value;
            OnPropertyChanged(nameof(ExportStatus));
        }
    }

    /// <summary>
    /// Процент прогресса экспорта
    /// </summary>
    public double ProgressPercentValue
    {
        get => _progressPercentValue;
        set
        {
            // Changes of 0.001 or less are dropped without notifying, so 50.0 followed by 50.0005
            // keeps showing 50.0. NaN also fails the comparison and is ignored.
            if (!(Math.Abs(_progressPercentValue - value) > 0.001)) return;
            _progressPercentValue = value;
            OnPropertyChanged(nameof(ProgressPercentValue));
        }
    }

    /// <summary>
    /// Текст в гиперссылке остановки/закрытия экспорта
    /// </summary>
    public string SelectStopOrExitOption
    {
        get => _selectStopOrExitOption;
        set
        {
            if (_selectStopOrExitOption == value) return;
            _selectStopOrExitOption = value;
            OnPropertyChanged(nameof(SelectStopOrExitOption));
        }
    }

    /// <summary>
    /// Флаг видимости параметров экспорта
    /// </summary>
    public Visibility ExportIsClosed
    {
        get => _exportIsClosed;
        set
        {
            if (_exportIsClosed == value) return;
            _exportIsClosed = value;
            OnPropertyChanged(nameof(ExportIsClosed));
        }
    }

    /// <summary>
    /// Флаг строгого соответствия параметров запроса данных к архиву при экспорте 
    /// </summary>
    public bool UseQueryParams
    {
        get => _useQueryParams;
        set
        {
            if (_useQueryParams == value) return;
            _useQueryParams = value;
            if (_model != null) _model.UseQueryParams = value;
            OnPropertyChanged(nameof(UseQueryParams));
        }
    }

    /// <summary>
    /// Флаг открытия файла после экспорта
    /// </summary>
    public bool OpenFileAfter
    {
        get => _openFileAfter;
        set
        {
            if (_openFileAfter == value) return;
            _openFileAfter = value;
            if (_model != null) _model.OpenFileAfter = value;
            OnPropertyChanged(nameof(OpenFileAfter));
        }
    }

    /// <summary>
    /// Команда начала экспорта
    /// </summary>
    public ICommand StartExportCommand => _startExportCommand;

    /// <summary>
    /// Команда закрытия параметров экспорта
    /// </summary>
    public ICommand FinishExportCommand => _finishExportCommand;

    /// <summary>
    /// Команда вызова админ пресетов
    /// </summary>
    public ICommand ShowPresetsCommand => _showPresetsCommand;
    #endregion



    #region Commands
    private readonly ICommand _startExportCommand;
    private readonly ICommand _finishExportCommand;
    private readonly ICommand _showPresetsCommand;
    #endregion

    #region Fields
    private bool _openFileAfter;
    private bool _useQueryParams;
    private Visibility _exportIsClosed;
    private string _selectStopOrExitOption;
    private double _progressPercentValue;
    private string _exportStatus;
    private bool _exportIsFinished;
    private DbFilter _curFilter;
    private bool _modelEventsAttached;
    #endregion

    #region Methods

    /// <summary>
    /// Откытие параметров экспорта
    /// </summary>
    public void OpenExport(List<UIElement> parent, RawQueryOptions options, Dictionary<Guid, string> channelsMap, DbFilter curFilter, List<LvMetaInfoEventRecord> lvEvents)
    {
        try
        {
            // This works on a deep copy, so edits made in the export panel do not change the
            // caller's filter. The setter also passes the copy to the model.
            CurFilter = (DbFilter)FaceVACSPlugin.Common.GetObjectDeepCopy(curFilter);
            // This starts in the finished state so the Close option is shown before any export
            // runs.
            ExportIsFinished = true;
            SelectStopOrExitOption = ExportControlMain.CloseButton;
            ExportIsClosed = Visibility.Visible;
            _model.SetOptions(parent, channelsMap, lvEvents, options);
            // The handlers are attached to the model's events on the first call only, so one model
            // event updates these properties once.
            if (!_modelEventsAttached)
            {
                _modelEventsAttached = true;
                _model.ExportIsFinished += (b) => { ExportIsFinished = b; };
                _model.SelectStopOrExitOption += (s) => { SelectStopOrExitOption = s; };
                _model.ExportIsClosed += (visibility) => { ExportIsClosed = visibility; };
                _model.ChangeExportStatus += (s) => { ExportStatus = s; };
                _model.ChangeProgressPercentValue += (d) => { ProgressPercentValue = d; };
            }
            // Disabling and dimming the parent controls comes last. If an earlier step throws, the
            // panel may already be visible while the parents stay enabled.
            foreach (UIElement element in parent)
            {
                element.IsEnabled = false;
                element.Opacity = 0.5;
            }
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogError("fef4tgf54t65yh6hgbgbfd" + ex);
        }
    }

    /// <summary>
    /// Открытие пресетов
    /// </summary>
    private void ShowPresets(object obj)
    {
        var curFilter = CurFilter;
        // The command parameter must be an object array: the sender at index 0 and the hosting
        // UserControl at index 1. The chosen preset sets the times on the filter object itself,
        // which CurFilter and the model share; the reference is not replaced.
        Presets.Presets_Click(((object[])obj)[0], new RoutedEventArgs(), ref curFilter, (UserControl)((object[])obj)[1]);
    }

    /// <summary>
    /// Окончание экспорта
    /// </summary>
    private void FinishExport(object obj)
    {
        // The model is finished before EndExport is raised. Subscribers receive null for both
        // sender and arguments.
        _model.FinishExport();
        EndExport?.Invoke(null, null);
    }

    /// <summary>
    /// Был нажат старт экспорта
    /// </summary>
    private void StartExport(object obj)
    {
        try
        {
            var dialog = new SaveFileDialog
            {
                CheckPathExists = true,
                OverwritePrompt = true,
                Title = ExportControlMain.BStartExport,
                FileName = ExportControlMain.Sheet + "_" + DateTime.UtcNow.ToString("dd-MM-yy_HH-mm-ss"),
                Filter = ExportControlMain.ExportType
            };
            var result = dialog.ShowDialog();
            // A cancelled or dismissed dialog returns here and leaves the model and status
            // untouched.
            if (result != true)
            {
                return;
            }
            // FilterIndex is the 1-based position of the chosen entry in Filter, and the model
            // uses it to pick the export format.
            _model.StartExport(dialog.FileName, dialog.FilterIndex);
        }
        catch (Exception ex)
        {
            // The status text is set before logging, so the user sees the error even if logging
            // fails.
            ExportStatus = ExportControlMain.ErrorMsg;
            PlateRecognitionCommon.Logger.LogException(ex, "frfrqe[;[;[pl[ ");
        }
    }
    #endregion

    #region OnProperties

    /// <summary>
    /// Уведомление об изменении свойства <see cref="INotifyPropertyChanged"/>
    /// </summary>
    /// <param name="propertyName">Имя свойства</param>
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    /// <summary>
    /// Событие изменения свойства <see cref="INotifyPropertyChanged"/>
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
