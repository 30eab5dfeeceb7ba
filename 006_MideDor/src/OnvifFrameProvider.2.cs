/*
 * Turns ONVIF device events into motion notifications for the frame-provider base class. Providers
 * that share an IP and port share one OnvifEventListener, fetched by key from SharedObject and
 * created and started by CreateEventListener. ConnectToDevice attaches handlers according to the
 * channel stream flags and then blocks until the listener reports Connected or Failure.
 * WaitWhileRunning polls until a stop is requested or the listener fails, and ReleaseConnection
 * detaches the handlers and returns the listener under the same key.
 */
using System;
using System.Threading;
using System.Windows;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

using Basic.Utils;
using Basic.Utils.Events;

using MideDor.DevCon.Onvif.Core;



public class OnvifFrameProvider : FrameProviderBase9
{

    /// <summary>
    /// IP and port joined together, so every provider for the same camera address gets the same
    /// shared listener.
    /// </summary>
    private readonly string _consmapKey;
    private OnvifEventListener _eventsConsumer;



    public OnvifFrameProvider(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(
            conParams,
            subParams
        )
    {
        var ip = CameraNetworkInfo.GetIpAddress(conParams);
        var port = CameraNetworkInfo.GetNetworkPortFromAddress(conParams, 80);
        _consmapKey = ip + port;
    }

    protected override bool ConnectToDevice()
    {
        // Each Get here is paired with the Return in ReleaseConnection under the same key.
        _eventsConsumer = SharedObject<OnvifEventListener>.Get(
            _consmapKey,
            CreateEventListener
            );

        // Both flags may be set at once, in which case all three handlers are attached.
        if (GetChannelStreams().HasFlag(ChannelStreamTypes.EventsMotionDetection))
        {
            _eventsConsumer.AlarmInputChanged += ConnectionEvents_MotionDetected;
        }

        if (GetChannelStreams().HasFlag(ChannelStreamTypes.EventsMotionDetectionWithZones))
        {
            _eventsConsumer.MotionRegionsChanged += ConnectionEvents_MotionRegionsChanged;
            _eventsConsumer.DetectionUpdated += ConnectionEvents_OnMotionDetectionStopped;
        }

        var result = SubscribeEvents();

        return result;
    }


    /// <summary>
    /// Overriding this changes the settings of the listener built by CreateEventListener.
    /// </summary>
    protected virtual StreamProviderSettings CreateStreamSettings()
    {
        var consParams = new StreamProviderSettings(
            conParams,
            AllSubParams,
            eventNotificationTimout: "PT14S",
            needResetMotionDetectionStateByTimeout: true,
            isAlternativeStream: false,
            isUsingOnlyExternalPort: false
            );

        return consParams;
    }

    protected virtual void OnMotionChanged(int left, int top)
    {
        base.OnMotionDetected(left, top);
    }

    /// <summary>
    /// Removing a handler that was never added is harmless in C#, so all three are removed
    /// whichever flags were set.
    /// </summary>
    protected override void ReleaseConnection()
    {
        if (_eventsConsumer != null)
        {
            _eventsConsumer.AlarmInputChanged -= ConnectionEvents_MotionDetected;
            _eventsConsumer.MotionRegionsChanged -= ConnectionEvents_MotionRegionsChanged;
            _eventsConsumer.DetectionUpdated -= ConnectionEvents_OnMotionDetectionStopped;

            SharedObject<OnvifEventListener>.Return(_consmapKey);
        }
    }

    /// <summary>
    /// Polls every 500 ms; _doStop comes from the base class.
    /// </summary>
    protected override void WaitWhileRunning()
    {
        while (!_doStop && !IsConnectionFailed())
        {
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Requires ConnectToDevice to have set _eventsConsumer first.
    /// </summary>
    protected bool IsConnectionFailed()
    {
        return _eventsConsumer.ConnectionStatus == ConnectionStatus.Failure;
    }

    /// <summary>
    /// Polls every 100 ms with no timeout: returns true on Connected, false on Failure, and keeps
    /// waiting on any other status.
    /// </summary>
    private bool SubscribeEvents()
    {
        while (_eventsConsumer.ConnectionStatus != ConnectionStatus.Connected)
        {
            if (IsConnectionFailed())
            {
                return false;
            }

            Thread.Sleep(100);
        }

        return true;
    }

    private OnvifEventListener CreateEventListener()
    {
        var consParams = CreateStreamSettings();

        var result = new OnvifEventListener(consParams);

        // Listening starts before the listener is returned, so it is already running when first
        // shared.
        result.StartListening();

        return result;
    }


    private void ConnectionEvents_MotionDetected(object sender, MotionEventArgs e)
    {
        OnMotionChanged(e.RegionX, e.RegionY);
    }

    private void ConnectionEvents_MotionRegionsChanged(object sender, EventArg<Rect[]> e)
    {
        UpdateMotionRegions(e.Value);
    }

    private void ConnectionEvents_OnMotionDetectionStopped(object sender, EventArgs e)
    {
        StopMotionDetection();
    }

}
