/*
 * Holds the current CommonConfig in memory, saves replacements through the single-server config
 * writer and tells subscribers when the config changed, telling critical changes apart from
 * ordinary ones. SetCommonConfig checks a new config against the license and an integrity check,
 * lets CommonConfigChanging handlers cancel it, saves it, swaps it in and then raises one change
 * event. OnConfigChanged and OnConfigChangedCritical instead reload the stored config through the
 * reader. GetCommonConfig, the check and swap steps of SetCommonConfig, and SynchronizedBlock all
 * take the same lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.Util;

/// <summary>
/// Класс отвечает за хранение и соблюдение настроек Common.config
/// </summary>
internal class CommonConfigService: IService, ICommonConfigReader, ICommonConfigController
{
    /// <summary>
    /// Raised for changes that need urgent application: a changed replication schedule or port, or
    /// a removed config. OnConfigChangedCritical raises it on every call.
    /// </summary>
    public event Action ConfigOnServerChangedCritical;
    /// <summary>
    /// Raised for every other accepted change; exactly one of the two change events fires each time
    /// SetCommonConfig or OnConfigChanged runs to its end.
    /// </summary>
    public event Action ConfigOnServerChanged;

    /// <summary>
    /// Raised outside the lock before saving; a handler that sets CancelChange stops the save, and
    /// then no change event fires.
    /// </summary>
    public event Action<CommonConfigChangingEventArgs> CommonConfigChanging;

    public bool HasCommonConfig { get { return _commonConfig != null; } }

    public bool ConfigExists { get { return HasCommonConfig; } }

    /// <summary>
    /// Guards _commonConfig while SetCommonConfig checks and swaps it, and is the lock
    /// SynchronizedBlock holds.
    /// </summary>
    private readonly object _lock = new object();

    private CommonConfig _commonConfig;
    private readonly IMcLogger logger;

    private readonly ISingleServerConfigWriter _serverConfigWriter;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly ILicenseAware _serverLicenseHolder;
    private readonly IMcLogger _commonConfigLog;

    /// <summary>
    /// Only the writer and reader are null-checked; serverLicenseHolder is used only in
    /// SetCommonConfig, and only when a config is already loaded.
    /// </summary>
    public CommonConfigService(ISingleServerConfigWriter serverConfigWriter, ISingleServerConfigReader singleServerConfigReader,
        ILicenseAware serverLicenseHolder)
    {
        if (serverConfigWriter == null)
        { 
            throw new ArgumentNullException("serverConfigWriter");
        }

        if (singleServerConfigReader == null)
        {
            throw new ArgumentNullException("singleServerConfigReader");
        }

        _serverConfigWriter = serverConfigWriter;
        _singleServerConfigReader = singleServerConfigReader;
        _serverLicenseHolder = serverLicenseHolder;

        logger = ErrorLogger.GetLogger("HasProtection");
        _commonConfigLog = ErrorLogger.GetLogger("ChangingConfig");
    }

    #region ICommonConfigReader

    /// <summary>
    /// Получение нормализованной структуры конфигурационного файла.
    /// </summary>
    public CommonConfig GetCommonConfig()
    {
        // Throws CommonConfigNotFoundException when nothing is loaded instead of returning null.
        if(_commonConfig == null)
            throw new CommonConfigNotFoundException();

        lock (_lock)
        {
            return _commonConfig;
        }
    }

    #endregion

    #region ICommonConfigController

    /// <summary>
    /// Сохранение конфигурационного файла сервера.
    /// </summary>
    /// <param name="newCommonConfig">Конфигурационный файл сервера.</param>
    public void SetCommonConfig(CommonConfig newCommonConfig)
    {
        var currentServerId = ServerContext.ServerGuid();

        ServerContext.BeginConfigOperation();

        // When this server may not apply the config, the call only logs and returns without saving
        // anything.
        if (!ServerContext.IsOperationAllowed())
        {
            logger.LogInfo("Not my config");
            return;
         }

        // Every exception inside, including the license and integrity failures thrown below, is
        // caught and logged, so the caller gets no exception for a rejected config; the finally
        // ends the config operation on every path through here, a cancel included.
        try
        {
            lock (_lock)
            {
                if (newCommonConfig != null)
                {
                    // License errors are checked only when a config is already loaded, so the
                    // first config is accepted without this check.
                    if (HasCommonConfig)
                    {
                        List<string> errors = LicenseCheckHelper.GetLicErrorsForServer(_serverLicenseHolder.LicenseParameters, newCommonConfig, currentServerId);
                        if (errors.Any())
                        {
                            // For example, errors "A" and "B" give the message text "A. B".
                            string errsStr = string.Join(". ", errors);
                            throw new Exception("Сервер устарел. " + errsStr);
                        }

                    }
                    if (_commonConfig != null)
                    {
                        // The current config is checked first and the new one second; the flags
                        // record how far the checks got.
                        var successConvert = false;
                        var successConvertBack = false;
                        string convertError = null;
                        try
                        {
                            _commonConfig.CheckConfigIntegrityAndFixIfCan();
                            successConvert = true;
                            newCommonConfig.CheckConfigIntegrityAndFixIfCan();
                            successConvertBack = true;
                        }
                        catch (Exception ex)
                        {
                            convertError = ex.ToString();
                            ErrorLogger.LogException(ex, "after update");
                        }

                        // The change is rejected only when the current config passes and the new
                        // one fails; if the current config fails, the new one is never checked and
                        // the change goes ahead.
                        if (successConvert && !successConvertBack)
                        {
                            throw new GardalorException("Обратное преобразование (на текущей версии) невозможно. " + convertError);
                        }
                    }
                }
            }

            // The args carry both the current and the proposed config, and _commonConfig is read
            // here outside the lock.
            var e = new CommonConfigChangingEventArgs(_commonConfig, newCommonConfig);

            var handler = CommonConfigChanging;
            if(handler != null)
                handler(e);
            if (e.CancelChange)
                return;

            ThreadUtils.SleepSmart(100);
            // Captured for the critical-change comparison made inside the lock below.
            var oldConfig = _commonConfig;

            bool hasCriticalChanges;
            lock (_lock)
            {
                // A null new config is still wrapped and saved, so the removal is stored too.
                var singleServerConfig = new SingleServerConfig(newCommonConfig);
                _serverConfigWriter.SaveSingleServerConfig(singleServerConfig);
                if (newCommonConfig != null)
                {
                    _commonConfigLog.LogInfo(string.Format("Config uploaded #{0}, port {1}",
                        singleServerConfig.Config.RevId, newCommonConfig.GetServer(currentServerId).Port));
                    hasCriticalChanges = CheckCriticalChanged(oldConfig, newCommonConfig);
                }
                else
                {
                    // Removing the config counts as critical only when one was loaded.
                    hasCriticalChanges = _commonConfig != null;
                }

                _commonConfig = newCommonConfig;
            }

            // Events fire after the lock is released, so handlers don't run while holding it.
            CheckAndCallEvents(hasCriticalChanges);
        }
        catch (Exception ex)
        {
            logger.LogException(ex, "set CommonConfig");
        }
        finally
        {
            ServerContext.EndConfigOperation();
        }
    }

    /// <summary>
    /// Reloads the stored config and raises the critical event without comparing or taking the
    /// lock.
    /// </summary>
    public void OnConfigChangedCritical()
    {
        var newConfig = _singleServerConfigReader.TryGetSingleServerConfig();
        _commonConfig = newConfig.Config;
        
        var handler = ConfigOnServerChangedCritical;
        if(handler != null)
            handler();
    }

    /// <summary>
    /// Reloads, compares the result with the config held before the reload, then raises one of the
    /// two events.
    /// </summary>
    public void OnConfigChanged()
    {
        var newConfig = _singleServerConfigReader.TryGetSingleServerConfig();

        var hasCriticalChanges = CheckCriticalChanged(_commonConfig, newConfig.Config);
        _commonConfig = newConfig.Config;

        CheckAndCallEvents(hasCriticalChanges);
    }

    public void ResetChangedConfigState()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Runs the action under the same lock SetCommonConfig uses, so it can't interleave with the
    /// check or the save; C# locks are reentrant, so the action may call GetCommonConfig on the
    /// same thread.
    /// </summary>
    public void SynchronizedBlock(Action action)
    {
        if(action == null)
            throw new ArgumentNullException("action");

        lock (_lock)
        {
            action();
        }
    }

    #endregion

    /// <summary>
    /// Определяет, произошли ли в параметрах общего конфига изменения, требующие срочного применения
    /// </summary>
    /// <param name="oldConfig">Старый конфигурационный файл сервера.</param>
    /// <param name="newConfig">Новый конфигурационный файл сервера.</param>
    private bool CheckCriticalChanged(CommonConfig oldConfig, CommonConfig newConfig)
    {
        // With no previous config nothing is critical, so a first load raises the ordinary event.
        if(oldConfig == null)
            return false;

        var id = ServerContext.ServerGuid();
        var currentPort = ServerContext.ServerPort();
        // Schedules are compared only when this server is a replication server in both configs;
        // gaining or losing that role is not treated as critical here.
        if (oldConfig.IsReplicationServer(id) && newConfig.IsReplicationServer(id))
        {
            //анализ сложного объекта - параметров репликации на критичность
            var oldRepl = oldConfig.GetServer(id).ReplicationSheduler;
            var newRepl = newConfig.GetServer(id).ReplicationSheduler;

            if (!EqualityHelper.AreObjectsTheSame(oldRepl, newRepl))
            {
                return true;
            }
        }

        // The new port is compared with the port the server runs on now, not the old config's
        // port; e.g. running on 8080 with 8081 in the new config logs the change and returns true.
        if (currentPort != newConfig.GetServer(id).Port)
        {
            _commonConfigLog.LogInfo(string.Format("Server config updated from port #{0} to #{1}", currentPort, newConfig.GetServer(id).Port));
            return true;
        }

        return false;
    }

    private void CheckAndCallEvents(bool critical)
    {
        if(critical)
        {
            var handler = ConfigOnServerChangedCritical;
            if(handler != null)
                handler();
        }
        else
        {
            var handler = ConfigOnServerChanged;
            if(handler != null)
                handler();
        }
    }
}
