/*
 * Streams real-time channel events to an authenticated "event" request as lines of JSON until
 * StopStreaming sets the stop flag. ProcessRequest first validates the query parameters. It then
 * attaches one shared event queue, under a single consumer id, to each permitted channel. Finally
 * it loops, dequeuing and writing events, and a finally block detaches those channels and disposes
 * the queue. Idle periods produce keep-alive events, and motion events are throttled per channel.
 * In demo mode the loop ignores the queue and writes one synthesized event every second instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ClientServer;
using Alarus.Logging.Log;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "event", RequestProcessorType = typeof(RealTimeEventsRequestProcessor))]
internal class RealTimeEventsRequestProcessor : RequestProcessorBase
{
    const string _exampleUuid = "C9D6D086-C965-4CF8-AEF6-85B3894E3A4A";
    const string _allEventsUuid = "B102C212-4E53-3BA0-83A3-E761274BCBA9";
    /// <summary>
    /// _exampleGuid is the event description used by demo mode, and it replaces the filter when the
    /// client asks for _allEventsGuid; in that case _allEventsGuid is kept in _filter for the
    /// serializers.
    /// </summary>
    static readonly Guid _exampleGuid = Guid.Parse(_exampleUuid);
    static readonly Guid _allEventsGuid = Guid.Parse(_allEventsUuid);

    /// <summary>
    /// _msin is set by mode=demo, and _one_ch by a valid, permitted channelid; _stop is polled once
    /// per iteration of both streaming loops.
    /// </summary>
    bool _msin;
    bool _one_ch;
    bool _stop;

    /// <summary>
    /// Stays null unless the filter parameter equals _allEventsGuid, so the serializers normally
    /// receive a null filter.
    /// </summary>
    Guid? _filter;
    readonly EventJsonSerializer _serializer;
    readonly IStreamRecorder _videoserverBehaviour;
    readonly IChannelsConfigReader _channelsConfigReader;
    /// <summary>
    /// One id for every attachment, so DetachEventQueue removes exactly this processor's queue from
    /// each channel.
    /// </summary>
    readonly Guid _consumerId = Guid.NewGuid();
    readonly InfoChannelEventQueue _queue = new InfoChannelEventQueue(500);

    /// <summary>
    /// Event filter parsed from "filter"; Guid.Empty means unfiltered, which makes GetChannel use
    /// the plain AttachEventQueue overload.
    /// </summary>
    private Guid _channelId = Guid.Empty;
    private Guid _allEventsChannelId = Guid.Empty;
    /// <summary>
    /// Channels that DetachChannels walks on release; _lastEvents maps a channel id to the
    /// TickCount of its last motion event that was let through.
    /// </summary>
    private readonly List<Guid> _channels = new List<Guid>();
    private readonly Dictionary<Guid, int> _lastEvents = new Dictionary<Guid, int>();


    public RealTimeEventsRequestProcessor(IStreamRecorder videoserverBehaviour, IChannelsConfigReader channelsConfigReader)
    {
        _videoserverBehaviour = videoserverBehaviour;
        _channelsConfigReader = channelsConfigReader;
        _serializer = new EventJsonSerializer(channelsConfigReader);
    }

    protected override void SetJsonResponseHeaders()
    {
        RESPONDER().NEED_AUTH(true);
        RESPONDER().CHUNKED_OUTPUT_MODE(false);

        RESPONDER().CONTENT_TYPE("application/json");
        RESPONDER().CONTENT_ENCODING(Encoding.UTF8);
        NeedAuth();
    }

    /// <summary>
    /// Returns false only after writing an error response. The all-events substitution happens
    /// before EventExists, so filter=_allEventsUuid is checked as _exampleGuid.
    /// </summary>
    private bool ValidateRequestValues()
    {
        string filter;
        if (PARAMS().TryGetValue("filter", out filter))
        {
            // TryParse writes straight into _channelId, which GetChannel later reads as the event
            // filter.
            if (!Guid.TryParse(filter, out _channelId)) 
            {
                MyResponse(HttpStatusCode.BadRequest, "Wrong filter option. Failed parsing value.");
                return false;
            }

            if (_channelId == _allEventsGuid)
            {
                _channelId = _exampleGuid;
                _filter = _allEventsGuid;
            }

            // The event must be known to the provider, used in the HTTP API, and have a GUI name.
            if (!EventExists(_channelId))
            {
                MyResponse("Wrong filter option. Event not found.");
                return false;
            }
        }

        if (PARAMS().ContainsKey("channelid"))
        {
            Guid.TryParse(PARAMS()["channelid"], out _allEventsChannelId);
            var channelConfig = _channelsConfigReader.FindChannelConfig(_allEventsChannelId);
            // A missing channel config and a channel forbidden for the user's group are both
            // rejected here.
            if (channelConfig == null || channelConfig.Bindings.IsRealTimeForbidden(User.Group))
            {
                MyResponse(HttpStatusCode.OK, "User has no access to specified camera or camera ID invalid");
                return false;
            }

            _one_ch = true;
        }

        // The comparison ignores case, so "Demo" or "DEMO" also enable demo mode.
        if (PARAMS().ContainsKey("mode") && string.Compare(PARAMS()["mode"], "demo", StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            _msin = true;
        }

        return true;
    }

    /// <summary>
    /// With one requested channel, the id is recorded even if attaching failed; DetachChannel then
    /// returns early when GetRtChannel yields null. Otherwise only channels that are enabled,
    /// allowed for the user's group and successfully attached are recorded.
    /// </summary>
    private void GetChannels()
    {
        if (_one_ch)
        {
            GetChannel(_allEventsChannelId);
            _channels.Add(_allEventsChannelId);
            return;
        }

        foreach (var channelId in _channelsConfigReader.GetAllConfigs().Where(channelConfig => !channelConfig.ChDef.IsDisabled)
            .Where(channelConfig => !channelConfig.Bindings.IsRealTimeForbidden(User.Group)).Select(channelConfig => channelConfig.ChDef.Id))
        {
            if (GetChannel(channelId))
            {
                _channels.Add(channelId);
            }
        }
    }

    /// <summary>
    /// Returns false when the user's group gets no real-time channel. With an event filter, the
    /// queue is attached for that event id with ChannelEventTypes.All.
    /// </summary>
    private bool GetChannel(Guid c)
    {
        RealTimeCameraChannel ch = _videoserverBehaviour.GetRtChannel(c, UserGroup());

        if (ch == null)
        {
            return false;
        }
        else
        {
            if (_channelId != Guid.Empty)
            {
                ch.AttachEventQueue(_consumerId, _queue, _channelId, ChannelEventTypes.All);
            }
            else
            {
                ch.AttachEventQueue(_consumerId, _queue);
            }
        }

        return true;
    }
    private void DetachChannels()
    {
        foreach (Guid c in _channels)
        {
            DetachChannel(c);
        }
    }

    private void DetachChannel(Guid c)
    {
        RealTimeCameraChannel channel = _videoserverBehaviour.GetRtChannel(c, UserGroup());
        if (channel == null)
        {
            return;
        }

        channel.DetachEventQueue(_consumerId);
    }

    private static bool EventExists(Guid c)
    {
        EventDescription ed;
        if (!AnalystSource.GetProvider().EventDescriptions.TryGetValue(c, out ed))
        {
            return false;
        }

        return HttpEventDataExtractor.IsUsedInHttpApi(ed.EventType) && !String.IsNullOrEmpty(ed.GUIName);
    }


    /// <summary>
    /// An empty channel list ends the request with a message, and demo mode hands over to
    /// ProcessTest. Otherwise each pass waits up to 1000 on the queue and then writes at most one
    /// line. Release runs in the finally block in every case.
    /// </summary>
    private void ProcessEvents()
    {
        try
        {
            if (_channels.Count == 0)
            {
                MyResponse("Channels not found");
                return;
            }

            if (_msin)
            {
                ProcessTest();
                return;
            }

            // Tick of the last write; it decides when an idle period needs a keep-alive.
            int last_ka = Environment.TickCount;

            StreamWriter sw = new StreamWriter(RESPONDER().RESPONSE_STREAM(), Encoding.UTF8) { AutoFlush = true };
            while (!_stop)
            {
                CoreEvent ev = _queue.Dequeue(1000);
                if (ev == null)
                {
                    // A keep-alive is built only when CheckAndReset reports the 5000 interval as
                    // passed against last_ka; otherwise the loop waits on the queue again.
                    if (!TimeoutHelper.CheckAndReset(ref last_ka, 5000d))
                    {
                        continue;
                    }

                    // Keep-alives carry Guid.Empty as channel and the current UTC time.
                    Guid ch = Guid.Empty;
                    KeepAliveEvent rev = new KeepAliveEvent() { Comment = "KeepAlive" };
                    var coreEvent = CoreEvent.CreateChannelEvent(ch, rev, SystemInitiatorProvider.GetInitiator(SystemInitiatorTypes.Undefined),
                        EventCategories.Informational);
                    coreEvent.RawEvent.EventTime = DateTime.UtcNow;
                    ev = coreEvent;
                }

                RawEvent re = ev.RawEvent;
                // The first motion event on a channel is sent and its tick stored. Later ones are
                // skipped until IsElapsed reports 1000 passed, and then the tick is refreshed. A
                // no-motion event removes the entry. So the sequence motion, motion, no-motion,
                // motion sends the first, checks the second against the interval, and sends the
                // fourth at once.
                if (re is MotionDetectionEvent)
                {
                    int me;
                    if (!_lastEvents.TryGetValue(ev.ChannelId, out me))
                    {
                        _lastEvents.Add(ev.ChannelId, Environment.TickCount);
                    }
                    else
                    {
                        if (!TimeoutHelper.IsElapsed(me, 1000d))
                        {
                            continue;
                        }

                        _lastEvents[ev.ChannelId] = Environment.TickCount;
                    }
                }
                else if(re is NoMotionDetectionEvent && _lastEvents.ContainsKey(ev.ChannelId))
                {
                    _lastEvents.Remove(ev.ChannelId);
                }

                if (NeedSendEvent(re))
                {
                    var data = EventSerializer.GetSerializedEvent(ev, _filter, _channelsConfigReader);
                    sw.WriteLine(data);
                    // Any sent event also restarts the keep-alive interval.
                    last_ka = Environment.TickCount;
                }
            }
        }
        finally
        {
            Release();
        }
    }

    /// <summary>
    /// Keep-alives always pass; any other event passes only if its type GUID is a known HTTP-API
    /// event with a GUI name.
    /// </summary>
    private static bool NeedSendEvent(RawEvent e)
    {
        bool isEvent = EventExists(e.GetType().GUID);
        return (e is KeepAliveEvent) || isEvent;
    }
    /// <summary>
    /// Every second, creates an instance of _exampleGuid's event type without running a constructor
    /// and stamps the current UTC time on it. It wraps the instance on Guid.Empty and writes it
    /// through _serializer with the matching description.
    /// </summary>
    void ProcessTest()
    {
        var sw = new StreamWriter(RESPONDER().RESPONSE_STREAM(), Encoding.UTF8)
        {
            AutoFlush = true
        };
        while (!_stop)
        {
            EventDescription ed = AnalystSource.GetProvider().EventDescriptions[_exampleGuid];
            RawEvent shmakaEvent = (RawEvent)FormatterServices.GetUninitializedObject(ed.EventType);
            shmakaEvent.EventTime = DateTime.UtcNow;
            CoreEvent ce = CoreEvent.CreateChannelEvent(Guid.Empty, shmakaEvent, SystemInitiatorProvider.GetInitiator(SystemInitiatorTypes.Undefined), EventCategories.Informational);

            // The description is looked up again by the created event's type GUID before it goes
            // into the envelope.
            ed = AnalystSource.GetProvider().EventDescriptions[ce.RawEvent.GetType().GUID];
            EventEnvelope edw = new EventEnvelope(ce.RawEvent, ce.ChannelId, ce.EventCategory, _filter, ed);

            sw.WriteLine(_serializer.SerializeEvent(edw));
            System.Threading.Thread.Sleep(1000);
        }
    }


    /// <summary>
    /// Validation runs before any channel is attached, so an early return leaves nothing to
    /// release.
    /// </summary>
    public override void ProcessRequest()
    {
        Logger.Log("Events");
        TCP_CLIENT().GetNetworkStream().Close();

        if (!ValidateRequestValues())
        {
            return;
        }

        GetChannels();
        ProcessEvents();
    }

    /// <summary>
    /// Detaching before Dispose lets each channel drop its reference to the queue before the queue
    /// is disposed.
    /// </summary>
    private void Release()
    {
        DetachChannels();
        _queue.Dispose();
    }

    /// <summary>
    /// The given ids are ignored; the flag ends the whole stream at its next loop check.
    /// </summary>
    public override void StopStreaming(IEnumerable<Guid> gs)
    {
        _stop = true;
    }
}
