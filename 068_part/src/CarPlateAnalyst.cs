/*
 * Matches recognized number plates against a cached car catalogue, raises the resulting events,
 * and controls a barrier from two background threads. Initialize builds the database access, the
 * cache and the optional frame saver, waits for the cache to fill, then starts the command service
 * and both threads. Recognition events arrive in _recognizedQueue and are enriched by
 * Identificate, which can push automatic open commands into barrierCommandQueue. BarrierCommand
 * drains that queue and closes the barrier on a timeout when the barrier cannot close itself. Both
 * threads call GenerateEvent under syncLockerEvents, and Release sets the stop flags, joins the
 * threads and clears both queues.
 */
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using CommonTools.DataQueue;
using PlateRecognition;
using PlateRecognition.Common;
using PlateRecognition.Commands;

public abstract class CarPlateAnalyst : VideoAnalyst
{
    #region Поля

    /// <summary>
    /// Started with 20000 during Initialize, waited on, and disposed in Release.
    /// </summary>
    private CarCacheUpdater carRecordCacheUpdater;
    /// <summary>
    /// The catalogue view shared by Identificate, the frame saver and the command service.
    /// </summary>
    private ICarDataGateway carRecordsCacheStore;
    private ICarDataStore plateRecordManager;
    protected ChannelSettings channelSettings;
    private Thread thrIdentificate;
    private Thread thrBarrierCommand;
    /// <summary>
    /// Protected so derived analysts can reach it; Identificate is the reader shown here, and
    /// Release clears it and sets it to null.
    /// </summary>
    protected DataQueue<PlateRecognizedEvent> _recognizedQueue = new DataQueue<PlateRecognizedEvent>(10, false, false);
    /// <summary>
    /// The four flags are volatile because Release sets them on one thread while the worker loops
    /// poll them on their own threads.
    /// </summary>
    private volatile bool isStopIdentificate;
    private volatile bool isStopBarrierHandling;
    private volatile bool isStartedIdentificate;
    private volatile bool isStartedBarrierHandling;
    private PlateFrameSaver _fileSaver;

    readonly object syncLocker4Identificate = new object();
    /// <summary>
    /// Serialises every GenerateEvent call across both threads, and guards the barrier stop flag so
    /// that no barrier event is raised after Release has set it.
    /// </summary>
    readonly object syncLockerEvents = new object();
    readonly ICarCommandChannel carCommandService = new CarCommandProcessor();
    /// <summary>
    /// Fed by Identificate and handed to the command service in Initialize; BarrierCommand is the
    /// only consumer.
    /// </summary>
    DataQueue<CmdBarrierEvent> barrierCommandQueue = new DataQueue<CmdBarrierEvent>(4, false, false);
    #endregion

