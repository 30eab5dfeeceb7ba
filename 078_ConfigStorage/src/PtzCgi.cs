/*
 * Handles an HTTP "ptz" request for a camera channel. It checks the user and the channel, then
 * either forwards the request to the server that owns the channel or runs a pan/tilt/zoom command
 * on the local real-time channel. PtzHandlerBase does the channel validation and the forwarding,
 * trying the local URL first and falling back to the external one. PtzRequestHandler.Execute turns
 * the "command" parameter into a PtzCommand and routes it: continuous commands are checked against
 * camera capabilities and may schedule an automatic stop, query commands wait for their reply
 * event and serialize it, and the rest run at once and answer "OK". Pending automatic stops are
 * shared by all requests through a static dictionary keyed by channel GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Localization;
using ServerCore.Config;
using Gardalor.Config;
using ServerLib;


/// <summary>
/// Base for PTZ handlers: validates the requested channel against the current configuration and
/// proxies requests for non-local channels to their server.
/// </summary>
abstract class PtzHandlerBase : CgiRequestProcessorBase {
    /// <summary>
    /// Milliseconds. Used as the timeout for each forwarded request and, in the derived handler, as
    /// the overall limit on waiting for a reply event.
    /// </summary>
    protected int RequestTimeout = 15000;
    private readonly PlatformServicesProvider _platformServicesProvider;
    private readonly IConfigService _configService;
    private readonly ServersUrlAvailabilityMonitor _serversUrlAvailabilityMonitor;

    public PtzHandlerBase(PlatformServicesProvider platformServicesProvider, RequestValidator requestValidator, IAuthorizator authorizator, IConfigService serverProvidingService, IChannelsConfigReader channelsConfigReader, ServersUrlAvailabilityMonitor serversUrlAvailabilityMonitor)
        : base(requestValidator, authorizator, channelsConfigReader) {
        _platformServicesProvider = platformServicesProvider;
        _configService = serverProvidingService;
        _serversUrlAvailabilityMonitor = serversUrlAvailabilityMonitor;

    }

    /// <summary>
    /// On failure, writes a text reason as the response and returns false, so callers only need to
    /// stop. On success, SecChannel holds the channel looked up in the current config, and later
    /// checks such as IsPTZ read it.
    /// </summary>
    protected override bool ValidateChannel() {
        try {
            ParameterValidator.ValidateChannel(GetParameters());
        }
        catch (ParameterParseException ex) {
            WriteTextResponse(ex.Message);
            return false;
        }

        SecChannel =
            _configService.ConfigProvider.GetConfig().ChannelsConfig.GetChannel(
                GetChannelId());
        if (SecChannel == null) {
            WriteTextResponse("Channel is not found");
            return false;
        }

        if (SecChannel.IsDisabled) {
            WriteTextResponse("Channel is disabled. Check your configuration");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false for a local channel so the caller serves it here. Otherwise it forwards and
    /// returns true even when forwarding failed, because UpdateServerUrls logs WebException and
    /// IOException instead of rethrowing them.
    /// </summary>
    protected bool TryUpdateServerUrls() {

        if (CameraStatisticsContextFactory.IsLocalChannel(GetChannelId())) {
            return false;
        }

        UpdateServerUrls();
        return true;
    }

    /// <summary>
    /// Chooses a target in this order. If the availability monitor marks the local URL as
    /// unavailable and an external URL exists, it goes straight to the external URL. Otherwise it
    /// tries the local URL and retries on the external one after a WebException. For example, with
    /// no external URL and an unreachable local server, the rethrow reaches the outer catch and is
    /// only logged at debug level.
    /// </summary>
    protected void UpdateServerUrls() {
        ServerUrls servers =
            _configService.ConfigProvider.GetConfig()
                .GetServerByChannel(GetChannelId()).GetServerUrls();
        ConnectionHandle connectionHandle = _platformServicesProvider.GetConnectionHandle();
        try {
            bool localUrlUnavailable = _serversUrlAvailabilityMonitor.IsUrlUnavailable(servers.LocalUrl);
            bool hasExternalUrl = !string.IsNullOrEmpty(servers.ExternalUrl);

            if (localUrlUnavailable && hasExternalUrl) {
                RequestProxy.Forward(GetHttpContext(), connectionHandle, servers.ExternalUrl, RequestTimeout, System.Threading.CancellationToken.None);
                return;
            }

            try {
                RequestProxy.Forward(GetHttpContext(), connectionHandle, servers.LocalUrl, RequestTimeout, System.Threading.CancellationToken.None);
            }
            catch (System.Net.WebException) {
                // Without an external URL there is nothing to fall back to. The rethrow is caught
                // by the outer WebException handler below.
                if (!hasExternalUrl) {
                    throw;
                }

                RequestProxy.Forward(GetHttpContext(), connectionHandle, servers.ExternalUrl, RequestTimeout, System.Threading.CancellationToken.None);
            }
        }
        catch (System.Net.WebException ex) {
            LoggerInstance.LogDebug(ex.Message);
        }
        catch (IOException ex) {
            LoggerInstance.LogDebug(ex.Message);
        }


    }

}

/// <summary>
/// Registers this handler for requests named "ptz". Authentication is required, so CurrentUser is
/// available in every method.
/// </summary>
[RawRequestProcessorRegInfo(RequestName = "ptz", RequestProcessorType = typeof (PtzRequestHandler),
    NeedAuth = true)]
class PtzRequestHandler : PtzHandlerBase {
    /// <summary>
    /// Static, so it is shared by every handler instance. It holds at most one pending automatic
    /// stop per channel GUID and is only accessed under a lock on itself.
    /// </summary>
    private static readonly Dictionary<Guid, DelayedAction> _pendingStops
        = new Dictionary<Guid, DelayedAction>();

    /// <summary>
    /// Per-request queue that receives channel events only while attached under _queueId. Query
    /// commands read their replies from it.
    /// </summary>
    private readonly ChannelEventQueue _eventQueue = new ChannelEventQueue(10, false);
    /// <summary>
    /// Unique per handler instance, so attaching and detaching queues here never touches other
    /// requests on the same channel.
    /// </summary>
    private readonly Guid _queueId = Guid.NewGuid();
    private readonly VideoserverBehaviour _videoserverBehaviour;

    /// <summary>
    /// Lower-cased command name set by ParseCommand. It is reused in the "does not support" error
    /// message.
    /// </summary>
    private string _commandName;

    private RealTimeCameraChannel _rtChannel;
    private ResponseFormatter _responseFormatter;

    public PtzRequestHandler(PlatformServicesProvider platformServicesProvider,
        RequestValidator requestValidator, IAuthorizator authorizator,
        VideoserverBehaviour videoserverBehaviour,
        IConfigService serverProvidingService, IChannelsConfigReader channelsConfigReader, ServersUrlAvailabilityMonitor serversUrlAvailabilityMonitor)
        : base(platformServicesProvider, requestValidator, authorizator, serverProvidingService, channelsConfigReader, serversUrlAvailabilityMonitor) {
        _videoserverBehaviour = videoserverBehaviour;
    }

    /// <summary>
    /// Answers with wildcard CORS headers and an empty body.
    /// </summary>
    protected override void AddCorsHeaders() {
        GetResponse().
        AddHeader("Access-Control-Allow-Origin", "*");
        GetResponse().
        AddHeader("Access-Control-Allow-Headers", "*");
        WriteEmptyResponse();
    }

    /// <summary>
    /// The order matters: access checks set SecChannel, forwarding must happen before any local
    /// channel lookup, and only then is the real-time channel fetched and the command parsed.
    /// </summary>
    public override void Execute() {
        if (!CheckPtzAccess())
            return;

        // True means the request was proxied to another server, so nothing is executed locally.
        if (TryUpdateServerUrls())
            return;

        _rtChannel = _videoserverBehaviour.GetRtChannel(GetChannelGuid(),
            CurrentUser.GetAuthInfo());
        _responseFormatter = ResponseFormatter.Create(
            GetParameters(), GetRequest().GetAcceptType(),
            true);

        try {
            PtzCommand command = ParseCommand();
            if (command == null)
                return;

            // A command can be both continuous and query. In that case ExecuteStartCommand is told
            // not to write "OK", so the serialized query reply is the only response body.
            bool isContinuous = PtzCommandExtensions.IsContinuousPtzCommand(command);
            bool isQuery = PtzCommandExtensions.IsQueryPtzCommand(command);
            if (isContinuous) {
                // Attached before ExecuteStartCommand because its capability check waits for an
                // event on this queue.
                _rtChannel.AttachEventQueue(_queueId, _eventQueue);
                if (!ExecuteStartCommand(command, isQuery))
                    return;
            }

            if (isQuery) {
                _rtChannel.AttachEventQueue(_queueId, _eventQueue);
                ExecuteQueryCommand(command);
            }

            // Only commands that are neither continuous nor query reach the plain execute-and-"OK"
            // path below.
            if (isContinuous || isQuery)
                return;

            _rtChannel.ExecCommand(command, false);
            WriteTextResponse("OK");
        }
        finally {
            // Runs on every exit from the try block, including the early returns, so the queue id
            // never stays attached to the channel after the request.
            _rtChannel.DetachEventQueue(_queueId);
            _rtChannel.FullDetachFrameQueue(_queueId);
            _eventQueue.Dispose();
        }
    }


    /// <summary>
    /// Leaves error empty on success. On failure it names the command as the user typed it, after
    /// lower-casing.
    /// </summary>
    private static bool CheckCommandSupported(PtzCommand command, string commandName, PtzCapabilities capabilities,
        out string error) {
        if (PtzCapabilitiesChecker.IsSupported(command, capabilities)) {
            error = string.Empty;
            return true;
        }

        error = $"Camera does not support '{commandName}' command";
        return false;
    }

    /// <summary>
    /// Returns null when the channel has no low-quality stream statistics or no size for that
    /// stream. The null is then serialized as the capabilities' Resolution.
    /// </summary>
    private Resolution GetLowQualityResolution() {
        StreamStatistics streamStatistics;
        StreamSizeStatistic streamSizeStatistic;
        if (!_rtChannel.GetStreamsStatistics()
            .TryGetStreamStatistics(ChannelStreamTypes.LowQuality, out streamStatistics)
            || !streamStatistics.TryGetStreamSize(out streamSizeStatistic))
            return null;

        return new Resolution { Width = streamSizeStatistic.Size.Width, Height = streamSizeStatistic.Size.Height};
    }

    /// <summary>
    /// Replaces any pending stop for this channel, so each new start command pushes the automatic
    /// stop further out. The stop carries the current user's priority and id so it is issued under
    /// the same priority as the start. The delay comes from "stoptimeout" in milliseconds:
    /// stoptimeout=2000 gives 2000, while a missing or non-numeric value gives 500 (int.TryParse on
    /// null returns false).
    /// </summary>
    private void ScheduleStop() {
        lock (_pendingStops) {
            if (_pendingStops.ContainsKey(GetChannelGuid())) {
                _pendingStops[GetChannelGuid()].Cancel();
            }

            StopPtzCommand stopPtzCommand = new StopPtzCommand();
            stopPtzCommand.PtzPriorityLevel = CurrentUser.Group.PtzPriority;
            stopPtzCommand.PtzPriorityToken = CurrentUser.Id;

            // The lambda captures this request's _rtChannel. The stop therefore runs on that
            // channel object after the request has finished.
            DelayedAction task = new DelayedAction(
                "StopPtz on channelid=" + GetChannelGuid(),
                () => _rtChannel.ExecCommand(stopPtzCommand, false));

            _pendingStops[GetChannelGuid()] = task;

            string timeoutString;
            bool hasTimeout = GetParameters().TryGetValue("stoptimeout", out timeoutString);
            int timeout;
            bool timeOutIsValid = int.TryParse(timeoutString, out timeout);
            if (!hasTimeout || !timeOutIsValid)
                timeout = 500;
            task.Start(timeout);
        }
    }

    /// <summary>
    /// Queries capabilities first. A null result means no reply arrived in time, and it is reported
    /// as "Timeout error". Start commands schedule their stop before being executed, so a stop is
    /// always armed once the camera has started moving.
    /// </summary>
    private bool ExecuteStartCommand(PtzCommand command, bool isQuery) {
        PtzCapabilities capabilities = GetCapabilities();
        if (capabilities == null) {
            WriteTextResponse("Timeout error");
            return false;
        }

        string error;
        if (!CheckCommandSupported(command, _commandName, capabilities, out error)) {
            WriteTextResponse(error);
            return false;
        }

        if (PtzCommandExtensions.IsStartPtzCommand(command)) {
            ScheduleStop();
        }

        _rtChannel.ExecCommand(command, false);
        if (!isQuery)
            WriteTextResponse("OK");
        return true;
    }

    /// <summary>
    /// Sends the query, then blocks until the matching reply event arrives or the wait ends, and
    /// serializes whatever came back.
    /// </summary>
    private void ExecuteQueryCommand(PtzCommand command) {
        _rtChannel.ExecCommand(command, false);
        RawEvent eventResponse = WaitChannelEvent(PtzCommandExtensions.GetResponseEventType(command));
        WriteEventResponse(eventResponse);
    }

    /// <summary>
    /// Builds the body from whichever of three event types arrived. A null event matches none of
    /// them and ends as "Timeout error". For a priority event the answer is a boolean: a user group
    /// priority of 3 against a level of 2 gives true, and against 4 gives false.
    /// </summary>
    private void WriteEventResponse(RawEvent channelEvent) {
        Byte[] response = null;

        PtzCapabilitiesEvent capabilitesEvent = channelEvent as PtzCapabilitiesEvent;
        if (capabilitesEvent != null) {
            PtzCapabilities capabilities = capabilitesEvent.Capabilities;
            Resolution resolution = GetLowQualityResolution();

            response = Serialize(new CameraCapabilities
            { PtzCapabilities = capabilities, Resolution = resolution}, _responseFormatter);
        }

        PtzPresetRefreshEvent presetsEvent = channelEvent as PtzPresetRefreshEvent;
        if (presetsEvent != null) {
            response = Serialize(presetsEvent.PresetsNames, _responseFormatter);
        }

        PtzPriorityLevelStateEvent priorityEvent = channelEvent as PtzPriorityLevelStateEvent;
        if (priorityEvent != null) {
            response =
                Serialize(
                    ((int)CurrentUser.Group.PtzPriority >= (int)priorityEvent.PriorityLevel),
                    _responseFormatter);
        }

        if (response == null) {
            WriteTextResponse("Timeout error");
            return;
        }

        GetResponse().
            SetContentType(_responseFormatter.GetContentType());
        GetResponse().GetOutputStream().Write(response, 0, response.Length);
        GetResponse().GetOutputStream().Close();
    }

    /// <summary>
    /// Sends its own capabilities query on the attached queue. A timed-out wait yields null through
    /// the null-conditional, and the caller treats that as a timeout.
    /// </summary>
    private PtzCapabilities GetCapabilities() {
        GetCapabilitiesPtzCommand command = new GetCapabilitiesPtzCommand();
        _rtChannel.ExecCommand(command, false);

        RawEvent eventResponse = WaitChannelEvent(PtzCommandExtensions.GetResponseEventType(command));
        return ((PtzCapabilitiesEvent)eventResponse)?.Capabilities;
    }

    /// <summary>
    /// Returns only an event of the requested type, or null. Events of other types that arrive
    /// first are consumed and dropped.
    /// </summary>
    private RawEvent WaitChannelEvent(Type eventType) {
        CoreEvent channelEvent = _eventQueue.Dequeue(5000);
        int timeTask = Environment.TickCount;
        // Each dequeue waits up to 5000 ms, and an event of another type restarts that wait. The
        // whole wait is bounded by RequestTimeout, after which null is returned unless the
        // expected event arrived.
        while (channelEvent != null && !TimeHelper.IsElapsed(ref timeTask, RequestTimeout)) {
            if (channelEvent.RawEvent.GetType() == eventType)
                break;
            channelEvent = _eventQueue.Dequeue(5000);
        }
        // The loop can end on the time limit while holding an event of another type. That event is
        // discarded here, so the caller sees a timeout.
        if (channelEvent != null && channelEvent.RawEvent.GetType() != eventType)
            return null;
        return channelEvent?.RawEvent;
    }

    /// <summary>
    /// Returns null both for an unknown command and when a factory has already written a parameter
    /// error, so Execute just returns. The name is lower-cased, making matching case-insensitive.
    /// Every parsed command is stamped with the current user's PTZ priority and id.
    /// </summary>
    private PtzCommand ParseCommand() {
        if (!GetParameters().ContainsKey("command")) {
            WriteTextResponse("Parameter 'command' is not presented");
            return null;
        }

        PtzCommand command = null;
        _commandName =
            GetParameters()["command"].ToLowerInvariant();
        // Tracked before the switch, so unknown command names are recorded too.
        CommandUsageTracker.Track(_commandName);
        switch (_commandName) {
            case "startmove":
                command = CreateStartMoveCommand();
                break;
            case "startchangefocus":
                command = CreateStartChangeFocusCommand();
                break;
            case "startzoom":
                command = CreateStartZoomCommand();
                break;
            case "stop":
                command = new StopPtzCommand();
                break;
            case "gotopreset":
                command = CreateGoToPresetCommand();
                break;
            case "gohome":
                command = CreateGoHomeCommand();
                break;
            case "setautofocus":
                command = CreateSetAutoFocusCommand();
                break;
            case "showrect":
                command = CreateShowRectCommand();
                break;
            case "getcapabilities":
                command = CreateGetCapabilitiesCommand();
                break;
            case "getpresets":
                command = CreatePresetsQueryCommand();
                break;
            case "moveto":
                command = CreateMoveToCommand();
                break;
            case "move":
                command = CreateMoveCommand();
                break;
            case "zoom":
                command = CreateZoomCommand();
                break;
            case "canoperate":
                command = CreatePriorityLevelQueryCommand();
                break;
            default:
                WriteTextResponse("unsupported or unknown command");
                break;
        }

        if (command != null) {
            command.PtzPriorityLevel = CurrentUser.Group.PtzPriority;
            command.PtzPriorityToken = CurrentUser.Id;
        }

        return command;
    }

    /// <summary>
    /// Requires an integer "zoomstep" parameter. A missing or non-numeric value writes an error and
    /// returns null.
    /// </summary>
    private PtzCommand CreateZoomCommand() {
        int zoom;
        if (!TryGetIntParameter("zoomstep", out zoom))
            return null;
        return new ZoomPtzCommand(zoom);
    }

    /// <summary>
    /// All four integers are required. They are passed as a point and size against the VeryLow
    /// stream type.
    /// </summary>
    private PtzCommand CreateMoveToCommand() {
        int x, y, w, h;
        if (!TryGetIntParameter("x", out x) || !TryGetIntParameter("y", out y) ||
            !TryGetIntParameter("width", out w) || !TryGetIntParameter("height", out h))
            return null;
        return new MoveToPtzCommand(StreamTypes.VeryLow,
            new System.Windows.Point(x, y), new System.Windows.Size(w, h));
    }

    private PtzCommand CreatePresetsQueryCommand() {
        return new PresetsQueryPtzCommand();
    }

    private PtzCommand CreateGetCapabilitiesCommand() {
        return new GetCapabilitiesPtzCommand();
    }

    private PtzCommand CreatePriorityLevelQueryCommand() {
        return new PriorityLevelQueryPtzCommand();
    }

    /// <summary>
    /// Requires an integer "speed" parameter.
    /// </summary>
    private PtzCommand CreateStartZoomCommand() {
        int speed;
        if (!TryGetIntParameter("speed", out speed))
            return null;
        return new StartZoomPtzCommand(speed);
    }

    /// <summary>
    /// Requires an integer "speed" parameter.
    /// </summary>
    private PtzCommand CreateStartChangeFocusCommand() {
        int speed;
        if (!TryGetIntParameter("speed", out speed))
            return null;
        return new StartChangeFocusPtzCommand(speed);
    }

    /// <summary>
    /// Needs the rectangle plus the frame size it was drawn in. All six integers are required.
    /// </summary>
    private PtzCommand CreateShowRectCommand() {
        int x, y, w, h, fw, fh;
        if (!TryGetIntParameter("x", out x) || !TryGetIntParameter("y", out y) ||
            !TryGetIntParameter("width", out w) || !TryGetIntParameter("height", out h) ||
            !TryGetIntParameter("framewidth", out fw) || !TryGetIntParameter("frameheight", out fh))
            return null;
        return new ShowRectPtzCommand(StreamTypes.VeryLow, new System.Windows.Rect(x, y, w, h),
            new System.Windows.Size(fw, fh));
    }

    private PtzCommand CreateSetAutoFocusCommand() {
        return new SetAutoFoucsPtzCommand();
    }

    private PtzCommand CreateGoHomeCommand() {
        return new GoHomePtzCommand();
    }

    /// <summary>
    /// "presetindex" is zero-based and shifted by one, while "index" is used as-is: presetindex=0
    /// and index=1 both select preset 1. A missing presetindex is silent so that index can be
    /// tried; a missing index is reported.
    /// </summary>
    private PtzCommand CreateGoToPresetCommand() {
        int index;
        if (TryGetIntParameter("presetindex", out index, false))
            return new GoToPresetPtzCommand(index + 1);
        if (TryGetIntParameter("index", out index))
            return new GoToPresetPtzCommand(index);
        return null;
    }

    /// <summary>
    /// Reads tilt before pan, then passes pan as x and tilt as y.
    /// </summary>
    private PtzCommand CreateMoveCommand() {
        int x, y;
        if (!TryGetIntParameter("tiltstep", out y) || !TryGetIntParameter("panstep", out x))
            return null;
        return new MovePtzCommand(StreamTypes.VeryLow, x, y);
    }

    /// <summary>
    /// Reads tilt first, but the constructor takes pan speed before tilt speed.
    /// </summary>
    private PtzCommand CreateStartMoveCommand() {
        int tiltSpeed, panSpeed;
        if (!TryGetIntParameter("tiltspeed", out tiltSpeed) ||
            !TryGetIntParameter("panspeed", out panSpeed))
            return null;
        return new StartMovePtzCommand(StreamTypes.VeryLow, panSpeed, tiltSpeed);
    }

    /// <summary>
    /// Leaves value at 0 on failure. A non-numeric value is always reported, while a missing one is
    /// reported only when reportMissing is true.
    /// </summary>
    private bool TryGetIntParameter(string name, out int value, bool reportMissing = true) {
        value = 0;
        if (!GetParameters().ContainsKey(name)) {
            if (reportMissing)
                WriteTextResponse(name + " parameter is not presented ");
            return false;
        }

        if (!int.TryParse(GetParameters()[name], out value)) {
            WriteTextResponse("Error parsing " + name + " parameter");

            return false;
        }

        return true;
    }

    /// <summary>
    /// The group permission is checked before the channel. ValidateChannel must succeed before
    /// SecChannel.IsPTZ is read, since it is what assigns SecChannel.
    /// </summary>
    private bool CheckPtzAccess() {
        if (!CurrentUser.Group.CanPTZ) {
            WriteTextResponse("User is not allowed to access PTZ");
            return false;
        }
        if (!ValidateChannel())
            return false;

        if (!SecChannel.IsPTZ) {
            WriteTextResponse("PTZ is not switched on camera");
            return false;
        }

        return true;
    }
}
