/*
 * Streams one channel of an analog-input recorder as RTSP interleaved over TCP. The stream entry
 * is picked from a registry list by channel and stream type. The device's video-lost notifications
 * are passed on as camera connection events. PrepareStream resets the connection state, subscribes
 * to a notifier shared per device address and loads _cameraStreamsInfo, all before the base
 * preparation runs; GetStreamUri reads that list, so it must already be filled. ReleaseStream
 * unsubscribes and returns the shared notifier. Only changes of connection state produce events.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Events;

public class AnalogCameraStream : MediaStreamBase
{
    #region Membres
    private IVideoLostNotifier _analogCameraVideoLostChecker;
    /// <summary>
    /// Zero-based index from the one-based ChannelNum; for example ChannelNum 3 gives 2.
    /// </summary>
    protected int channelIndex;

    /// <summary>
    /// Last connection state reported for this channel. Null means none has been seen yet, so the
    /// first notification always raises an event; PrepareStream resets it.
    /// </summary>
    private bool? _lastConnectState;
    private List<ChannelPosition> _cameraStreamsInfo;
    #endregion

    #region Construction
    public AnalogCameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        channelIndex = conParams.ChannelNum - 1;
        Logger2.SetEnabled(false);
    }
    #endregion

    protected override bool PrepareStream()
    {
        _lastConnectState = null;
        var checker = new StreamProbe(conParams);
        // The notifier is attached only when the probe accepts the address; otherwise this stream
        // raises no video-lost events.
        if (checker.IsAddressMatchPattern())
        {
            // Keyed by address, so several channel streams of one device can share one notifier;
            // CreateVideoLostNotifier is passed as the factory.
            _analogCameraVideoLostChecker = Basic.Utils.SharedObject<IVideoLostNotifier>.Get(conParams.Address, CreateVideoLostNotifier);
            if (_analogCameraVideoLostChecker != null)
            {
                _analogCameraVideoLostChecker.VideoLost += OnVideoLost;
            }
        }

        _cameraStreamsInfo = ChannelRegistry.GetChannelPositions();
        return base.PrepareStream();
    }

    protected override void ReleaseStream()
    {
        if (_analogCameraVideoLostChecker != null)
        {
            _analogCameraVideoLostChecker.VideoLost -= OnVideoLost;
        }
        // Hands back the shared notifier under the same address key used in PrepareStream.
        Basic.Utils.SharedObject<IVideoLostNotifier>.Return(conParams.Address);
        base.ReleaseStream();
    }

    protected override Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType GetConnectionType()
    {
        return Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.TcpInterleaved;
    }

    protected override string GetStreamUri()
    {
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            // The main stream uses the even slot 2*channelIndex; the sub stream uses the odd slot
            // after it.
            if (_cameraStreamsInfo.Count > 0)
            {
                //Для основного потока этого устройства на входе устройства получается
                //число из [0,1], но номера потоков, которые показывает регистратор при опросе имеют значения 101,102,201,202,301,302....
                //aka выбегаем на 2 + 1
                //probably, устаревший код - нам больше не нужно добавлять к этому значению 1.
                int index = 2 * channelIndex;
                // Example: ChannelNum 2 gives index 2, and a list of only 2 entries puts it out of
                // range, so an error is logged and no URI is returned.
                if (index >= _cameraStreamsInfo.Count || index < 0)
                {
                    Logger.HandleError(string.Format("Неверный номер канала: {0}", index));
                    return null;
                }
                currentPosition = _cameraStreamsInfo[index];
                // The port comes from the chosen entry's Line.
                Port = currentPosition.Line;
            }
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            // The sub stream needs at least two entries, because its slot is 2*channelIndex+1.
            if (_cameraStreamsInfo.Count > 1)
            {
                //Для доп потока этого устройства на входе устройства получается
                //число из [0,1], но номера потоков, которые показывает регистратор при опросе имеют значения 101,102,201,202,301,302....
                //aka выбегаем на 2 + 1
                int index = 2 * channelIndex + 1;
                if (index >= _cameraStreamsInfo.Count || index < 0)
                {
                    Logger.HandleError(string.Format("Неверный номер канала: {0}", index));
                    return null;
                }
                currentPosition = _cameraStreamsInfo[index];
                Port = currentPosition.Line;
            }
        }

        // The URI is the entry's Text, returned only if the registry reports that position as
        // available; otherwise null.
        if (ChannelRegistry.IsAvailable(currentPosition))
        {
            return currentPosition.Text;
        }

        return null;
    }

    private void OnVideoLost(object sender, VideoLostEventArgs e)
    {
        // Notifications for other channels of the shared device are dropped, comparing against the
        // one-based ChannelNum.
        if (e.ChannelId != conParams.ChannelNum)
            return;
        // Repeats of the same state are dropped, so each change of state gives exactly one event.
        if (e.IsConnected == _lastConnectState)
            return;
        _lastConnectState = e.IsConnected;

        Gardalor.IpDevices.Events.IpDeviceEvent ipDeviceEvent;
        if (!e.IsConnected)
            ipDeviceEvent = new Gardalor.IpDevices.Events.DisconnectingAnalogCameraEvent(conParams.ChannelNum);
        else
            ipDeviceEvent = new Gardalor.IpDevices.Events.EstablishedConnectionAnalogCameraEvent(conParams.ChannelNum);
        OnIpDeviceEvent(ipDeviceEvent);
    }

    private IVideoLostNotifier CreateVideoLostNotifier()
    {

        return new AnalogStatusChecker(conParams);

    }
    class AlalogStatusChekerSharedObject : Basic.Utils.SharedObject<IVideoLostNotifier>
    {
    }
}