    /// <summary>
    /// Иницилизация анализа
    /// </summary>
    /// <param name="channelGuid">Идентификатор канала</param>
    /// <param name="toolSet">Набор вспомогательных сервисов</param>
    /// <param name="environment">Окружение плагина анализа</param>
    public override void Initialize(Guid channelGuid, IPluginAnalystToolSet toolSet, PluginEnvironment environment)
    {
        // Any failure here is logged and rethrown as a CarException, so a partly built analyst is
        // not left running silently.
        try
        {
            // Cleared first so the worker loops run, and so a later Release does not return early.
            isStopIdentificate = false;
            isStopBarrierHandling = false;

            var pluginSettings = environment.pluginSettings;
            // Missing or wrongly typed plugin settings fall back to default objects, so the code
            // below can read the settings without null checks.
            var _settings = new Settings()
                                {
                                    ChannelSettings = pluginSettings.channelSpecificSettings as ChannelSettings ?? new ChannelSettings(),
                                    GeneralSettings = pluginSettings.generalSettings as GeneralSettings ?? new GeneralSettings()
                                };


            //Общие настройки подключения к БД
            PlateRecognitionCommon.Logger.LogInfo(string.Format("generalSettings: {0} : {1}, channel: {2}",
                                                                _settings.GeneralSettings.IpAddress,
                                                                _settings.GeneralSettings.Port, channelGuid));
            // Kept in a field because Identificate reads it later; BarrierCommand gets its own
            // copy as the thread argument.
            this.channelSettings = _settings.ChannelSettings;
            //Описание канала
            var channelDesc = toolSet.ConfigReader.FindChannel(channelGuid);

            //Настройки подключения к базе автономеров
            var cacheSettings = new FirebirdSettings(System.IO.Path.Combine(PlateRecognitionCommon.AppInfo.AppPath, "Databases", "PRDatabase.fdb"));
            // A non-dedicated setup keeps the local PRDatabase.fdb file under the application
            // path.
            var plateGeneralSettings = _settings.GeneralSettings;
            if (plateGeneralSettings.IsDedicated)
            {
                //Заменяем параметры подключения на удалённое соединение
                cacheSettings.Host = plateGeneralSettings.IpAddress;
                cacheSettings.Port = plateGeneralSettings.Port;
                cacheSettings.UserName = plateGeneralSettings.User;
                cacheSettings.Password = plateGeneralSettings.Password;
                // Turned off so the remote server resolves the database location instead of the
                // local path.
                cacheSettings.UseOriginalPath = false;
            }
            //Менеджер доступа к базе данных
            plateRecordManager = new CarService(cacheSettings, carCommandService);
            //Менеджер доступа к объектам кеша
            var carCache = new CarDatabaseCache();
            // Built before the frame saver and the command service because both of them take this
            // gateway.
            carRecordsCacheStore = new CarDataGateway(carCache, plateRecordManager);
            //Автосохранение
            if (this.channelSettings.PluginUseAutoSave && this.channelSettings.AutoSaveFullPath != "")
            {
                // Created only when auto save is on and a path is set, so _fileSaver can be null;
                // later calls use ?. for that reason.
                _fileSaver = new PlateFrameSaver(
                    channelDesc.Name,
                    this.channelSettings.AutoSaveFullPath,
                    this.channelSettings.AutoSaveMaxFolderSize,
                    carRecordsCacheStore, toolSet.ArchiveEventsReader, channelGuid);

            }
            carRecordCacheUpdater = new CarCacheUpdater(carCache, plateRecordManager);
            // WaitForStop(60000) then blocks start-up until the first cache pass ends; a timeout
            // is only logged and start-up goes on with whatever the cache holds.
            carRecordCacheUpdater.Start(20000);

            //Ждем окончания инициализации обновления кэша
            if (!carRecordCacheUpdater.WaitForStop(60000))
                PlateRecognitionCommon.Logger.LogError(@"Не удалось дождаться инициализации обновления кэша...");

            // Started after the cache wait and given barrierCommandQueue, so barrier events it
            // produces reach the BarrierCommand thread.
            carCommandService.Start(this.channelSettings, carRecordsCacheStore, barrierCommandQueue);

            //Пуск отдельного потока распознавания событий
            thrIdentificate = new Thread(Identificate)
                                  {
                                      IsBackground = true,
                                      Name = "PlateIdentificate",
                                      Priority = SDKCommon.DefaultPluginThreadPriority
                                  };
            // Background threads do not keep the process alive; Release still joins them so that
            // they end in an orderly way.
            thrIdentificate.Start();

            //Пуск отдельного потока команд управления шлагбаумом
            thrBarrierCommand = new Thread(BarrierCommand)
                                    {
                                        IsBackground = true,
                                        Name = "BarrierCommand",
                                        Priority = SDKCommon.DefaultPluginThreadPriority
                                    };
            // The settings are passed as the thread argument, so BarrierCommand reads the values
            // fixed at this point.
            thrBarrierCommand.Start(this.channelSettings);

            //Поднимаем флаги запуска потоков анализа
            isStartedIdentificate = true;
            // Set only after both threads have started; Release joins a thread only when its flag
            // is set.
            isStartedBarrierHandling = true;

        }
        catch (Exception exc)
        {
            // The exception is logged at info level with this message and then wrapped, with the
            // cause kept as the inner exception.
            string msg = "Ошибка при инициализации модуля Автономеров. Базовая часть.";
            PlateRecognitionCommon.Logger.LogInfoException(exc, msg);
            throw new CarException(msg,exc);
        }
    }

