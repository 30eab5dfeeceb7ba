/*
 * Wraps a live camera stream around an ONVIF client that all streams of one device share. Opening
 * the stream gets or creates that client and subscribes to its alarm, motion and detection events
 * as the stream types require. It then blocks until the client reports Connected or Failure. The
 * playback loop only waits until the stream runs, is cancelled or the client fails, and
 * ClearSources detaches the handlers and releases the shared reference.
 */
using System;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;
using Basic.Utils.Events;
using MideDor.DevCon.Onvif.Core;

public class OnvifLiveStream : CameraStreamBase
{
    #region Member Variables

    private readonly String _lockId;
    private OnvifClient2 _subStreamUpdater;        

    #endregion

    #region Construction

    public OnvifLiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        String ipAddress = ConnectionHelper.GetIpAddress(conParams);
        int port = ConnectionHelper.GetNetworkPortFromAddress(conParams, 80);
        // Key for the shared client: IP and port joined with a separator, so all channels of one
        // device reuse one client.
        _lockId = ipAddress + "|" + port;
    }

    #endregion

    #region Member Functions

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // Get creates the client only when no other stream holds this key; each Get is paired with
        // the Return in ClearSources.
        _subStreamUpdater = SharedObject<OnvifClient2>.Get(_lockId, GetOnvifDeviceSubStreamUpdater);
        if (StreamTypes.HasFlag(Gardalor.IpDevices.ChannelStreamTypes.IO))
        {
            _subStreamUpdater.AlarmInputChanged += OnMotionStateChanged;
        }
        if (StreamTypes.HasFlag(Gardalor.IpDevices.ChannelStreamTypes.MdStream))
        {
            _subStreamUpdater.MotionDetected += OnVideoAnalyticalDataChanged;
            _subStreamUpdater.DetectionRaised += OnMetaDataSeriesStarted;
        }
        // PerformRetry polls every 100 ms with no limit of its own and does not take the
        // cancellation token, so opening waits for as long as the client stays in any other state.
        bool connected = PerformRetry();
        return connected;
    }

    protected virtual StreamProviderBase3 CreateClientOptions()
    {
        // PT14S is an ISO 8601 duration of fourteen seconds.
        return new StreamProviderBase3(conParams, AllSubParams, "PT14S", true, false, false);
    }
    
    protected virtual void OnResolutionChanged(int motionDetectionNumber, int isEnabled)
    {
        // An alarm input change is passed on as an input signal level, made of the input number
        // and its state.
        OnInputSignalLevelChanged(motionDetectionNumber, isEnabled);
    }

    protected override void ClearSources()
    {
        // Returns the shared client only if OpenStream obtained it, so a stream that never started does
        // not release someone else's reference.
        if (_subStreamUpdater != null)
        {
            // All three handlers are removed whatever stream types were set; removing a handler
            // that was never attached leaves the event unchanged.
            _subStreamUpdater.AlarmInputChanged -= OnMotionStateChanged;
            _subStreamUpdater.MotionDetected -= OnVideoAnalyticalDataChanged;
            _subStreamUpdater.DetectionRaised -= OnMetaDataSeriesStarted;
            SharedObject<OnvifClient2>.Return(_lockId);
        }
    }

    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        while (!isRunning && !cancelToken.IsCancellationRequested && !HasConnectionFailed())
        {
            Thread.Sleep(500);
        }
    }

    protected bool HasConnectionFailed()
    {
        // Reads the shared client, so it can only be called after OpenStream has set it.
        return _subStreamUpdater.ConnectionStatus == ConnectionStatus.Failure;
    }

    private bool PerformRetry()
    {
        while (_subStreamUpdater.ConnectionStatus != ConnectionStatus.Connected)
        {
            if (HasConnectionFailed())
            {
                return false;
            }
            Thread.Sleep(100);
        }
        return true;
    }

    private OnvifClient2 GetOnvifDeviceSubStreamUpdater()
    {
        StreamProviderBase3 subParams = CreateClientOptions();
        var onvifDeviceSubStreamUpdater = new OnvifClient2(subParams);
        // Starts the client listening; this runs only when the shared object creates a new client,
        // not for later streams of the same device.
        onvifDeviceSubStreamUpdater.RunListenOnvifFacts();
        return onvifDeviceSubStreamUpdater;
    }

    private void OnMotionStateChanged(object sender, PairEventArgs e)
    {
        OnResolutionChanged(e.First, e.Second);
    }

    private void OnVideoAnalyticalDataChanged(object sender, EventArg<Rect[]> data)
    {
        OnMotionDetected(data.Value);
    }

    private void OnMetaDataSeriesStarted(object sender, EventArgs e)
    {
        OnNoMotionDetected();
    }

    #endregion
}
