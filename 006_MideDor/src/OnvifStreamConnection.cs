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

/// <summary>
/// RTSP stream from an ONVIF device that also wires camera motion and input events when they are
/// requested.
/// </summary>
internal class OnvifStreamConnection : RtspFrameProvider
{
    public const int HttpPort = 80;

    protected readonly OnvifClient Device;

    private readonly string _sharedEventsKey;

    private OnvifClient2 _eventsClient;

    protected virtual bool IsMotionDetectionEnabled
    {
        get { return false; }
    }

    protected override NetworkStreamType GetStreamType()
    {
        var streamType = conParams.IsSoundOn ? NetworkStreamType.VideoAudio : NetworkStreamType.Video;
        // Without pull-point event support, motion has to come through the RTSP metadata track, so
        // a metadata stream type is requested instead.
        if (conParams.IsCamMDEnabled && !Device.SupportsPullPointEvents)
        {
            streamType = streamType == NetworkStreamType.VideoAudio
                ? NetworkStreamType.VideoAudioMetadata
                : NetworkStreamType.VideoMetadata;
        }

        return streamType;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        var additionalParams = subParams.AdditionalParams?.ToLowerInvariant();
        var parsedTypes = ParseConnectionTypes(additionalParams, false);
        // Types from AdditionalParams take priority; otherwise the configured list is copied,
        // because ConnectionTypes is overwritten inside the loop.
        var connectionTypes = parsedTypes.Any() ? parsedTypes : new List<ConnectionType>(ConnectionTypes);

        foreach (var connectionType in connectionTypes)
        {
            // Narrowed to the single type being tried so the base connection uses only it.
            ConnectionTypes = new List<ConnectionType> { connectionType };
            Device.Initialize(connectionType);

            var needsEvents = (conParams.IsIOProcessingOn || conParams.IsCamMDEnabled)
                              && subParams.StreamType == StreamTypes.MAIN;
            if (needsEvents)
            {
                var forcePullPoint = GetAdditionalParam("ForcePullPointEvents", false);
                if (forcePullPoint || Device.SupportsPullPointEvents)
                {
                    // The events client is shared under one key and created on first use; every
                    // Get must be matched by the Return in ReleaseSharedEvents.
                    _eventsClient = SharedObject<OnvifClient2>.Get(_sharedEventsKey, CreateEventsClient);
                    _eventsClient.MotionDetected += HandleMotionDetected;
                    _eventsClient.MotionStopped += HandleMotionStopped;
                    _eventsClient.SensorEvent += HandleSensorEvent;
                }
            }

            if (base.OpenStream(cancellationToken))
            {
                return true;
            }
        }

        Logger.LogError("Onvif. Could not connect with any connection type.");
        return false;
    }

    protected override void ClearSources()
    {
        Device.Close();
        if (_eventsClient != null)
        {
            _eventsClient.MotionDetected -= HandleMotionDetected;
            _eventsClient.MotionStopped -= HandleMotionStopped;
            _eventsClient.SensorEvent -= HandleSensorEvent;
            SharedObject<OnvifClient2>.Return(_sharedEventsKey);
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
        ProcessSensorEvent(e.First, e.Second);
    }

    private void HandleMotionStopped(object sender, EventArgs e)
    {
        ProcessMotionStopped();
    }

    private void HandleMotionDetected(object sender, EventArg<Rect[]> e)
    {
        ProcessMotion(e.Value);
    }

    private OnvifClient2 CreateEventsClient()
    {
        // "PT14S" is an ISO 8601 duration of 14 seconds.
        var options = new StreamProviderBase3(conParams, AllSubParams, "PT14S", true, false, false);
        var client = new OnvifClient2(options);
        client.Subscribe();
        return client;
    }
}
