/*
 * RTSP frame provider that takes its port and media path from an ONVIF client and tries connection
 * types in turn until the base stream opens. Main streams with I/O or camera motion detection
 * enabled join an events client shared per device address. They forward its motion, no-motion and
 * input events to the base notifications. When the device lacks pull-point events, motion data is
 * instead requested as metadata inside the RTSP stream. ClearSources disconnects, unsubscribes and
 * returns the shared client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils;
using Basic.Utils.Events;
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

internal partial class OnvifStreamConnection : RtspFrameProvider
{
    public const int HttpPort = 80;

    protected readonly OnvifClient Device;

    private readonly string _sharedEventsKey;

    private OnvifClient2 _eventsClient;

    public OnvifStreamConnection(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isVideo)
        : base(conParams, subParams)
    {
        Device = new OnvifStreamProvider(conParams, subParams, false, false);
        // Keyed by the device address, so all connections to the same address share one events
        // client.
        _sharedEventsKey = conParams.Address;
    }

    protected virtual bool IsMotionDetectionEnabled
    {
        get { return false; }
    }

    protected override NetworkStreamType GetStreamType()
    {
        var streamType = conParams.IsSoundOn ? NetworkStreamType.VideoAndAudio : NetworkStreamType.VideoOnly;
        // Metadata is added only when pull-point events are unavailable, so motion data comes from
        // the RTSP stream instead.
        if (conParams.IsCamMDEnabled && !Device.SupportsPullPointEvents)
        {
            streamType = streamType == NetworkStreamType.VideoAndAudio
                ? NetworkStreamType.VideoAndAudioAndMetadata
                : NetworkStreamType.VideoAndMetadata;
        }

        return streamType;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        var additionalParams = subParams.AdditionalParams?.ToLowerInvariant();
        var parsedTypes = ParseConnectionTypes(additionalParams, false);
        var configuredTypes = ConnectionTypes;
        // Types parsed from the lower-cased additional parameters override the configured list; if
        // none parse, a copy of the configured list is tried.
        var connectionTypes = parsedTypes.Any() ? parsedTypes : new List<ConnectionType>(configuredTypes);

        foreach (var connectionType in connectionTypes)
        {
            // ConnectionTypes is narrowed to the single type being tried so base.OpenStream uses
            // only it; the configured list is restored below if all fail.
            ConnectionTypes = new List<ConnectionType> { connectionType };
            Device.Connect(connectionType);

            var needsEvents = (conParams.IsIOProcessingOn || conParams.IsCamMDEnabled)
                              && subParams.StreamType == Gardalor.StreamTypes.Main;
            if (needsEvents)
            {
                var forcePullPoint = GetAdditionalParam("ForcePullPointEvents", false);
                // The null check keeps handlers from being attached twice across loop iterations
                // or repeated opens.
                if (_eventsClient == null && (forcePullPoint || Device.SupportsPullPointEvents))
                {
                    // CreateEventsClient is the factory for a client not yet shared under this
                    // key; each Get here is matched by Return in ClearSources.
                    _eventsClient = SharedObject<OnvifClient2>.Get(_sharedEventsKey, CreateEventsClient);
                    _eventsClient.MotionDetected += HandleMotionDetected;
                    _eventsClient.DetectionRaised += HandleMotionStopped;
                    _eventsClient.AlarmInputChanged += HandleSensorEvent;
                }
            }

            if (base.OpenStream(cancellationToken))
            {
                return true;
            }
        }

        // Restores the original list so a later open starts from the configured types again.
        ConnectionTypes = configuredTypes;
        Logger.Warning("Onvif. Could not connect with any connection type.");
        return false;
    }

    protected override void ClearSources()
    {
        Device.Disconnect();
        if (_eventsClient != null)
        {
            _eventsClient.MotionDetected -= HandleMotionDetected;
            _eventsClient.DetectionRaised -= HandleMotionStopped;
            _eventsClient.AlarmInputChanged -= HandleSensorEvent;
            // Handlers are removed before Return so this connection gets no further events from a
            // client other connections may still hold.
            SharedObject<OnvifClient2>.Return(_sharedEventsKey);
            _eventsClient = null;
        }

        base.ClearSources();
    }

    protected override int GetTcpPort()
    {
        return Device.Port;
    }

    protected override string GetMediaPath()
    {
        return Device.StreamPath;
    }

    private void HandleSensorEvent(object sender, PairEventArgs e)
    {
        OnInputSignalLevelChanged(e.First, e.Second);
    }

    private void HandleMotionStopped(object sender, EventArgs e)
    {
        OnNoMotionDetected();
    }

    private void HandleMotionDetected(object sender, EventArg<Rect[]> e)
    {
        OnMotionDetected(e.Value);
    }

    private OnvifClient2 CreateEventsClient()
    {
        var options = new StreamProviderBase3(conParams, AllSubParams, "PT14S", true, false, false);
        var client = new OnvifClient2(options);
        // The client starts listening before it is handed to the shared store.
        client.RunListenOnvifFacts();
        return client;
    }
}
