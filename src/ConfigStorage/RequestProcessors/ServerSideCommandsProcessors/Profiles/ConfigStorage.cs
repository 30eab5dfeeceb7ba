/*
 * Request processors that turn authenticated client commands into actions on camera channels and
 * server services: limiting archive record rate, raising and ending external alarms, forwarding
 * external events, setting digital outputs, synchronising server time, and reporting event
 * descriptions, channel states, server time and profiles. Control enters through
 * ClientCommandProcessor.Execute, which requires a ChannelContext and passes it to CreateResponse.
 * UserRequestProcessor stores that context and calls Execute2 with itself as the ChannelContext,
 * so channel lookups in its subclasses go through VideoserverBehaviour with the authenticated
 * User's auth info. The User field must therefore be set before execution. Request parameters are
 * public fields, and the CanExecute2 overrides check them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Commands;
using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors.Profiles;

public class ArchiveRecordRateProcessor : UserRequestProcessor
{
    #region Properties

    /// <summary>
    /// Guid.Empty and -1 mark the two values as not yet supplied, and CanExecute2 rejects both
    /// defaults.
    /// </summary>
    public Guid ChannelId = Guid.Empty;
    public int Interval = -1;

    #endregion // Properties

    #region Constructors

    public ArchiveRecordRateProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour) :
        base(commonConfigReader, videoserverBehaviour)
    {
    }
    #endregion // Constructors

    #region IDiagnosticsRequestProcessor Members

    /// <summary>
    /// Returns true only when both fields have been assigned. An Interval of 0 passes, because only
    /// negative values are refused.
    /// </summary>
    public override bool CanExecute2()
    {
        if (ChannelId == Guid.Empty)
            return false;
        if (Interval < 0)
            return false;
        return true;
    }

    #endregion // IDiagnosticsRequestProcessor Members

    #region RealTimeCommandProcessorBase Implementation

    protected override object Execute2(ChannelContext rtContext)
    {
        // Runs through rtContext.ExecuteChannelCommand, which in UserRequestProcessor looks up the
        // channel with the user's auth info and throws ExecuteException if it is not found.
        var command = new LimitArchiveRecordRateCommand(ChannelId, RecordInitiatorTypes.Manual, Interval);
        rtContext.ExecuteChannelCommand(command);
        // The command produces no payload, so the response is null.
        return null;
    }

    #endregion
}

/// <summary>
/// Класс для обработки внешних команд на постановку тревоги.
/// </summary>
public class ExternalAlarmStartProcessor : ExternalAlarmProcessorBase
{
    #region Constructors

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <param name="commonConfigReader">отрывает доступ к чтению конфигурации сервера.</param>
    /// <param name="videoserverBehaviour">предоставляет событийную модели обработки запроса.</param>
    public ExternalAlarmStartProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour) :
        base(commonConfigReader, videoserverBehaviour)
    {
    }

    #endregion // Constructors

    #region ClientCommandProcessorBase Overrides

    /// <summary>
    /// Метод создает событие для команды.
    /// </summary>
    /// <returns>созданное событие.</returns>
    protected override RawEvent MakeEvent()
    {
        // The base class sets the event's Comment from Reason and wraps it in a channel event, so
        // this override supplies only the event type.
        return new ExternalAlarmStartEvent();
    }

    #endregion // ClientCommandRamSavedProcessor Members
}

/// <summary>
/// Ends an external alarm. It differs from ExternalAlarmStartProcessor only in the event returned
/// by MakeEvent.
/// </summary>
public class ExternalAlarmEndProcessor : ExternalAlarmProcessorBase
{
    #region Constructors

    public ExternalAlarmEndProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour) :
        base(commonConfigReader, videoserverBehaviour)
    {
    }

    #endregion // Constructors

    #region ClientCommandProcessorBase Overrides

    protected override RawEvent MakeEvent()
    {
        return new ExternalAlarmEndEvent();
    }

    #endregion // ClientCommandRamSavedProcessor Members
}

/// <summary>
/// Shared validation and dispatch for alarm start and end requests. Subclasses supply only the
/// concrete event via MakeEvent.
/// </summary>
public abstract class ExternalAlarmProcessorBase : UserRequestProcessor
{
    #region Properties

    /// <summary>
    /// Reason becomes the event Comment. TimeStamp is a raw string that CanExecute2 tries to parse
    /// into EventTime.
    /// </summary>
    public string Reason;
    public Guid ChannelId;
    public string TimeStamp;
    public DateTime? EventTime { get; set; }

    #endregion // Properties

    #region Constructors

    protected ExternalAlarmProcessorBase(ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour) :
        base(commonConfigReader, videoserverBehaviour)
    {
    }

    #endregion // Constructors

    #region ClientCommandRamSavedProcessor Overrides

    public override bool CanExecute2()
    {
        if (ChannelId == Guid.Empty)
            return false;
        // If GetCommonConfig returns null, the null-conditional makes channel null and the check
        // below returns false.
        var channel = CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(ChannelId);
        // The channel must exist in the configuration, must not be disabled there, and must also
        // be enabled according to CameraStatisticsContextFactory.
        if (channel == null || channel.IsDisabled || !CameraStatisticsContextFactory.IsChannelEnabled(ChannelId))
            return false;
        // A TimeStamp that cannot be parsed does not reject the request. EventTime simply keeps
        // its previous value, which is null by default.
        if (RawRequestProcessor.TryParseUtcTime(TimeStamp, out var resultDateTime))
            EventTime = resultDateTime;
        return true;
    }

    /// <summary>
    /// Called once per Execute2 to create a new event instance.
    /// </summary>
    protected abstract RawEvent MakeEvent();

    #endregion // ClientCommandRamSavedProcessor Members

    #region RealTimeCommandProcessorBase Overrides

    /// <summary>
    /// Looks up the channel with the user's auth info. An unknown or inaccessible channel throws
    /// ExecuteException rather than returning null.
    /// </summary>
    protected override object Execute2(ChannelContext rtContext)
    {
        var channel = rtContext.GetRealTimeCameraChannel(ChannelId);
        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", ChannelId));

        // If the channel's receiver is not a ServerEventReceiver, no event is generated and the
        // method still returns null without error.
        var eventReceiver = channel.EventReceiver as ServerEventReceiver;

        if (eventReceiver != null)
        {
            var event_IPDE = MakeEvent();
            event_IPDE.Comment = Reason;
            // The event is attributed to the WebClient system initiator, not to the requesting
            // user.
            var coreEvent = CoreEvent.CreateChannelEvent(ChannelId, event_IPDE,
                EventInitiatorFactory.GetInitiator(SystemInitiatorTypes.WebClient));

                eventReceiver.GenerateEvent(coreEvent);
        }

        return null;
    }

    #endregion // RealTimeCommandProcessorBase Members
}

/// <summary>
/// Класс для обработки внешних событий.
/// </summary>
public class ExternalEventProcessor : UserRequestProcessor
{
    #region Properties

    /// <summary>
    /// Название устройства.
    /// </summary>
    public string SystemName;

    /// <summary>
    /// Описание доп. информации тревоги.
    /// </summary>
    public string Information;

    /// <summary>
    /// Код тревоги.
    /// </summary>
    public int EventCode;

    /// <summary>
    /// Идентификатор целевого канала.
    /// </summary>
    public Guid ChannelId;

    #endregion // Properties
    #region Constructors

    /// <summary>
    /// Инициализирует экземпляр класса.
    /// </summary>
    /// <param name="commonConfigReader">Отрывает доступ к чтению конфигурации сервера.</param>
    /// <param name="videoserverBehaviour">Предоставляет событийную модели обработки запроса.</param>
    public ExternalEventProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour):
        base(commonConfigReader, videoserverBehaviour)
    {
    }

    #endregion // Constructors

    #region IDiagnosticsRequestProcessor Members

    /// <summary>
    /// At least one of SystemName and Information must be non-empty. EventCode is not checked, so 0
    /// is accepted.
    /// </summary>
    public override bool CanExecute2()
    {
        if (ChannelId == Guid.Empty)
            return false;
        if (string.IsNullOrEmpty(SystemName) && string.IsNullOrEmpty(Information))
            return false;
        var channel = CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(ChannelId);
        // These are the same configuration and enablement checks as in
        // ExternalAlarmProcessorBase.CanExecute2.
        if (channel == null || channel.IsDisabled || !CameraStatisticsContextFactory.IsChannelEnabled(ChannelId))
            return false;
        return true;
    }

    #endregion // IDiagnosticsRequestProcessor Members

    #region RealTimeCommandProcessorBase Implementation

    /// <summary>
    /// Copies the three request fields into a new ExternalEvent. Unlike the alarm processors, no
    /// Comment is set.
    /// </summary>
    private RawEvent MakeEvent()
    {

        var dataEvent = new ExternalEvent
        {
            SystemName = SystemName,
            Information = Information,
            EventCode = EventCode
        };
        return dataEvent;
    }

    /// <summary>
    /// Follows the same path as the alarm base: a missing channel throws, and a receiver that is
    /// not a ServerEventReceiver makes it a silent no-op.
    /// </summary>
    protected override object Execute2(ChannelContext rtContext)
    {
        var channel = rtContext.GetRealTimeCameraChannel(ChannelId);
        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", ChannelId));

        var eventReceiver = channel.EventReceiver as ServerEventReceiver;

        if (eventReceiver != null)
        {
            var event_IPDE = MakeEvent();
            var coreEvent = CoreEvent.CreateChannelEvent(ChannelId, event_IPDE,
                EventInitiatorFactory.GetInitiator(SystemInitiatorTypes.WebClient));
                eventReceiver.GenerateEvent(coreEvent);
        }

        return null;
    }

    #endregion
}

/// <summary>
/// Root of every processor here. Execute is sealed, so subclasses implement CreateResponse and
/// receive the context already cast to ChannelContext.
/// </summary>
public abstract class ClientCommandProcessor : Gardalor.ClientServer.RemoteClientControl.Processors.CommandProcessorBase
{
    #region Properties

    /// <summary>
    /// Set once in the constructor. Subclasses read validation and channel data from it.
    /// </summary>
    protected ICommonConfigReader CommonConfigReader { get; }

    #endregion // Properties

    #region Constructors

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <param name="commonConfigReader">отрывает доступ к чтению конфигурации сервера.</param>
    protected ClientCommandProcessor(ICommonConfigReader commonConfigReader)
    {
        CommonConfigReader = commonConfigReader;
    }

    #endregion // Constructors

    #region ClientCommandRamSavedProcessor Members

    /// <summary>
    /// Default accepting any input. Subclasses with required fields override it.
    /// </summary>
    public override bool CanExecute2()
    {
        return true;
    }

    #endregion // ClientCommandRamSavedProcessor Members

    #region ClientCommandProcessorBase Members

    /// <returns>всегда true.</returns>
    public override bool RequiresAuthentication()
    {
        return true;
    }

    /// <summary>
    /// Метод вызывает метод выполнения из созданного дочернего класса.
    /// </summary>
    /// <param name="context">контектс исполнения.</param>
    /// <returns>результат выполнения команды.</returns>
    public sealed override object Execute(CommandProcessorExecContext context)
    {
        // Any execution context that does not also implement ChannelContext is refused with
        // GardalorException before CreateResponse runs.
        var command_IPDE = context as ChannelContext;
        if (command_IPDE == null)
            throw new GardalorException("Не верный формат контектса исполнения клиентской команды.");
                    return this.CreateResponse(command_IPDE);
    }

    /// <summary>
    /// Receives the validated ChannelContext and returns the response object, or null when there is
    /// nothing to return.
    /// </summary>
    protected abstract object CreateResponse(ChannelContext context);

    #endregion
}

/// <summary>
/// Lists the registered event types that a client may see, with their names and availability modes.
/// </summary>
public class EventDescriptionsProcessor: ClientCommandProcessor
{
    #region Constructors

    public EventDescriptionsProcessor(ICommonConfigReader commonConfigReader) : base(commonConfigReader)
    {
    }

    #endregion //Constructors

    #region RealTimeCommandProcessorBase Implementation

    protected override object CreateResponse(ChannelContext context)
    {
        // Enumerates the event descriptions held by the AnalystRegistry singleton, keyed by entry.
        var descriptions = AnalystRegistry.Instance().EventDescriptions;
        var eventInfos = new List<EventInfo>();
        foreach (var description in descriptions)
        {
            // Re-reads each entry by its key. An entry that cannot be found is skipped instead of
            // failing the whole response.
            if (!descriptions.TryGetValue(description.Key, out var eventDescription))
                continue;
            if (eventDescription == null)
                continue;
            // Entries are skipped when null, when their event type is not visible, or when they
            // have no GUI name.
            if (!EventAvailabilityHelper.IsEventTypeVisible(eventDescription.EventType))
                continue;
            if (string.IsNullOrEmpty(eventDescription.GUIName))
                continue;
            // Converts the description's SaveMode into the availability modes reported over HTTP.
            var httpAvailabilityModes = EventAvailabilityHelper.GetHttpEventAvailabilityModes(eventDescription.SaveMode);
            var eventInfo = new EventInfo
            {
                Id = eventDescription.GUID,
                GuiName = eventDescription.GUIName,
                AvailabilityModes = httpAvailabilityModes
            };
            eventInfos.Add(eventInfo);
        }
        // The order of the list follows the enumeration order of the descriptions.
        return eventInfos;
    }

    #endregion
}

/// <summary>
/// Reports the live state of each channel the requesting user may view.
/// </summary>
public class ChannelStatesProcessor : UserRequestProcessor
{
    #region Constructors

    public ChannelStatesProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour) :
        base(commonConfigReader, videoserverBehaviour)
    {
    }

    #endregion // Constructors

    #region RealTimeCommandProcessorBase Implementation

    protected override object Execute2(ChannelContext context)
    {
        // The result is used without a null check, so a missing config would throw here.
        var commonConfig = this.CommonConfigReader.GetCommonConfig();
        // Keeps only enabled channels for which the user has both archive and real-time rights.
        // Losing either right hides the channel.
        var channels = (
            from channel in commonConfig.ChannelsConfig.SecChannels 
            where !channel.IsDisabled 
            where commonConfig.IsGrantedArchiveForUser(User, channel.Id) 
            where commonConfig.IsGrantedRtForUser(User, channel.Id) 
            select channel.Id).ToArray();

        var channelStates = new List<ChannelState>();

        foreach (var id in channels)
        {
            // This is the user-scoped lookup. Configured channels with no real-time channel are
            // skipped.
            var channel = context.GetRealTimeCameraChannel(id);
            if (channel == null)
                continue;

            // Works from a copy of the stream states, turning each key and value pair into a
            // Stream.
            var allStreamStates = channel.State
                .GetStreamStateCopy()
                .Select(pair => new Stream(pair.Key, pair.Value))
                .ToArray();

            // Each entry combines the archive recording flag, all stream states and the analog
            // camera connection flag.
            var state = new ChannelState(
                id,
                channel.State.ArchiveRec,
                allStreamStates,
                channel.State.IsAnalogCameraConnected);

            channelStates.Add(state);
        }

        return channelStates;
    }

    #endregion
}

/// <summary>
/// Returns the server's current time as text.
/// </summary>
public class ServerTimeProcessor : ClientCommandProcessor
{
    // The server can be located anywhere in the world. We need the time in Russian format
    // independent of the regional settings on the server.
    private readonly System.Globalization.CultureInfo _ruRuCultureInfo =
        System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    #region Constructors

    public ServerTimeProcessor(
        ICommonConfigReader commonConfigReader) :
        base(commonConfigReader)
    {
    }

    #endregion // Constructors

    #region RealTimeCommandProcessorBase Implementation

    protected override object CreateResponse(ChannelContext context)
    {
        // DateTime.ToString with only a culture uses the general "G" pattern, which for ru-RU
        // gives day.month.year followed by 24-hour time. The string does not mark the value as
        // UTC.
        var time = DateTime.UtcNow;
        var result = time.ToString(_ruRuCultureInfo);
        return result;
    }

    #endregion
}

/// <summary>
/// ChannelContext used outside a user request. Channels come from CameraStatisticsContextFactory,
/// with no per-user access check.
/// </summary>
internal class ChannelCommandExecutor : IService, CommandProcessorExecContext, ChannelContext
{
    private readonly IMcLogger _logger;

    public IMcLogger Logger => _logger;

    public ChannelCommandExecutor(IMcLogger logger)
    {
        _logger = logger;
    }

    #region IExecuteService Members
    /// <summary>
    /// A missing channel throws ExecuteException. Otherwise the command runs with false as the
    /// second ExecCommand argument.
    /// </summary>
    public void ExecuteChannelCommand(ChannelCommand channelCommand)
    {
        var channelId = channelCommand.ChannelId;
        var channel = GetRealTimeCameraChannel(channelId);
        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", channelId));
        else
            channel.ExecCommand(channelCommand, false);
    }

    #endregion // IExecuteService Members
    #region IApplicationContext Members

    public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
    {
        return CameraStatisticsContextFactory.GetServerRealTimeCameraChannel(channelId);
    }

    #endregion
}

/// <summary>
/// Sets one digital output port on a channel.
/// </summary>
public class DigitalOutputProcessor : UserRequestProcessor
{
    #region Properties

    /// <summary>
    /// Номер порта.
    /// </summary>
    public int OutputIndex;

    /// <summary>
    /// Состояние порта 1\0.
    /// </summary>
    public int OutputValue;

    /// <summary>
    /// Guid канала.
    /// </summary>
    public Guid ChannelId = Guid.Empty;

    #endregion // Properties

    #region Constructors

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <param name="commonConfigReader">отрывает доступ к чтению конфигурации сервера.</param>
    /// <param name="videoserverBehaviour">предоставляет событийную модели обработки запроса.</param>
    public DigitalOutputProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour) :
        base(commonConfigReader, videoserverBehaviour)
    {
    }

    #endregion // Constructors

    #region RealTimeCommandProcessorBase Implementation

    /// <summary>
    /// OutputIndex and OutputValue go to the device unchecked. This path passes true as the second
    /// ExecCommand argument, unlike ExecuteChannelCommand, which passes false.
    /// </summary>
    protected override object Execute2(ChannelContext rtContext)
    {
        var channel = rtContext.GetRealTimeCameraChannel(ChannelId);
        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", ChannelId));
        var command = new SetDigitalOutputCommand(OutputIndex, OutputValue);
        channel.ExecCommand(command, true);
        return null;
    }

    #endregion
}

/// <summary>
/// Sets the server clock from a client-supplied value.
/// </summary>
public class TimeSyncProcessor : ClientCommandProcessor
{
    #region Properties

    public DateTime Time;

    #endregion // Properties

    #region Constructors

    public TimeSyncProcessor(
             ICommonConfigReader commonConfigReader):
    base(commonConfigReader)
    {
    }

    #endregion // Constructors

    #region IDiagnosticsRequestProcessor Members

    public override bool CanExecute2()
    {
        // An unassigned Time equals default(DateTime), which is DateTime.MinValue. Any other value
        // is accepted.
        return Time != default(DateTime);
    }

    #endregion // DiagnosticsRequestProcessorBase Members

    #region RealTimeCommandProcessorBase Implementation

    protected override object CreateResponse(ChannelContext context)
    {
        // Time is passed to SetUTCTime as given. Its DateTime.Kind is not checked.
        AnalystRegistry.GetApp().GetTimeManager().SetUTCTime(Time);
        return null;
    }

    #endregion
}

/// <summary>
/// Команда управления. Пришедшая от клиента.
/// </summary>
public abstract class UserRequestProcessor : ClientCommandProcessor, IService, CommandProcessorExecContext, ChannelContext
{
    #region Properties

    /// <summary>
    /// Служит пользователем аутентифицированным в методе IsAuthenticate обработки запроса.
    /// </summary>
    public User User;

    /// <summary>
    /// Delegates to the context stored by CreateResponse. Before CreateResponse runs, _context is
    /// null and reading Logger throws.
    /// </summary>
    IMcLogger CommandProcessorExecContext.Logger => ((CommandProcessorExecContext)_context).Logger;

    #endregion // Properties

    #region Constructors

    /// <summary>
    /// Инициализирует экземпляр класса.
    /// </summary>
    /// <param name="commonConfigReader">Отрывает доступ к чтению конфигурации сервера.</param>
    /// <param name="videoserverBehaviour">Предоставляет событийную модели обработки запроса.</param>
    protected UserRequestProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour):
        base(
        commonConfigReader)
    {
        // Used by every channel lookup together with the User's auth info.
        _videoserverBehaviour = videoserverBehaviour;
    }

    #endregion // Constructors

    #region ClientServerCommandProcessorBase Implementation

    #region RealTimeCommandProcessorBase Implementation

    /// <summary>
    /// Stores the incoming context, then passes this instead of it. Subclass channel lookups
    /// therefore run through the user-scoped methods below, not through the caller's context.
    /// </summary>
    protected override sealed object CreateResponse(ChannelContext context)
    {
        _context = context;
                    return this.Execute2(this);
    }

    #endregion // RealTimeCommandProcessorBase Implementation
    #region IApplicationContext Members

    /// <summary>
    /// Mirrors ChannelCommandExecutor.ExecuteChannelCommand, but the channel is resolved for the
    /// current user.
    /// </summary>
    void ChannelContext.ExecuteChannelCommand(ChannelCommand channelCommand)
    {
        var channelId = channelCommand.ChannelId;
        var channel = GetRealTimeCameraChannel(channelId);
        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", channelId));
        else
            channel.ExecCommand(channelCommand, false);
    }

    RealTimeCameraChannel ChannelContext.GetRealTimeCameraChannel(Guid channelId)
    {
        return GetRealTimeCameraChannel(channelId);
    }

    #endregion // IApplicationContext Members

    #endregion

    #region IPrivate Members

    /// <summary>
    /// Возвращает канал для выполнения команд.
    /// </summary>
    /// <param name="channelId">Идентификатор камеры.</param>
    /// <returns>Veb-канал команд.</returns>
    private RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
    {
        // User must be assigned before any lookup. A null User throws NullReferenceException here.
        var userAuthInfo = this.User.GetAuthInfo();
        return _videoserverBehaviour.GetRtChannel(channelId, userAuthInfo);
    }

    private readonly VideoserverBehaviour _videoserverBehaviour;
    /// <summary>
    /// Written on every CreateResponse call. It is read only by the Logger implementation.
    /// </summary>
    private ChannelContext _context;

    #endregion // IPrivate Members

    #region RealTimeCommandProcessorBase Implementation

    /// <summary>
    /// Receives this processor as the ChannelContext.
    /// </summary>
    protected abstract object Execute2(ChannelContext rtContext);

    #endregion
}

/// <summary>
/// Команда гетпрофилей для сеточника.
/// </summary>
class ProfileListProcessor : UserRequestProcessor
{
    /// <summary>
    /// Сервис провайдинга.
    /// </summary>
    private readonly IConfigService _configService;

    #region Properties

    /// <summary>
    /// Only an explicit true returns full profiles. Both false and null return the Id and Name
    /// summary.
    /// </summary>
    public bool? WithGrids = false;

    #endregion // Properties

    #region Constructors

    public ProfileListProcessor(
        ICommonConfigReader commonConfigReader,
        VideoserverBehaviour videoserverBehaviour,
        IConfigService serverProvidingService) :
        base(commonConfigReader, videoserverBehaviour)
    {
        // Supplies the config provider used to build a per-user configuration.
        _configService = serverProvidingService;
    }
    #endregion // Constructors

    #region RealTimeCommandProcessorBase Implementation

    protected override object Execute2(ChannelContext rtContext)
    {
        var authInfo = this.User.GetAuthInfo();
        var configProvider = _configService.ConfigProvider;
        // A null result means no configuration could be built for this user and is reported as
        // ExecuteException.
        var commonConfig = configProvider.TryGetConfigForUser(authInfo, string.Empty, true);
        if (commonConfig == null)
            throw new ExecuteException($"Failed to get config for user {authInfo.UserName}");
        var profilesProvider = new ProfileProvider(commonConfig);
        // Profiles are selected by the user's group, from the configuration built for this user.
        var profiles = profilesProvider.GetProfiles(User.Group);

        if (WithGrids != true)
        {
            // The projection to MapInfo keeps only Id and Name and drops grid type and cells.
            var result = profiles.Select(profile => new MapInfo
            {
                Id = profile.Id,
                Name = profile.Name
            });
            return result.ToList();
        }
        // Returned as received from ProfileProvider.
        return profiles;
    }

    #endregion // RealTimeCommandProcessorBase Members
}

namespace ConfigStorage.RequestProcessors.ServerSideCommandsProcessors.Profiles
{
    /// <summary>
    /// One cell of a profile grid, pairing a position with the camera shown there.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ProfileCell
    {
        /// <summary>
        /// Положение ячейки в профиле.
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Guid камеры в ячейке.
        /// </summary>
        public Guid CameraId { get; set; }
    }
}

namespace ConfigStorage.RequestProcessors.ServerSideCommandsProcessors.Profiles
{
    /// <summary>
    /// Id and Name summary of a profile, returned by ProfileListProcessor when grids are not
    /// requested.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MapInfo
    {
        /// <summary>
        /// Ид профиля.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Название профиля.
        /// </summary>
        public string Name { get; set; }
    }
}

namespace ConfigStorage.RequestProcessors.ServerSideCommandsProcessors.Profiles
{
    /// <summary>
    /// Full profile returned when grids are requested, with its grid type and camera cells.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class Profile
    {
        /// <summary>
        /// Ид профиля.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Название профиля.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Тип сетки для профиля.
        /// </summary>
        public GridTypes GridType { get; set; }
        /// <summary>
        /// Ячейки в профиле.
        /// </summary>
        public List<ProfileCell> Cells { get; set; }
    }
}
