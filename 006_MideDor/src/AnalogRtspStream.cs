/*
 * Plays one recorder channel over RTP/UDP and tracks that channel's analog video signal.
 * SelectStream resets the known signal state and, when AnalogSupportChecker finds device metadata,
 * takes a status checker shared per device address from SharedObject. That checker is created by
 * MakeAnalogCameraStatusChecker, and SelectStream subscribes to its StatusChanged.
 * ReleaseConnection unsubscribes and returns the checker under the same key. GetStreamPath treats
 * Streams as main/sub pairs per channel. Status events are kept only for this channel and for real
 * changes, and are then raised as device events.
 */
using System;
using Gardalor;
using Gardalor.CryptRijndael;
using Gardalor.FFMpeg2.Streams;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Storages;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SensorSettings;
using Gardalor.Streams;
using Gardalor.Video.Sensors;
using Basic;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Sdp;
using Basic.Streams;
using Basic.Utils;
using MideDor.UI.Main.Workbench.Sensors;
using SensorSettings = Gardalor.SensorSettings.SensorSettings;

/// <summary>
/// Камера
/// </summary>
public class AnalogRtspStream : LocalDevice
{
    /// <summary>
    /// Для получения информации о сигнале видео
    /// </summary>
    private IAnalogStatusChecker _analogCameraVideoLostChecker;

    /// <summary>
    /// Видео-канал
    /// </summary>
    protected int channelIndex;

    private bool? _isVideoSignalOk;

    public AnalogRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // ChannelNum is 1-based, and the zero-based index feeds the pair arithmetic in
        // GetStreamPath, so channel 1 gives 0.
        channelIndex = conParams.ChannelNum - 1;
        StreamOptions2.SetUseSubStreamTimeStamps(false);
    }

    /// <summary>
    /// Возможно переопределить, чтобы перед начала получения потока выполнить какие-то действия.
    /// </summary>
    protected override bool SelectStream()
    {
        // Resetting to unknown makes the first status event after each connect always raise a
        // device event, even if it repeats the last known state.
        _isVideoSignalOk = null;
        var device = new AnalogSupportChecker(conParams);
        // Если есть метаданные о возможностях устройства,
        // то делаем проверку статуса аппаратного сигнала видео, если камера аналоговая
        if (device.TryGetMetaData())
        {
            // All streams of the same address share one checker; a null result leaves this stream
            // without signal tracking.
            _analogCameraVideoLostChecker = SharedObject<IAnalogStatusChecker>.Get(
                                                conParams.Address, MakeAnalogCameraStatusChecker
                                                );
            if (_analogCameraVideoLostChecker != null)
                _analogCameraVideoLostChecker.StatusChanged +=
                    _AnalogCameraConnectingStatusChanged;
        }

        return base.SelectStream();
    }

    /// <summary>
    /// Возможно переопределить, чтобы перед окончанием получения потока выполнить какие-то действия.
    /// </summary>
    protected override void ReleaseConnection()
    {
        if (_analogCameraVideoLostChecker != null)
        {
            _analogCameraVideoLostChecker.StatusChanged -=
                _AnalogCameraConnectingStatusChanged;
            // Returned only when Get handed out a checker, under the same address key.
            SharedObject<IAnalogStatusChecker>.Return(conParams.Address);
            // Clearing the field stops a second ReleaseConnection from unsubscribing or returning
            // the shared checker twice.
            _analogCameraVideoLostChecker = null;
        }
        base.ReleaseConnection();
    }

    /// <summary>
    /// Какой протокол получения видеопотока использовать для конкретного устройства.
    /// </summary>
    protected override NetworkStreamType GetStreamType()
    {
        return NetworkStreamType.RtpUdp;
    }

    protected override string GetStreamPath()
    {
        if (subParams.StreamType == StreamTypes.main)
        {
            if (Streams.Count > 0)
            {
                // Main streams sit at even indexes, so channel 3 (index 2) takes Streams[4]; an
                // out-of-range index logs an error and returns null.
                int index = 2 * channelIndex;
                if (index >= Streams.Count || index < 0)
                {
                    Logger.WriteError(String.Format("Неверный номер канала: {0}", index));
                    return null; // Неверный индекс
                }
                SelectedStream = Streams[index];
                cameraHttpPort = SelectedStream.MediaType;
            }
        }
        else if (subParams.StreamType == StreamTypes.sub)
        {
            if (Streams.Count > 1)
            {
                // Sub streams sit at the odd index after their main stream, so channel 3 takes
                // Streams[5]; at least two entries are required.
                int index = 2 * channelIndex + 1;
                if (index >= Streams.Count || index < 0)
                {
                    Logger.WriteError(String.Format("Неверный номер канала: {0}", index));
                    return null; // Неверный индекс
                }
                SelectedStream = Streams[index];
                cameraHttpPort = SelectedStream.MediaType;
            }
        }

        // If Streams is too short or the type is neither main nor sub, SelectedStream keeps its
        // earlier value and is still checked here.
        if (Client.IsVideoCameraAvailable(SelectedStream))
        {
            return SelectedStream.UriPath;
        }
        return null;
    }

    /// <summary>
    /// Обработка изменения состояния видеосигнала аналоговой камеры
    /// </summary>
    private void _AnalogCameraConnectingStatusChanged(object sender, ChannelConnectionEventArgs e)
    {
        // The checker reports channels of the whole device, so events are compared with the
        // 1-based ChannelNum, not channelIndex.
        if (e.ChannelNumber != conParams.ChannelNum)
            return;

        // Only a change raises an event: true after true is dropped, and false after true raises
        // DisconnectingAnalogCameraEvent.
        if (_isVideoSignalOk != null && _isVideoSignalOk == e.IsConnected)
            return;

        _isVideoSignalOk = e.IsConnected;
        IpDeviceEvent ev = e.IsConnected
                               ? (IpDeviceEvent)
                                 new EstablishedConnectionAnalogCameraEvent(conParams.ChannelNum)
                               : new DisconnectingAnalogCameraEvent(conParams.ChannelNum);

        SetDependsOnVideoSignalStatusEvent(ev);
    }

    private IAnalogStatusChecker MakeAnalogCameraStatusChecker()
    {
        return new IsapiAnalogStatusChecker(conParams);
    }

    private class AlalogStatusChekerSharedObject : SharedObject<IAnalogStatusChecker>
    {
    }
}