    /// <summary>
    /// Обработка входящих команд
    /// </summary>
    /// <param name="acceptedCommand">Объект входящего запроса.</param>
    /// <returns>Результат обработки команды</returns>
    public override object ProcessCommand(object acceptedCommand)
    {
        // The settings editor's database check: the edited server's catalogue opened as a dedicated setup opens it.
        var checkDbCommand = acceptedCommand as CheckRemoteDbConnCommand;
        // The result of the availability check is returned directly, with no waiting on a task.
        if (checkDbCommand != null)
            return CarCatalogStorage.IsRemoteDbAvailable(checkDbCommand.GeneralSettings);

        // The file window's catalogue commands (070 DbClient) are carried out as car commands on the same catalogue.
        var databaseCommand = acceptedCommand as AutoVPRSPlugin.Core.Commands.Database.DatabaseCommand;
        if (databaseCommand != null)
        {
            // Each async handler runs on the thread pool and is waited on for up to 60000 ms,
            // because this override must return a plain object.
            var databaseTask = Task.Run(async () => await DatabaseCatalogCommandHandler.ExecuteAsync(databaseCommand, carCommandService));
            if (!databaseTask.Wait(60000))
                throw new TimeoutException("Car->ProcessCommand");
            // Result is read only after Wait has returned true, so it does not block again.
            return databaseTask.Result;
        }

        var commandMessage = acceptedCommand as CarCommand;
        if (commandMessage == null)
        {
            // Commands of any other type are ignored, and the caller gets null.
            return null;
        }
        var commandTask = Task.Run(async () => await carCommandService.ExecuteCommandAsync(commandMessage));

        if (!commandTask.Wait(60000))
        {
            throw new TimeoutException("Car->ProcessCommand");
        }

        return commandTask.Result;
    }

    /// <summary>
    /// Останавливает обработку команд
    /// </summary>
    protected void Reset()
    {
        // Only the command service is stopped; the threads and queues stay as they are until
        // Release.
        carCommandService.Stop();
    }


    #region Внутренние методы

