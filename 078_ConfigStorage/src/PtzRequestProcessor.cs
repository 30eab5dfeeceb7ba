/*
 * Handles the authenticated "ptz" raw request for one camera channel. It checks user rights and
 * channel settings, and proxies the request when another server hosts the channel. Otherwise it
 * turns the "command" parameter into a PtzCommand and executes it on the real-time channel. Start
 * commands arm a per-channel delayed stop, so motion ends unless new start commands keep arriving.
 * Query commands attach a private event queue before execution, wait for the matching reply event
 * and serialize it as XML or JSON; every other command answers "OK".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.Commands.PTZ;
using Gardalor.Util;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Newtonsoft.Json;

[Gardalor.ClientServer.RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "ptz",
    RequestProcessorType = typeof(PtzRequestProcessor))]
internal class PtzRequestProcessor : ChannelRequestProcessorBase
{
    private readonly IVideoServerBehaviour _videoServerBehaviour;
    private readonly ICommonConfigReader _serverProvidingService;
    /// <summary>
    /// Identifies this request's attachment on the channel; the same id is used to attach the event
    /// queue and to detach both queues in Process.
    /// </summary>
    private readonly Guid _queueId = Guid.NewGuid();
    /// <summary>
    /// Wait for a single dequeue; WaitChannelEvent also caps the whole wait at 15000 ms.
    /// </summary>
    private const int EventDequeueTimeoutMs = 5000;
    private RealTimeCameraChannel _rtChannel;
    private readonly ChannelEventQueue _eventQueue = new ChannelEventQueue(10);

    private bool _jsonResponse;
    private bool _isAjax;

    /// <summary>
    /// Static and keyed by channel id, so a start command on a channel can cancel the stop armed by
    /// an earlier request on the same channel; every access happens under a lock on this
    /// dictionary.
    /// </summary>
    private static readonly Dictionary<Guid, DelayedStopTask> _stopTasks
        = new Dictionary<Guid, DelayedStopTask>();

    public PtzRequestProcessor(IPlatformServicesProvider platformServicesProvider,
        IRequestValidator requestValidator, IAuthorizator authorizator,
        IVideoServerBehaviour videoserverBehaviour, ICommonConfigReader serverProvidingService, IChannelsConfigReader channelsConfigReader)
        : base(platformServicesProvider, requestValidator, authorizator, serverProvidingService, channelsConfigReader)
    {
        _videoServerBehaviour = videoserverBehaviour;
        _serverProvidingService = serverProvidingService;
    }

    protected override void SetNoCacheHeaders()
    {
        Response.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
        Response.AddHeader("Pragma", "no-cache");
        Response.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
    }

    public override void Process()
    {
        // CheckRequest writes its own error text on failure, so returning here leaves a response
        // already sent.
        if (!CheckRequest())
        {
            return;
        }

        if (ForwardToServerIfNeeded())
        {
            return;
        }

        _rtChannel = _videoServerBehaviour.GetRtChannel(GetChannelId(), CurrentUser.GetAuthInfo());

        try
        {
            var cmd = ParseCommand();
            // A null command means ParseCommand or a parameter check has already sent an error
            // text; the finally block still detaches and disposes.
            if (cmd == null)
            {
                return;
            }

            if (cmd.IsStartCommand())
            {
                ScheduleStop();
            }

            // The queue is attached before ExecCommand so that a reply event raised while the
            // command runs is already captured.
            if (cmd.IsQueryCommand())
            {
                _rtChannel.AttachEventQueue(_queueId, _eventQueue);
            }

            _rtChannel.ExecCommand(cmd);

            // Only requests with is_ajax=true get the cross-origin header.
            if (_isAjax)
            {
                Response.Headers["Access-Control-Allow-Origin"] = "*";
            }

            if (cmd.IsQueryCommand())
            {
                ProcessQueryCommand(cmd);
            }
            else
            {
                SendTextResponse("OK");
            }
        }
        finally
        {
            // Runs on every exit after the channel lookup, including parse failures and commands
            // that never attached the queue.
            _rtChannel.DetachEventQueue(_queueId);
            _rtChannel.FullDetachFrameQueue(_queueId);
            _eventQueue.Dispose();
        }
    }

    /// <summary>
    /// Reads the SubStreamA frame size from the channel's stream statistics. Returns null when
    /// either the stream entry or its size statistic is missing, and the capabilities reply then
    /// carries no resolution.
    /// </summary>
    private Resolution GetResolution()
    {
        if (_rtChannel.GetStreamsStatistics().TryGetStreamStatistics(ChannelStreamTypes.SubStreamA, out StreamStatistics ms)
            && ms.TryGetStreamSize(out StreamSizeStatistic ss))
        {
            return new Resolution { Width = ss.Size.Width, Height = ss.Size.Height };
        }

        return null;
    }

    /// <summary>
    /// Replaces any pending stop for this channel with a new one. Example: startmove at 0 ms with
    /// no stoptimeout arms a stop for about 500 ms. A second startmove at 300 ms cancels it and
    /// arms a new stop at about 800 ms.
    /// </summary>
    private void ScheduleStop()
    {
        lock (_stopTasks)
        {
            if (_stopTasks.ContainsKey(GetChannelId()))
            {
                _stopTasks[GetChannelId()].Cancel();
            }

            var atask = new DelayedStopTask($"StopPtz on channelid={GetChannelId()}", StopPtz);
            _stopTasks[GetChannelId()] = atask;
            // A missing or non-numeric stoptimeout falls back to 500; for example, stoptimeout=abc
            // gives 500 and stoptimeout=2000 gives 2000.
            if (!RequestParameters.TryGetValue("stoptimeout", out var timeoutText) || !int.TryParse(timeoutText, out var timeout))
            {
                timeout = 500;
            }

            atask.Start(timeout);
        }
    }

    private void ProcessQueryCommand(PtzCommand command)
    {
        Resolution resolutionInfo = null;
        // The resolution is read before waiting, and only for capability queries; presets replies
        // do not use it.
        if (command is GetCapabilitiesPtzCommand)
        {
            resolutionInfo = GetResolution();
        }
        
        RawEvent receivedEvent = WaitChannelEvent(command.GetExpectedEventType());
        byte[] resBytes = null;
        if (receivedEvent is PtzCapabilitiesEvent cEvent)
        {
            var pc = cEvent.Capabilities;
            resBytes = Serialize(new Gardalor.ClientServer.RawProcessors.CameraCapabilities
            {
                PtzCapabilities = pc,
                Resolution = resolutionInfo
            }, _jsonResponse);
        }
        else if (receivedEvent is PtzPresetRefreshEvent pEvent)
        {
            resBytes = Serialize(pEvent.PresetsNames, _jsonResponse);
        }

        // resBytes stays null when no matching event arrived in time, and control then falls
        // through to the timeout text.
        if (resBytes != null)
        {
            // The content type follows the responsetype parameter read in CheckRequest.
            Response.ContentType = _jsonResponse ? "application/json" : "text/xml";
            Response.OutputStream.Write(resBytes, 0, resBytes.Length);
            Response.OutputStream.Close();
            return;
        }

        SendTextResponse(@"Timeout error");
    }

    /// <summary>
    /// Dequeues events until one has exactly the requested type. Each dequeue waits up to 5000 ms,
    /// and the loop also stops once 15000 ms have passed since the first dequeue returned. A null
    /// from Dequeue ends the wait, so a silent queue gives up after one 5000 ms wait. A stream of
    /// unrelated events is skipped until the overall limit is reached.
    /// </summary>
    private RawEvent WaitChannelEvent(Type eventType)
    {
        var coreEvent = _eventQueue.Dequeue(EventDequeueTimeoutMs);

        int startTime = Environment.TickCount;
        while (coreEvent != null && !TimeHelper.IsTimeoutElapsed(ref startTime, 15000))
        {
            if (coreEvent.RawEvent.GetType() == eventType)
            {
                break;
            }
            coreEvent = _eventQueue.Dequeue(EventDequeueTimeoutMs);
        }

        // The type is checked again because the loop can also end on the overall time limit while
        // holding a non-matching event; the comparison is exact, so subclasses of the requested
        // type do not match.
        return coreEvent != null && coreEvent.RawEvent.GetType() == eventType ? coreEvent.RawEvent : null;
    }

    /// <summary>
    /// Command names are matched case-insensitively. An unknown name sends an error text and
    /// returns null, and a null from a Create method means that method's parameter check has
    /// already sent its error.
    /// </summary>
    private PtzCommand ParseCommand()
    {
        if (!RequestParameters.ContainsKey(@"command"))
        {
            SendTextResponse(@"Parameter 'command' is not presented");
            return null;
        }

        PtzCommand cmd = null;
        switch (RequestParameters["command"].ToLowerInvariant())
        {
            case @"startmove":
                cmd = CreateStartMoveCommand();
                break;
            case @"startchangefocus":
                cmd = CreateStartChangeFocusCommand();
                break;
            case @"startzoom":
                cmd = CreateStartZoomCommand();
                break;
            case @"stop":
                cmd = new StopPtzCommand();
                break;
            case @"gotopreset":
                cmd = CreateGoToPresetCommand();
                break;
            case @"gohome":
                cmd = CreateGoHomeCommand();
                break;
            case @"setautofocus":
                cmd = CreateSetAutoFocusCommand();
                break;
            case @"showrect":
                cmd = CreateShowRectCommand();
                break;
            case @"getcapabilities":
                cmd = CreateGetCapabilitiesCommand();
                break;
            case @"getpresets":
                cmd = CreatePresetsQueryCommand();
                break;
            case @"moveto":
                cmd = CreateMoveToCommand();
                break;
            case @"move":
                cmd = CreateMoveCommand();
                break;
            case @"zoom":
                cmd = CreateZoomCommand();
                break;
            default:
                SendTextResponse(@"unsupported or unknown command");
                break;
        }

        return cmd;
    }

    private ZoomPtzCommand CreateZoomCommand()
    {
        if (!TryGetIntParameter(@"zoomstep", out int zstep))
        {
            return null;
        }
        return new ZoomPtzCommand(zstep);
    }

    private MoveToPtzCommand CreateMoveToCommand()
    {
        // All four integers are required, and the command always targets the main stream.
        if (!TryGetIntParameter("x", out int x)
            || !TryGetIntParameter("y", out int y)
            || !TryGetIntParameter("width", out int width)
            || !TryGetIntParameter("height", out int height))
        {
            return null;
        }
        return new MoveToPtzCommand(StreamTypes.MainStream, new Point(x, y), new Size(width, height));
    }

    private PresetsQueryPtzCommand CreatePresetsQueryCommand()
    {
        return new PresetsQueryPtzCommand();
    }

    private GetCapabilitiesPtzCommand CreateGetCapabilitiesCommand()
    {
        return new GetCapabilitiesPtzCommand();
    }

    private StartZoomPtzCommand CreateStartZoomCommand()
    {
        if (!TryGetIntParameter(@"speed", out int speed))
        {
            return null;
        }

        return new StartZoomPtzCommand(speed);
    }

    private StartChangeFocusPtzCommand CreateStartChangeFocusCommand()
    {
        if (!TryGetIntParameter(@"speed", out var speed))
        {
            return null;
        }

        return new StartChangeFocusPtzCommand(speed);
    }

    private ShowRectPtzCommand CreateShowRectCommand()
    {
        // Needs the rectangle and the frame size it refers to; any of the six missing or
        // unparsable stops creation.
        if (!TryGetIntParameter(@"x", out int x)
            || !TryGetIntParameter(@"y", out int y)
            || !TryGetIntParameter(@"width", out int width)
            || !TryGetIntParameter(@"height", out int height)
            || !TryGetIntParameter(@"framewidth", out int frameWidth)
            || !TryGetIntParameter(@"frameheight", out int frameHeight))
        {
            return null;
        }

        return new ShowRectPtzCommand(StreamTypes.MainStream, new Rect(x, y, width, height), new Size(frameWidth, frameHeight));
    }

    private SetAutoFoucsPtzCommand CreateSetAutoFocusCommand()
    {
        return new SetAutoFoucsPtzCommand();
    }

    private GoHomePtzCommand CreateGoHomeCommand()
    {
        return new GoHomePtzCommand();
    }

    private GoToPresetPtzCommand CreateGoToPresetCommand()
    {
        // presetindex is treated as zero-based and index as one-based, so presetindex=2 and
        // index=3 both select preset 3. A missing presetindex is not reported, which lets the
        // index form be tried next.
        if (TryGetIntParameter(@"presetindex", out int presetNumber, false))
        {
            return new GoToPresetPtzCommand(presetNumber + 1);
        }
        if (TryGetIntParameter(@"index", out presetNumber))
        {
            return new GoToPresetPtzCommand(presetNumber);
        }

        return null;
    }

    private MovePtzCommand CreateMoveCommand()
    {
        // tiltstep is read first, but the command is built with pan before tilt.
        if (!TryGetIntParameter(@"tiltstep", out int tiltSpeed)
            || !TryGetIntParameter(@"panstep", out int panSpeed))
        {
            return null;
        }

        return new MovePtzCommand(StreamTypes.MainStream, panSpeed, tiltSpeed);
    }

    private StartMovePtzCommand CreateStartMoveCommand()
    {
        if (!TryGetIntParameter(@"tiltspeed", out int tiltSpeed)
            || !TryGetIntParameter(@"panspeed", out int panSpeed))
        {
            return null;
        }

        return new StartMovePtzCommand(StreamTypes.MainStream, panSpeed, tiltSpeed);
    }

    /// <summary>
    /// On failure, value is 0 and an error text has been sent, except for a missing parameter when
    /// reportMissing is false. Example: zoomstep=abc sends "Error parsing zoomstep parameter".
    /// </summary>
    private bool TryGetIntParameter(string name, out int value, bool reportMissing = true)
    {
        value = 0;
        if (!RequestParameters.ContainsKey(name))
        {
            if (reportMissing)
            {
                SendTextResponse($@"{name} parameter is not presented ");
            }
            return false;
        }

        if (!int.TryParse(RequestParameters[name], out value))
        {
            SendTextResponse(@"Error parsing " + name + @" parameter");
            return false;
        }

        return true;
    }

    private bool CheckRequest()
    {
        // Set before any check, so later responses on this request can use it.
        _isAjax = RequestParameters.ContainsKey("is_ajax") &&
                                RequestParameters["is_ajax"] == "true";

        // Checks run in order: the user's group PTZ right, then channel validation, which sets
        // SecChannel, then the channel's PTZ flag.
        if (!CurrentUser.Group.CanPTZ)
        {
            SendTextResponse(@"User is not allowed to access PTZ");
            return false;
        }
        if (!ValidateChannel())
        {
            return false;
        }
        if (!SecChannel.IsPTZ)
        {
            SendTextResponse("PTZ is not switched on camera");
            return false;
        }

        // Matched case-insensitively; any other value, or no value, leaves the XML response
        // format.
        if (RequestParameters.TryGetValue("responsetype", out var rt) && rt.ToLowerInvariant() == "json")
        {
            _jsonResponse = true;
        }
        return true;
    }

    private void StopPtz()
    {
        // Called by the delayed task, so it runs on the channel that the scheduling request
        // resolved.
        _rtChannel.ExecCommand(new StopPtzCommand());
    }
}
