/*
 * Runs plate-recognition analysis for one video channel. StartAnalysis reads the channel and
 * general settings, points the shared Firebird configuration at either a dedicated server or the
 * default, loads the car and group catalog into DBServerCache once, and starts two background
 * threads. Run takes recognized plates from the protected PlateEvents queue, archives them when
 * auto-save is on, matches them against the catalog and raises them through GenerateEvent. Matches
 * in barrier-access groups queue automatic open commands for BarrierSender, which raises open and
 * close events and closes the barrier after a timeout when it cannot close on its own.
 * ReleaseResources sets both stop flags, joins the threads and drops the queues, and StartAnalysis
 * rebuilds the queues on the next start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using CommonTools.DataQueue;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;
using AutoVPRSPlugin.Database;

  /// <summary>
  /// Базовый класс реализующий функционал аналитика.
  /// </summary>
  public abstract class AutoPlateRecognitionAnalyst : VideoAnalyst {
    /// <summary> Настройки канала модуля. </summary>
    protected ChannelSettings ActiveChannelSettings;
    /// <summary> Указатель на рабочий поток обработки событий. </summary>
    private Thread _threadPlateIdentificate;
        /// <summary> Указатель на рабочий поток обработки команд шлагбаума. </summary>
    private Thread _threadBarrierCommand;
    /// <summary> Признак запуска потока обработки событий. </summary>
    private volatile bool _threadPlateIdentificateStopped;
        /// <summary> Признак остановки рабочего потока. </summary>
    private volatile bool _toBeStopPlateIdentificate;
        /// <summary> Признак остановки рабочего потока. </summary>
        private volatile bool _toBeStopBarrierCommand;
    /// <summary> Признак запуска потока обработки команд шлагбаума. </summary>
    private volatile bool _threadBarrierCommandStopped;
    /// <summary> Архиватор кадров распознанных номеров. </summary>
    private PlateFrameArchiver _autoSaveManager;
    /// <summary> Очередь распознанных на видео номеров. </summary>
    protected DataQueue<PlateRecognizedEvent> PlateEvents = new DataQueue<PlateRecognizedEvent>(10, false, false);
    /// <summary> Очередь команд для шлагбаума. </summary>
    private DataQueue<CmdBarrierEvent> _barrierCommandQueue = new DataQueue<CmdBarrierEvent>(4, false, false);

        #region Overrides of VideoAnalyst

    /// <summary>
    /// Set to true only at the end of a FirstInit run that loaded both catalog lists into
    /// DBServerCache.
    /// </summary>
    private bool _collectionsCatalogUpdated;
    /// <summary>
    /// Can be called again after ReleaseResources, which nulls both queues. This method clears the
    /// stop flags and rebuilds the queues before either thread starts. Any exception is logged and
    /// rethrown wrapped with the same message, so a failed start reaches the caller.
    /// </summary>
    public override void StartAnalysis(Guid channelId, IArchiveEventsReader archive, PluginEnvironment environment) {
            try {
        // Assigned through the type rather than this instance, so every analyst shares one reader
        // and the most recent start sets it.
        PlateRecognitionCommon.ArchiveEventsReader = archive;

        _toBeStopPlateIdentificate = false;
            _toBeStopBarrierCommand = false;

        if (PlateEvents == null)
          PlateEvents = new DataQueue<PlateRecognizedEvent>(10, false, false);
        if (_barrierCommandQueue == null)
          _barrierCommandQueue = new DataQueue<CmdBarrierEvent>(4, false, false);

        var pluginSettings = environment.pluginSettings;
        // Missing or wrongly typed settings objects fall back to freshly constructed defaults, so
        // ActiveChannelSettings and GeneralSettings are non-null below.
        var settings = new Settings {
          ChannelSettings = pluginSettings.channelSpecificSettings as ChannelSettings ?? new ChannelSettings(),
          GeneralSettings = pluginSettings.generalSettings as GeneralSettings ?? new GeneralSettings(),
        };
        this.ActiveChannelSettings = settings.ChannelSettings;

        // The archiver is created only when auto-save is on and the path is not empty. Otherwise
        // Run skips archiving whenever _autoSaveManager is null.
        if (ActiveChannelSettings.PluginUseAutoSave){
          if (ActiveChannelSettings.AutoSaveFullPath != ""){
            _autoSaveManager = new PlateFrameArchiver(channelId, ActiveChannelSettings.AutoSaveFullPath, ActiveChannelSettings.AutoSaveMaxFolderSize);
          }
        }

        // FdbQuery.Config is set through the type and _dbLock is static, so every analyst instance
        // configures the database and loads the catalog under this one lock.
        lock (_dbLock) {

          if (settings.GeneralSettings != null) {
            // For a dedicated server, the address, port and credentials are copied into the shared
            // config, and local storage and embedded mode are switched off. Otherwise the config
            // is replaced with a new default FirebirdConfig.
            if (settings.GeneralSettings.IsDedicated){
              FdbQuery.Config.Ip       = settings.GeneralSettings.IpAddress;
              FdbQuery.Config.Port     = settings.GeneralSettings.Port;
              FdbQuery.Config.User     = settings.GeneralSettings.User;
              FdbQuery.Config.Password = settings.GeneralSettings.Password;
              FdbQuery.Config.IsLocalDatabaseStorage = false;
              FdbQuery.Config.IsEmbedded = false;
            }else{
              FdbQuery.Config = new FirebirdConfig();
            }
          }

          // _firstInit is an instance field, so each analyst object loads the catalog once. If
          // FirstInit returns early it leaves the flag set, and the next StartAnalysis tries
          // again.
          if (_firstInit){
            FirstInit();
          }
        }

        // Both workers are background threads with a 102400-byte stack, so they do not keep the
        // process alive when it exits.
        _threadPlateIdentificate = new Thread(Run, 102400) {
          IsBackground = true,
          Name         = "PlateIdentificate",
          Priority     = SDKCommon.DefaultPluginThreadPriority
        };
        _threadPlateIdentificate.Start();

                _threadBarrierCommand = new Thread(BarrierSender, 102400) {
                    IsBackground = true,
                    Name = "BarrierCommand",
                    Priority = SDKCommon.DefaultPluginThreadPriority
                };
                // The settings object is passed as the thread argument. BarrierSender casts it
                // back and returns at once when it is null.
                _threadBarrierCommand.Start(this.ActiveChannelSettings);

                // These two flags record that each thread was started. ReleaseResources joins a
                // thread only while its flag is true and then clears the flag.
                _threadPlateIdentificateStopped = true;

        _threadBarrierCommandStopped = true;
            }
            catch (Exception e){
                const string message = "Ошибка при инициализации модуля Автономеров. Базовая часть.";
                PlateRecognitionCommon.Logger.LogInfoException(e, message);
                throw new Exception(message, e);
            }
    }

        /// <summary>
        /// Makes sure the catalog database exists and has its car, group and map tables, connects
        /// to it, and loads all groups and cars into DBServerCache. Each failure is logged and
        /// returns before _firstInit is cleared, so the whole sequence runs again on the next
        /// start.
        /// </summary>
        private void FirstInit() {
      if (_firstInit == false)
        return;

      List<DBGroup> groups = null;
      List<DbCar> persons = null;
      bool bFilter = false;

      using (FdbQuery fdbQuery = new FdbQuery()) {
        // When no database exists, copying one from the service path is tried first. A new
        // database is created only if that copy also fails.
        if (fdbQuery.IsDatabaseExists() == false && fdbQuery.ReplaceDatabaseFromServicePath() == false) {
          if (fdbQuery.CreateDatabase() == false) {
            PlateRecognitionCommon.Logger.LogError("Не удалось создать БД каталога.");
            return;
          }
        }
        if (fdbQuery.Connect() == false) {
          PlateRecognitionCommon.Logger.LogError("Не удалось подключиться к БД каталога.");
          return;
        }

        if (fdbQuery.CarTableExists() == false) {
          if (fdbQuery.CreateCarTable() == false) {
            PlateRecognitionCommon.Logger.LogError("Не удалось создать таблицу машин.");
            return;
          }
        }

        if (fdbQuery.GroupsTableExists() == false) {
          if (fdbQuery.CreateGroupsTable() == false) {
            PlateRecognitionCommon.Logger.LogError("Не удалось создать таблицу групп.");
            return;
          }
        }

        if (fdbQuery.MapTableExists() == false) {
          if (fdbQuery.CreateMapTable() == false) {
            PlateRecognitionCommon.Logger.LogError("Не удалось создать таблицу пересечения СxG.");
            return;
          }
        }

        fdbQuery.GetGroups(ref groups);
        // Both lists are filled through ref parameters and then handed to the cache below.
        fdbQuery.GetCars(null, 0, 0, ref persons, ref bFilter);

        DBServerCache.UpdateGroupsCache(groups);
        DBServerCache.UpdatePersonsCache(persons);
      }

      _collectionsCatalogUpdated = true;

      // Cleared only after the cache has been filled, so any early return above leaves the flag
      // set for a retry.
      _firstInit = false;
    }

    private void Run() {
      try {

        // Both barrier modes are read once when the thread starts. Changing them takes effect here
        // only after analysis is restarted.
        bool workingMode_BarrierControlEnabled = ActiveChannelSettings.PluginBarrierControlEnabled;
        bool workingMode_BarrierLocalControlEnabled = ActiveChannelSettings.PluginBarrierAutomaticControlEnabled;

        while (!_toBeStopPlateIdentificate) {

          // A null result skips the body, so the loop comes back round to check the stop flag.
          PlateRecognizedEvent newEventObject = PlateEvents.Dequeue(500);
          if (newEventObject != null){

            if (ActiveChannelSettings.PluginUseAutoSave && _autoSaveManager != null){
              _autoSaveManager.EnqueueFrame(newEventObject);
            }

            // Определение группы по номеру, опознанному по видеосюжету
            bool needDigitalOutput = false;
            // The lookup uses the recognized plate text as it came. With no match the event stays
            // unidentified, but it is still raised below.
            DbCar person = DBServerCache.GetPerson(newEventObject.PlateText);
            if (person != null){
              List<DBGroup> groups = DBServerCache.GetGroups(person.GroupsIds);
              string strGroup = string.Empty;
              int i = 0;
              // Group names are joined with ", ", so groups "Staff" and "Guests" give "Staff,
              // Guests". Any alarm group sets needDigitalOutput for the whole event.
              foreach (DBGroup group in groups){
                if (i++ != 0){
                  strGroup += ", ";
                }
                strGroup += group.Name;
                if (group.IsAlarm){
                  needDigitalOutput = true;
                }

                // An open command is queued once per matching group, so a car in two
                // barrier-access groups queues two automatic opens.
                if (group.IsBarrierAccess && workingMode_BarrierControlEnabled && workingMode_BarrierLocalControlEnabled) {
                                    _barrierCommandQueue.Enqueue(new CmdUpBarrierEvent("Automatic Open: Gardalor Server Analyst",true));
                                }
                            }

              newEventObject.CatalogId = person.Id;
              newEventObject.Groups = strGroup;
              newEventObject.FirstName = person.OwnerFirstName;
              newEventObject.LastName = person.OwnerLastName;
              newEventObject.Patronymic = person.OwnerPatronymic;
              newEventObject.CarBrand = person.CarBrand;
              newEventObject.CarColor = person.CarColor;
              newEventObject.AdditionalInfo = person.AdditionalInfo;
              newEventObject.IsIdentified = true;
            }

            // BarrierSender uses the same _generateEventLock, so plate events and barrier events
            // are never raised at the same time.
            lock(_generateEventLock){
                GenerateEvent(newEventObject,needDigitalOutput);
            }
          }
        }
      }
      catch (ThreadAbortException ex){
        PlateRecognitionCommon.Logger.LogException(ex, "Process one event And Abort");
      }
      catch (Exception ex) {
        // The try wraps the whole loop, so after any logged exception this thread returns and no
        // further plates are handled until analysis is started again.
        PlateRecognitionCommon.Logger.LogException(ex, "Process one event");
      }
    }

        /// <summary>
        /// Обработчик потока препятствия
        /// </summary>
        /// <param name="param">Объект типа AutoVPRSPlugin.ChannelSettings</param>
        private void BarrierSender(Object param) {           
            // Returns without looping when param is null or barrier control is off. In those cases
            // queued commands are not read by this thread.
            try {
                // Признак того, что мы открыли шлагбаум (ждем срабатывания шлейфа ВЛ или истечения таймаута Закрытия)
                bool isWaitUpDownBarrierMode = false;
                // Время от момента когда пришла успешная команда на открытие
                DateTime startAutoBarrierMode = DateTime.UtcNow;

                if (param != null) {
                    ChannelSettings settings = param as ChannelSettings ?? new ChannelSettings();
                    // Если вообще режим не поддерживает шлагбаум, то нет смысла ждать команду
                    if (!settings.PluginBarrierControlEnabled) return;

                    // Кеширцем параметры, чтобы не читать каждый раз
                    int timeoutAutoBarrier = settings.PluginBarrierAutomaticCloseTimeDely;

                    // Each pass first checks the pending auto-close deadline, then waits for one
                    // command from the queue.
                    while (!_toBeStopBarrierCommand) {
                        // Вычисли разницу времени в секундах во сколько пришла команда на Открытие
                        if (isWaitUpDownBarrierMode) {
                            DateTime now = DateTime.UtcNow;
                            TimeSpan diff = now.Subtract(startAutoBarrierMode);
                            // With a 10-second delay and 10.3 seconds elapsed, the difference is
                            // -0.3, so the close event fires and the wait mode ends. The deadline
                            // is checked once per pass, so the close can come late by up to one
                            // dequeue wait.
                            if ((timeoutAutoBarrier - diff.TotalSeconds) <= 0) {
                                isWaitUpDownBarrierMode = false;
                                lock(_generateEventLock){
                                    // ReleaseResources sets the stop flag while holding this same
                                    // lock. Once the flag is set, this thread raises no further
                                    // events.
                                    if (!_toBeStopBarrierCommand) {
                                        GenerateEvent(new CmdDownBarrierEvent("Automatic Close By TimeOut", true), false);
                                    }
                                }
                                continue;
                            }
                        }

                        // возьми команду из очереди
                        CmdBarrierEvent barrCommand = _barrierCommandQueue.Dequeue(500);
                        if ((barrCommand != null) && (!_toBeStopBarrierCommand)) {
                          // отправляемая команда это на ОТКРЫТИЕ ШЛАГБАУМА
                          if (barrCommand is CmdUpBarrierEvent) {
                            CmdUpBarrierEvent cmdBarrierOpened;
                            cmdBarrierOpened = barrCommand as CmdUpBarrierEvent;
                            // Commands that did not come from video analysis cancel any pending
                            // auto-close and are raised unchanged.
                            if (cmdBarrierOpened.IsGeneratedAutomatic == false) {
                              // команда на шлагбаум пришла не из анализа видео
                              lock(_generateEventLock){
                                if (_toBeStopBarrierCommand) {
                                  continue;
                                }
                                isWaitUpDownBarrierMode = false;
                                GenerateEvent(cmdBarrierOpened, false);
                                                        }
                            }
                            else {
                              // команда на шлагбаум пришла из интеллектуального анализа видео.
                              // Так как нету датчика движения ВЛ, то необходимо временное отслеживание событий опознания номера.
                              lock(_generateEventLock){
                                if (_toBeStopBarrierCommand) {
                                  continue;
                                }
                                GenerateEvent(cmdBarrierOpened, false);
                              }
                              // Время команды на открытие
                              if (!settings.IsBarrierSupportAutoClose) {
                                // Only a barrier that cannot close itself starts the timer. The
                                // timer starts from the command's own EventTime, not from when it
                                // was dequeued, and each new automatic open restarts it.
                                startAutoBarrierMode = cmdBarrierOpened.EventTime; ;
                                isWaitUpDownBarrierMode = true;
                              }
                            }
                          }
                      else if (barrCommand is CmdDownBarrierEvent) {
                        // Отправка инфы о закрытии шлагбаума в тревогу
                        // В любом случае если эта команда закрытия по каким либо причинам (по ВЛ или Таймаут), значит считать шл закрит
                        lock(_generateEventLock){
                          if (_toBeStopBarrierCommand) {
                            continue;
                          }
                          // Any close command, whatever its source, ends the pending wait, so no
                          // extra timeout close follows it.
                          isWaitUpDownBarrierMode = false;
                          GenerateEvent(barrCommand as CmdDownBarrierEvent, false);
                        }
                      }
                        }
                    }
                }
            }
            catch (ThreadAbortException ex){
                PlateRecognitionCommon.Logger.LogException(ex, "Barrier EventSender Thred Aborted");
            }
            catch (Exception ex) {
                PlateRecognitionCommon.Logger.LogException(ex, "Barrier EventSender");
            }
        }

        /// <summary>
        /// Returns at once when both stop flags are already set, so repeated calls do nothing.
        /// </summary>
        public override void ReleaseResources() {
      if (_toBeStopPlateIdentificate && _toBeStopBarrierCommand)
        return;

        try{
        // Ждем завершения работы потока обработки событий
        if (!_toBeStopPlateIdentificate){
          lock (_stopPlateIdentificationRequesterLock){
            // Run sees this flag between dequeues and leaves its loop.
            _toBeStopPlateIdentificate = true;
          }

          if (_threadPlateIdentificateStopped){
            // Waits at most two minutes. The started flag is then cleared whether or not the
            // thread has ended.
            if (_threadPlateIdentificate != null && _threadPlateIdentificate.IsAlive)
              _threadPlateIdentificate.Join(120000);
            _threadPlateIdentificateStopped = false;
          }
        }

        if (!_toBeStopBarrierCommand){
          // Taking _generateEventLock waits for any GenerateEvent in progress on either worker to
          // finish. After that, BarrierSender raises no more events.
          lock (_generateEventLock){
            _toBeStopBarrierCommand = true;
          }
          if (_threadBarrierCommandStopped){
            if (_threadBarrierCommand != null && _threadBarrierCommand.IsAlive)
              _threadBarrierCommand.Join(120000);
            _threadBarrierCommandStopped = false;
          }
        }

        if (_autoSaveManager != null){
          _autoSaveManager.Stop();
        }
      }
      catch (Exception e){
        PlateRecognitionCommon.Logger.LogException(e, "Ошибка при попытке освободить ресурсы авто модуля");
      }finally{
        // Runs even when stopping failed. The queues are nulled, and StartAnalysis recreates them
        // when it finds them null.
        PlateEvents.Clear();
        PlateEvents = null;
        _barrierCommandQueue.Clear();
        _barrierCommandQueue = null;
      }
    }

    #endregion

    /// <summary> Флаг первичной инициализации (при первой инициализации модуля, а не при первом запуске аналитики). </summary>
    private bool _firstInit = true;

    #region Thread safe

    /// <summary> Объект синхронизации доступа к переменной "признак остановки потока".</summary>
    private readonly Object _stopPlateIdentificationRequesterLock = new object();

    /// <summary> Объект синхронизации доступа к методу генерации события. </summary>
    private readonly Object _generateEventLock = new object();
    /// <summary> Объект синхронизации. </summary>
    protected static readonly object _dbLock = new object();

    #endregion
    }