    /// <summary>
    /// Процедура запускается в отдельном потоке и ожидает поступлениий события распознавания номера,
    /// сопоставляет его с эталонной базой и генерирует событие дальше.
    /// </summary>
    private void Identificate()
    {
        // The outer try ends the thread quietly on an abort or an unexpected error; a failure on
        // one event is caught inside the loop instead.
        try
        {
            // Both barrier options are read once, so changes to channelSettings made after the
            // thread starts do not affect automatic opening.
            bool bSetting = channelSettings.PluginBarrierControlEnabled;
            bool bAutomatic = channelSettings.PluginBarrierAutomaticControlEnabled;

            PlateRecognizedEvent recognizedEvent;
            while (!isStopIdentificate)
            {
                // A null result from the wait simply loops back, so the stop flag is checked at
                // least once per wait.
                recognizedEvent = _recognizedQueue.Dequeue(500);
                if (recognizedEvent != null)
                {
                    try
                    {
                        // The frame is queued for saving before matching, so even unknown plates
                        // are saved.
                        if (channelSettings.PluginUseAutoSave)
                            _fileSaver?.EnqueueFrame(recognizedEvent);

                        var isIntercept = false;


                        // The first catalogue record whose Like accepts the text wins; later
                        // matches are ignored, and an unmatched plate is raised with IsIdentified
                        // left unchanged.
                        var knownPlate = carRecordsCacheStore.GetRecords().FirstOrDefault(record => record.Like(recognizedEvent.PlateText));
                        if (knownPlate != null)
                        {
                            var groupNames = string.Empty;
                            int i = 0;
                            // Group names are joined with commas: groups Staff and Night give
                            // "Staff, Night".
                            foreach (CarGroup group in knownPlate.Groups)
                            {
                                if (i++ != 0)
                                    groupNames += ", ";
                                groupNames += group.Name;
                                // The plate is treated as intercepted when any one of its groups
                                // has Intercept set.
                                if (group.Intercept)
                                    isIntercept = true;
                                // An open command is queued for each group with OpenBarrier, so
                                // two such groups queue two automatic opens.
                                if (bSetting && bAutomatic && group.OpenBarrier)
                                    barrierCommandQueue.Enqueue(new CmdUpBarrierEvent("Automatic Open: Gardalor Server Analyst", true));
                            }

                            //fill the eventInfo
                            recognizedEvent.CatalogId = knownPlate.Id;
                            recognizedEvent.Groups = groupNames;
                            recognizedEvent.FirstName = knownPlate.CarOwnerFirstName;
                            recognizedEvent.LastName = knownPlate.CarOwnerSecondName;
                            recognizedEvent.Patronymic = knownPlate.CarOwnerThirdName;
                            recognizedEvent.CarBrand = knownPlate.CarModel;
                            recognizedEvent.CarColor = knownPlate.CarColor;
                            recognizedEvent.AdditionalInfo = knownPlate.AdditionalInfo;
                            recognizedEvent.IsIdentified = true;
                        }

                        // The lock stops this event from being raised at the same time as a
                        // barrier event from the other thread.
                        lock (syncLockerEvents)
                        {
                            GenerateEvent(recognizedEvent, isIntercept);
                        }
                    }
                    catch (Exception ex) when (!(ex is ThreadAbortException))
                    {
                        // A failure on one event is logged and the loop moves on to the next
                        // event.
                        PlateRecognitionCommon.Logger.LogException(ex, "Process one event");
                    }

                }

            }

        }
        catch (ThreadAbortException exc)
        {
            PlateRecognitionCommon.Logger.LogException(exc, "Process one event And Abort");
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Process one event");
        }
    }
    /// <summary>
    /// Запускается в отдельном потоке. Отвечает за генерирование событий
    /// напрямую вытекающих из команд управления. Вместе с тем, если шлагбаум не закрывается сам,
    /// отвечает за контроль установленного таймаута и генерирует команду на закрытие шлагбаума.
    /// </summary>
    private void BarrierCommand(object obj)
    {
        try
        {
            // True only while an automatic open is waiting for its timed close.
            bool isBarrierAutoClose = false;
            DateTime lastPluginUpdateDate = DateTime.UtcNow;
            if (obj != null)
            {
                // A settings argument of the wrong type falls back to defaults, and by default
                // barrier control is off, so the thread ends.
                ChannelSettings settings = obj as ChannelSettings ?? new ChannelSettings();
                //Если нет настройки - закрываться вернем, ничего не будем обрабатывать
                if (settings.PluginBarrierControlEnabled == false)
                    return;

                double elapsedSeconds;

                // Compared against elapsed seconds, so the delay is in seconds.
                int closeTimeDely = settings.PluginBarrierAutomaticCloseTimeDely;

                while (!isStopBarrierHandling)
                {
                    if (isBarrierAutoClose)
                    {
                        //когда шлагбаум в открытом состоянии и задается автомат на закрытие
                        //будем контролировать автоматическое закрытие по таймауту
                        DateTime now = DateTime.UtcNow;
                        TimeSpan execInterval = now.Subtract(lastPluginUpdateDate);
                        elapsedSeconds = execInterval.TotalSeconds;

                        //Проверяем время с последнего события открытия. Если таймаут превышен генерируем событие на закрытие
                        if ((closeTimeDely - elapsedSeconds) <= 0)
                        {
                            isBarrierAutoClose = false;
                            lock (syncLockerEvents)
                            {
                                //При этом проверяем , чтобы не "протухла" опция isStopBarrierHandling
                                if (!isStopBarrierHandling)
                                    GenerateEvent(new CmdDownBarrierEvent("Automatic Close By TimeOut", true), false);
                            }

                            // The loop restarts, so the stop flag is checked again before the next
                            // wait.
                            continue;
                        }
                    }

                    CmdBarrierEvent barrierCommand = barrierCommandQueue.Dequeue(500);
                    // The stop flag is checked again, so commands that are still queued after a
                    // stop are dropped.
                    if ((barrierCommand != null) && (!isStopBarrierHandling))
                    {
                        if (barrierCommand is CmdUpBarrierEvent)
                        {
                            CmdUpBarrierEvent upEvent = barrierCommand as CmdUpBarrierEvent;
                            // A manual open cancels any pending timed close and never arms a new
                            // one.
                            if (!upEvent.IsGeneratedAutomatic)
                            {
                                lock (syncLockerEvents)
                                {
                                    //При этом проверяем , чтобы не "протухла" опция isStopBarrierHandling
                                    if (isStopBarrierHandling)
                                        continue;
                                    isBarrierAutoClose = false;
                                    GenerateEvent(upEvent, false);
                                }

                                continue;
                            }


                            lock (syncLockerEvents)
                            {
                                //При этом проверяем , чтобы не "протухла" опция isStopBarrierHandling
                                if (isStopBarrierHandling)
                                    continue;
                                GenerateEvent(upEvent, false);
                            }


                            //Если шлагбаум сам не закрывается, контролируем закрытие по таймауту
                            if (settings.IsBarrierSupportAutoClose == false)
                            {
                                // The timer runs from the command's own EventTime, not from when
                                // it was dequeued.
                                lastPluginUpdateDate = upEvent.EventTime;
                                isBarrierAutoClose = true;
                            }

                        }
                        else if (barrierCommand is CmdDownBarrierEvent)
                        {
                            CmdDownBarrierEvent downEvent = barrierCommand as CmdDownBarrierEvent;

                            lock (syncLockerEvents)
                            {
                                //При этом проверяем , чтобы не "протухла" опция isStopBarrierHandling
                                if (isStopBarrierHandling)
                                    continue;
                                // An explicit close cancels the pending timed close, so the
                                // barrier is not closed twice.
                                isBarrierAutoClose = false;
                                GenerateEvent(downEvent, false);
                            }
                        }
                    }

                }

            }
        }
        catch (ThreadAbortException exc)
        {
            PlateRecognitionCommon.Logger.LogException(exc, "Barrier EventSender Thred Aborted");
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Barrier EventSender");
        }//catch
    }

