/*
 * Loads the channel settings view model in the background and keeps it in step with the
 * connector's general settings. The constructor sets an initial view model and starts a load.
 * ReloadSettings snapshots the general settings, keeps the shown channel settings when connected,
 * and calls StartLoading. StartLoading cancels any earlier load and runs LoadChannelSettingsVm on
 * a task, which connects a client and builds the filter view models, falling back to the
 * constructor's factory call on error. OnLoadingCompleted swaps in the result only for the latest
 * load, disposing the old view model, and clears IsLoadingInProgress.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using MiteNo;

/// <summary>
/// Класс для работы с настройками канала.
/// </summary>
internal class ChannelSettingsLoaderViewModel: IDisposable, INotifyPropertyChanged
{
    #region поля

    private readonly RusGuardSettingsViewModel _settingsViewModel; // виртуальная модель настроек коннектора

    /// <summary>
    /// Compared with the live general settings by CanReloadSettings; each reload replaces it with a
    /// fresh copy.
    /// </summary>
    private RusGuardGeneralSettings _generalSettings; // базовые настройки, с которыми загружены настройки канала

    private ChannelSettingsViewModel _channelSettingsVm; // настройки канала

    /// <summary>
    /// Read by the background load and written by ReloadSettings, which refreshes it from the view
    /// model only while that view model is connected.
    /// </summary>
    private RusGuardChannelSettings _channelSettings; // отправная точка для настроек канала

    private readonly IMcLogger _logger; // для записи в лог

    private bool _isLoadingInProgress;

    /// <summary>
    /// Belongs to the most recent load; StartLoading cancels and disposes it before creating the
    /// next one.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    private ICommand _reloadChannelSettings; // команда перезагрузки настроек

    #endregion

    /// <summary>
    /// Конструктор по умолчанию.
    /// </summary>
    private ChannelSettingsLoaderViewModel()
    {
        ReloadChannelSettings = new RelayCommand(ReloadSettings, CanReloadSettings);
    }

    /// <summary>
    /// Конструктор.
    /// </summary>
    public ChannelSettingsLoaderViewModel(RusGuardSettingsViewModel settingsViewModel, RusGuardChannelSettings channelSettings, IMcLogger logger): this()
    {
        // This view model is shown until the first load completes and is disposed when
        // OnLoadingCompleted replaces it.
        ChannelSettingsVm = ChannelSettingsViewModel._6D3hKVupusnwAuvEtVgDLVIjQGr(channelSettings);
        _settingsViewModel = settingsViewModel;
        _logger = logger;
        // Briefly the live settings object itself; ReloadSettings below replaces it with a copy.
        _generalSettings = settingsViewModel.GeneralSettingsVm.CurrentSettings;
        _channelSettings = channelSettings;
        // Starts the first load at once, so IsLoadingInProgress is already true when the
        // constructor returns.
        ReloadSettings(null);
    }

    /// <summary>
    /// Команда перезагрузки настроек.
    /// </summary>
    public ICommand ReloadChannelSettings
    {
        get
        {
            return _reloadChannelSettings;
        }
        private set
        {
            _reloadChannelSettings = value;
        }
    }

    /// <summary>
    /// Настройки канала.
    /// </summary>
    public ChannelSettingsViewModel ChannelSettingsVm
    {
        get
        {
            return _channelSettingsVm;
        }
        private set
        {
            if (value == _channelSettingsVm)
                return;
            _channelSettingsVm = value;
            OnPropertyChanged("ChannelSettingsVm");
        }
    }

    public bool IsLoadingInProgress
    {
        get { return _isLoadingInProgress; }
        private set
        {
            if (value == _isLoadingInProgress)
                return;

            _isLoadingInProgress = value;
            OnPropertyChanged("IsLoadingInProgress");
        }
    }

    /// <summary>
    /// Получает текущие настройки канала.
    /// </summary>
    /// <returns>RusGuardChannelSettings.</returns>
    public RusGuardChannelSettings GetChannelSettings()
    {
        return ChannelSettingsVm._xFbam3DnvVg7swgiNdJPVH8F0GI();
    }

    /// <summary>
    /// Проверяет возможность перезагрузки настроек.
    /// </summary>
    private bool CanReloadSettings(object parameter)
    {
        // The command is enabled only while the live general settings differ, by Equals, from the
        // snapshot taken at the last reload.
        return !_generalSettings.Equals(_settingsViewModel.GeneralSettingsVm.CurrentSettings);
    }

    /// <summary>
    /// Перезагружает настройки.
    /// </summary>
    private void ReloadSettings(object parameter)
    {
        // A copy is kept so that later edits to the live settings object do not change the
        // snapshot and can be detected by CanReloadSettings.
        _generalSettings = _settingsViewModel.GeneralSettingsVm.CurrentSettings.Clone();

        if (ChannelSettingsVm != null && ChannelSettingsVm.IsConnected)
        {
            // Uses the same call as GetChannelSettings, so a reload starts from the settings
            // currently shown rather than from the ones the view model was built with.
            _channelSettings = ChannelSettingsVm._xFbam3DnvVg7swgiNdJPVH8F0GI();
        }

        IsLoadingInProgress = true;

        // With a synchronization context, such as the UI thread, the continuation runs back on it,
        // so the view model swap and property notifications happen there.
        StartLoading().ContinueWith(OnLoadingCompleted, SynchronizationContext.Current != null
            ? TaskScheduler.FromCurrentSynchronizationContext()
            : TaskScheduler.Current);
    }

    private ChannelSettingsViewModel LoadChannelSettingsVm(CancellationToken token)
    {
        // Copied to a local so that a later ReloadSettings assigning the field cannot change the
        // settings used partway through this load.
        RusGuardChannelSettings channelSettings = _channelSettings;
        RusGuardClient client = null;
        ChannelSettingsViewModel result = null;
        try
        {
            // The client is built from the live general settings, not from the _generalSettings
            // snapshot.
            client = RusGuardClient.CreateClient(_settingsViewModel.GeneralSettingsVm.CurrentSettings);
            client.Connect();

            var msgTypeFilterSettingsVm = MessageTypeFilterViewModel._5K0CESXTxsxZQvRs4KdpkrQpfpC(channelSettings.MsgTypeFilterSettings, client);
            var employeeFilterSettingsVm = new EmployeeFilterViewModel(client, channelSettings.EmployeeFilterSettings);  
            var driverFilterSettingsVm = new DriverFilterViewModel(client, channelSettings.DriverFilterSettings);
            
            result = new ChannelSettingsViewModel(channelSettings, msgTypeFilterSettingsVm, employeeFilterSettingsVm, driverFilterSettingsVm, client);
            return result;
        }
        catch (Exception exception)
        {
            _logger.LogException(exception, "Error creating ChannelSettingsVm");
            // If CreateClient itself threw, client is still null, the cast yields null and nothing
            // is disposed.
            var disposableClient = (object) client as IDisposable;
            if (disposableClient != null)
                disposableClient.Dispose();
            // On any error the result is built the same way as the constructor's initial view
            // model, from the channel settings alone.
            return ChannelSettingsViewModel._6D3hKVupusnwAuvEtVgDLVIjQGr(channelSettings);
        }
        finally
        {
            // Runs after the try or catch, so a cancelled load throws even after it built a view
            // model, and that view model is disposed here.
            if (result != null && token.IsCancellationRequested)
                result.Dispose();
            token.ThrowIfCancellationRequested();
        }
    }

    private Task<ChannelSettingsViewModel> StartLoading()
    {
        // Cancelling the earlier load makes its continuation dispose whatever it produced instead
        // of showing it.
        if (_cancellationTokenSource != null)
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        _cancellationTokenSource = new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;
        // The token is passed as the task's state object, not as its cancellation token, so
        // OnLoadingCompleted can read it back from AsyncState.
        return Task.Factory.StartNew(LoadChannelSettingsVmWithState, token);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void Dispose()
    {
        if (_cancellationTokenSource != null)
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        // The pending load is cancelled first, so its continuation disposes a late result instead
        // of installing it.
        ChannelSettingsVm.Dispose();
    }

    private void OnLoadingCompleted(Task<ChannelSettingsViewModel> task)
    {
        // Superseded or cancelled loads release their result and leave the loading state as is.
        if (((CancellationToken) task.AsyncState).IsCancellationRequested)
        {
            if (task.Status == TaskStatus.RanToCompletion)
                task.Result.Dispose();
            return;
        }

        IsLoadingInProgress = false;

        // A faulted or canceled task leaves the current view model in place.
        if (task.IsFaulted || task.IsCanceled)
            return;

        // The previous view model is disposed before it is replaced. This continuation runs on the
        // thread that started the load when it has a synchronization context.
        ChannelSettingsVm.Dispose();
        ChannelSettingsVm = task.Result;
    }

    /// <summary>
    /// Adapts LoadChannelSettingsVm to the object-state delegate shape that StartNew takes.
    /// </summary>
    private ChannelSettingsViewModel LoadChannelSettingsVmWithState(object state)
    {
        return LoadChannelSettingsVm((CancellationToken) state);
    }
}
