/*
 * Handles the raw "command" HTTP request. The "type" query parameter selects a command processor
 * class from a static table, and the processor is built by reflection. Its public fields are
 * filled from the remaining parameters, and it is then run on the server or forwarded to a remote
 * client. Process calls TryPrepareProcessor first because that step creates the response wrapper
 * and the processor every later step uses. Failures are reported through the wrapper, and
 * CmdRequestProcessor registers the same behaviour under the name "cmd".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using ConfigStorage.RequestProcessors;

using Localization;

#region Process XML requests

[RawRequestProcessorRegInfo(
    RequestName = "command",
    RequestProcessorType = typeof(CommandRequestProcessor),
    NeedAuth = true)]
internal class CommandRequestProcessor : RequestProcessorBase
{
    #region Static Members

    /// <summary>
    /// Словарь типов обработчиков
    /// </summary>
    private static readonly Dictionary<string, Type> ProcessorsTypes = new Dictionary<string, Type>();

    #endregion // Static Members

    #region Statics

    /// <summary>
    /// Инициализация обработчиков
    /// </summary>
    static CommandRequestProcessor()
    {
        // Keys must be lowercase because GetProcessorType lowercases the incoming type before
        // lookup; for example, type=GetTime finds ServerTimeProcessor. A duplicate key would make
        // Add throw inside the static constructor, leaving the class unusable.
        ProcessorsTypes.Add("getprofiles", typeof(MapListProcessor));                                   // Получение всех профилей
        ProcessorsTypes.Add("externalalarmstart", typeof(AlarmStartEventProcessor));                    // Внешнее событие регистрации тревоги - начало
        ProcessorsTypes.Add("externalalarmend", typeof(AlarmEndEventProcessor));                        // Внешнее событие регистрации тревоги - конец
        ProcessorsTypes.Add("recording", typeof(RecordingToggleCommand));                               // Регистрация тревоги
        ProcessorsTypes.Add("recordingondevice", typeof(RecordingModeCommand));                         // Регистрация тревоги на устройстве
        ProcessorsTypes.Add("settime", typeof(TimeSyncProcessor));                                      // Установка системного времени на ВС
        ProcessorsTypes.Add("findarchive", typeof(CheckArchiveCommand));                                // Поиск интервала доступного архива
        ProcessorsTypes.Add("gettime", typeof(ServerTimeProcessor));                                    // Запрос текущего времени системы
        ProcessorsTypes.Add("getchannelsstates", typeof(ChannelStatesProcessor));                       // Запрос информации о состоянии АРМ
        ProcessorsTypes.Add("disablelimitarchiverecordrate", typeof(ArchiveRecordRateCommand));         // Перезапуск сервера с настройкой некратковременного выключения записи
        ProcessorsTypes.Add("getallregisteredevents", typeof(EventListProcessor));                      // Запрос всех событий, зафиксированных сервером текущего активного архива
        ProcessorsTypes.Add("createarchivemark", typeof(ArchiveMarkCommand));                           // Уставноить закладку в архив камеры
        ProcessorsTypes.Add("generateexternalevent", typeof(ExternalEventProcessor));                   // Генерация тревоги
        ProcessorsTypes.Add("setdeviceoutput", typeof(SetDigitalOutputProcessor));                      // Управление выходом устройства
        ProcessorsTypes.Add("setprofile", typeof(SetProfileProcessor));                                  // Установка профиля
        ProcessorsTypes.Add("cleargrid", typeof(ClearGridProcessor));                                    // Выключить схему
        ProcessorsTypes.Add("getgrids", typeof(GetAvailableGridsProcessor));                             // Получить доступные схемы
        ProcessorsTypes.Add("getcurrentgrid", typeof(GetGridInfoProcessor));                             // Получить информацию о текущей схеме
        ProcessorsTypes.Add("setgrid", typeof(SetGridProcessor));                                        // Установить схему
        ProcessorsTypes.Add("setcell", typeof(SetViewerInCellProcessor));                                // Вывод изображения в ячейку текущей схемы
        ProcessorsTypes.Add("clearcell", typeof(RemoveViewerInCellProcessor));                           // Очистка ячейки на текущей схеме
        ProcessorsTypes.Add("setguardian", typeof(SetGuardianModeProcessor));                            // Установка/Сброс режима Охрана
    }

    #endregion Statics

    #region Fields

    private readonly IMcLogger m_logger;

    /// <summary>
    /// m_processor, m_networkId and m_responseHelper hold per-request state set in
    /// TryPrepareProcessor and read by CreateProcessor and Process.
    /// </summary>
    private CommandProcessorBase m_processor;

    private int m_networkId;

    private ResponseWrapper m_responseHelper;

    private readonly IAuthorizator m_authorizator;

    private readonly ISingleServerConfigService m_serverProvidingService;

    private readonly IConfigStorageService m_configStorageService;

    private readonly CommandContext m_videoserverBehaviour;

    private readonly ArchiveFramesReceiverFabric m_archiveFramesReceiverFabric;

    /// <summary>
    /// ru-RU formatting governs how int, double and DateTime parameter values are parsed in
    /// FillProcessorFields.
    /// </summary>
    private readonly CultureInfo m_cultureInfo = CultureInfo.GetCultureInfo("ru-RU");

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Only serverProvidingService is null-checked. The other dependencies are stored as given and
    /// used later by the reflection-built processors, the remote client dispatcher and user lookup.
    /// </summary>
    public CommandRequestProcessor(
        IAuthorizator authorizator, 
        ISingleServerConfigService serverProvidingService, 
        IConfigStorageService configStorageService, 
        CommandContext videoserverBehaviour, 
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric)
    {
        if (serverProvidingService == null)
        {
            throw new ArgumentNullException("serverProvidingService");
        }

        this.m_authorizator = authorizator;
        this.m_serverProvidingService = serverProvidingService;
        this.m_configStorageService = configStorageService;
        this.m_videoserverBehaviour = videoserverBehaviour;
        this.m_archiveFramesReceiverFabric = archiveFramesReceiverFabric;

        // The ExternalCommands logger records each accepted, rejected or failed request by its raw
        // URL.
        ApplicationLog.SetPattern("ExternalCommands", "[%date]%n%message%n%n");
        m_logger = ApplicationLog.GetLogger("ExternalCommands");
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Responses are sent whole rather than chunked, the connection is not kept alive, and text is
    /// UTF-8. The base default headers are applied after these settings.
    /// </summary>
    protected override void PrepareResponseHeaders()
    {
        m_response.SendChunked = false;
        m_response.KeepAlive = false;
        m_response.ContentEncoding = Encoding.UTF8;
        base.ApplyDefaultHeaders();
    }

    /// <summary>
    /// The response wrapper is built before any check so every rejection path can report through
    /// it. networkId is parsed before CreateProcessor because it selects the client config given to
    /// server-side processors; a non-numeric value leaves it 0. Returns false after writing an
    /// unknown-command or bad-arguments response.
    /// </summary>
    private bool TryPrepareProcessor()
    {
        Type processorType = GetProcessorType();
        m_responseHelper = CreateResponseWrapper();
        if (processorType == null)
        {
            m_logger.LogInfo(string.Format("Запрос {0} отклонен. Неизвестная команда.", m_request.RawUrl));
            m_responseHelper.HandleUnknownCommandFail();
            return false;
        }

        if (m_parameters.ContainsKey("networkId"))
        {
            int.TryParse(m_parameters["networkId"], out m_networkId);
        }

        m_processor = CreateProcessor(processorType);
        if (m_processor.ParseAndCheckArguments())
        {
            return true;
        }

        m_logger.LogInfo(string.Format("Запрос {0} отклонен. Неверные аргументы.", m_request.RawUrl));
        m_responseHelper.HandleArgumentsFail();
        return false;
    }

    /// <summary>
    /// Returns null both when the type parameter is absent and when its lowercased value is not in
    /// the table.
    /// </summary>
    private Type GetProcessorType()
    {
        Type type;
        string key;
        if (!m_parameters.TryGetValue("type", out key) || !ProcessorsTypes.TryGetValue(key.ToLowerInvariant(), out type))
        {
            return null;
        }

        return type;
    }

    /// <summary>
    /// Tries constructors in a fixed order: parameterless, then one taking the CommandContext, then
    /// one taking the archive frames receiver factory and the CommandContext. A
    /// MissingMethodException from the last attempt propagates. Server-side processors then receive
    /// the client common config for this endpoint and network id, before their fields are filled.
    /// </summary>
    private CommandProcessorBase CreateProcessor(Type type)
    {
        CommandProcessorBase commandProcessor = null;

        try
        {
            commandProcessor = (CommandProcessorBase)Activator.CreateInstance(type);
        }
        catch (MissingMethodException)
        {
            if (commandProcessor != null)
            {
                throw;
            }

            try
            {
                commandProcessor = (CommandProcessorBase)Activator.CreateInstance(
                    type, 
                    new object[] { this.m_videoserverBehaviour });
            }
            catch (MissingMethodException)
            {
                if (commandProcessor != null)
                {
                    throw;
                }

                commandProcessor = (CommandProcessorBase)Activator.CreateInstance(
                    type,
                    this.m_archiveFramesReceiverFabric,
                    this.m_videoserverBehaviour);
            }
        }

        var startRtTranslationProcessor = commandProcessor as ServerCommandProcessorBase;
        if (startRtTranslationProcessor != null)
        {
            startRtTranslationProcessor.CommonConfig = ClientConfigProvider.Instance
                .GetClientCommonConfig(m_endPoint, m_networkId);
        }

        FillProcessorFields(type, commandProcessor);
        return commandProcessor;
    }

    /// <summary>
    /// Matches each query parameter to a public instance field whose lowercased name equals the key
    /// exactly as sent. A field named ChannelId is set by channelid but not by channelId. Values
    /// that fail to parse, and fields of unlisted types, leave the field untouched.
    /// </summary>
    private void FillProcessorFields(IReflect type, CommandProcessorBase commandProcessor)
    {
        FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (KeyValuePair<string, string> keyValuePair in m_parameters)
        {
            FieldInfo propertyField = fields.FirstOrDefault(a => a.Name.ToLowerInvariant() == keyValuePair.Key);
            if (propertyField == null)
            {
                continue;
            }

            if (propertyField.FieldType == typeof(string))
            {
                // String values are lowercased before assignment, so processors see lowercase
                // text.
                propertyField.SetValue(commandProcessor, keyValuePair.Value.ToLowerInvariant());
            }
            else if (propertyField.FieldType == typeof(int))
            {
                int val;
                if (int.TryParse(
                        keyValuePair.Value, 
                        NumberStyles.Integer, 
                        m_cultureInfo.NumberFormat, 
                        out val))
                {
                    propertyField.SetValue(commandProcessor, val);
                }
            }
            else if (propertyField.FieldType == typeof(double))
            {
                double val;
                // Currency style with ru-RU formats accepts a decimal comma and group separators,
                // so 12,5 becomes 12.5.
                if (double.TryParse(
                        keyValuePair.Value, 
                        NumberStyles.Currency, 
                        m_cultureInfo.NumberFormat, 
                        out val))
                {
                    propertyField.SetValue(commandProcessor, val);
                }
            }
            else if (propertyField.FieldType == typeof(Guid))
            {
                Guid val;
                if (Guid.TryParse(keyValuePair.Value, out val))
                {
                    propertyField.SetValue(commandProcessor, val);
                }
            }
            else if (propertyField.FieldType == typeof(DateTime) || propertyField.FieldType == typeof(DateTime?))
            {
                DateTime val;
                // Dates follow ru-RU day-first patterns. A value without an offset is taken as
                // UTC, and one with an offset is converted to UTC.
                if (DateTime.TryParse(
                        keyValuePair.Value, 
                        m_cultureInfo.DateTimeFormat, 
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, 
                        out val))
                {
                    propertyField.SetValue(commandProcessor, val);
                }
            }
            else if (propertyField.FieldType == typeof(bool?))
            {
                bool val;
                if (bool.TryParse(keyValuePair.Value, out val))
                {
                    propertyField.SetValue(commandProcessor, val);
                }
            }
        }

        // After the parameters are applied, the first public field of type User receives the user
        // authenticated for this request's endpoint.
        FieldInfo authInfoField = fields.FirstOrDefault(a => a.FieldType == typeof(User));
        if (authInfoField != null)
        {
            authInfoField.SetValue(commandProcessor, m_authorizator.TryGetAuthenticatedUser(m_endPoint));
        }
    }

    private ResponseWrapper CreateResponseWrapper()
    {
        return ResponseWrapper.Create(base.WriteResponse, m_parameters);
    }

    /// <summary>
    /// A failed preparation has already written its response, so Process just returns. Server-side
    /// processors execute locally, and client-side ones go through RemoteClientCommandDispatcher to
    /// the remote client for this endpoint. A processor of neither kind leaves the body null and
    /// still gets a success response.
    /// </summary>
    public override void Process()
    {
        object responseBody = null;

        try
        {
            if (!TryPrepareProcessor())
            {
                return;
            }

            var clientside = m_processor as ClientSideProcessor;
            var cameraside = m_processor as ServerCommandProcessorBase;
            if (cameraside != null)
            {
                responseBody = cameraside.Execute();
            }

            if (clientside != null)
            {
                var executor = new RemoteClientCommandDispatcher(m_serverProvidingService, m_configStorageService);
                responseBody = executor.ExecuteClientSideProcessor(clientside, m_endPoint);
            }
        }
        catch (Exception ex)
        {
            // A specific response is written when the client was not found and a generic failure
            // otherwise. The exception is then rethrown to the caller, which skips the success
            // response below.
            m_logger.LogInfo(string.Format("Произошла ошибка при обработке запроса {0}.", m_request.RawUrl));
            if (ex is ClientNotFoundExecuteException)
            {
                m_responseHelper.HandleNotFoundClientFail();
            }
            else
            {
                m_responseHelper.RespondFail();
            }

            throw;
        }

        m_responseHelper.RespondSucccess(responseBody);
        m_logger.LogInfo(string.Format("Запрос {0} успешно обработан.", m_request.RawUrl));
    }

    #endregion Methods
}

#region Class CmdRequestProcessor

[RawRequestProcessorRegInfo(
    RequestName = "cmd",
    RequestProcessorType = typeof(CmdRequestProcessor),
    NeedAuth = true)]
internal class CmdRequestProcessor : CommandRequestProcessor
{
    #region Constructors and Destructors

    /// <summary>
    /// Adds no behaviour of its own; its attribute registers the inherited processing under the
    /// request name cmd.
    /// </summary>
    public CmdRequestProcessor(
        IAuthorizator authorizator,
        ISingleServerConfigService serverProvidingService, 
        IConfigStorageService configStorageService,
        CommandContext videoserverBehaviour,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric)
        : base(
        authorizator, 
        serverProvidingService, 
        configStorageService, 
        videoserverBehaviour,
        archiveFramesReceiverFabric)
    {
    }

    #endregion // Constructors and Destructors
}

#endregion Class CmdRequestProcessor

#endregion Process XML requests