    /// <summary>
    /// Останавливает все потоки анализа и освобождает ресурсы
    /// </summary>
    public void Release()
    {
        try
        {
            // Returns early once both loops are already stopped, so repeated Stop or Dispose calls
            // skip the joins.
            if (isStopIdentificate && isStopBarrierHandling)
                return;
            if (!isStopIdentificate)
            {
                lock (syncLocker4Identificate)
                {
                    isStopIdentificate = true;
                }
                if (isStartedIdentificate)
                {
                    if ((thrIdentificate != null) && thrIdentificate.IsAlive)
                        thrIdentificate.Join(120000);
                    isStartedIdentificate = false;
                }
            }

            if (!isStopBarrierHandling)
            {
                // Setting the flag under the event lock makes the barrier thread either finish its
                // current event first or see the flag before raising another.
                lock (syncLockerEvents)
                {
                    isStopBarrierHandling = true;
                }
                if (isStartedBarrierHandling)
                {
                    if ((thrBarrierCommand != null) && thrBarrierCommand.IsAlive)
                        thrBarrierCommand.Join(120000);
                    isStartedBarrierHandling = false;

                }

            }
            // The saver and the cache updater are stopped only after both loops have been told to
            // stop.
            _fileSaver?.Stop();
            carRecordCacheUpdater?.Dispose();

        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Ошибка при попытке освободить ресурсы авто модуля");
        }

        finally
        {
            // This runs even if the cleanup above throws, so both queues are always emptied and
            // dropped.
            _recognizedQueue?.Clear();
            _recognizedQueue = null;
            barrierCommandQueue?.Clear();
            barrierCommandQueue = null;
        }
    }
    #endregion

    protected static readonly object sharedLock = new object();

    /// <summary>Stops the analysis (the server's Dispose); an engine's analyst releases its engine first.</summary>
    public virtual void Stop()
    {
        // Subclasses that override Stop stop their own work and then call down to this release.
        Release();
    }

    public override void Dispose()
    {
        // Disposal goes through the virtual Stop so that a subclass's override also runs.
        Stop();
    }

    /// <summary>The engine's state, the pixel layout and the frame interval it analyses at.</summary>
    public virtual object GetEngineState() => null;
    public abstract VAPixelFormat GetPixelFormat();
    public abstract TimeSpan GetFrameInterval();

    /// <summary>The engine's recognizer could not be opened (an engine's analyst calls it before it gives up).</summary>
    protected void OnRecognizerOpenFailed()
    {
        // This only logs the error; it does not throw and changes no state.
        PlateRecognitionCommon.Logger.LogError("Не удалось открыть распознаватель номеров.");
    }
}
