/*
 * Provides RTSP frames for the camera. The media path is chosen from the sub-stream settings, and
 * the RTSP port is asked from the device over SOAP. OpenStream creates the motion-detection and
 * alarm-input helpers that the connection flags call for, before the base class opens the stream,
 * so metadata arriving afterwards finds them. OnMetadataData passes each helper one byte from each
 * chunk, and ClearSources releases the helpers.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;

public class VH_RealTimeFrameProviding_dH265 : RtspFrameProvider
{
    /// <summary>
    /// Both helpers stay null until OpenStream creates them and are set back to null in
    /// ClearSources.
    /// </summary>
    private LG_LSeries_InputsHelper _alarmInputHandler;
    private LG_LSeries_DetectionHelper _detectionDataProcessor;

    public VH_RealTimeFrameProviding_dH265(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.BitOrder = GBitOrder.Normal;
    }

    /// <summary>
    /// With the profile flag off, Profile "main" gives "/main". With it on, the Main stream gives
    /// "/Master-0?profile=Master-0" and every other stream type gives the Slave-0 form.
    /// </summary>
    protected override string GetMediaPath()
    {
        if (!subParams.IsUsingCamProfileSetting) // Слежу за тем включен ли флаг использования профиля
        {
            return "/" + subParams.Profile;
        }

        string _StreamProfileName = string.Empty;
        if (subParams.StreamType != Gardalor.StreamTypes.Main)
        {
            _StreamProfileName = "Slave-0";
        }
        else
        {
            _StreamProfileName = "Master-0";
        }
        return "/" + _StreamProfileName + "?profile=" + _StreamProfileName;  // Формат обращения для Caldabex L серии камер
    }


    /// <summary>
    /// Asks the device on every call; QueryRtspPort returns 554 for an empty response and passes
    /// 554 as the fallback when the matched value is converted.
    /// </summary>
    protected override int GetTcpPort()
    {
        return RtspPortProbe.QueryRtspPort(base.Credentials, string.Format("http://{0}/soap", conParams.Address));
    }



    protected override bool OpenStream(CancellationToken token)
    {
        // Connect to the DetectionData-sensitive port
        if (conParams.IsCamMDEnabled)
        {
            _detectionDataProcessor = new LG_LSeries_DetectionHelper(conParams, this.OnMotionDetected, this.OnNoMotionDetected);
            _detectionDataProcessor.Initialize();
        }

        // Connect to the AlarmIn-sensitive port
        if (conParams.IsIOProcessingOn)
        {
            _alarmInputHandler = new LG_LSeries_InputsHelper(this.OnInputSignalLevelChanged);
        }

        return base.OpenStream(token);
    }

    /// <summary>
    /// The base sources are cleared first; each helper is released only if its flag is still set
    /// and the helper exists.
    /// </summary>
    protected override void ClearSources()
    {
        base.ClearSources();
        if (conParams.IsCamMDEnabled && _detectionDataProcessor != null)
        {
            _detectionDataProcessor.FreeResources();
            _detectionDataProcessor = null;
        }
        if (conParams.IsIOProcessingOn && _alarmInputHandler != null)
        {
            _alarmInputHandler.FreeResources();
            _alarmInputHandler = null;
        }
    }

    /// <summary>
    /// Null chunks are ignored; the detection helper receives the byte at index 9 and the
    /// alarm-input helper the byte at index 33, so a chunk must reach those offsets.
    /// </summary>
    protected override void OnMetadataData(Basic.Data.ByteDataChunk value, bool marker, double timestamp)
    {
        if (value == null)
            return;
        if (conParams.IsCamMDEnabled)
        {
            _detectionDataProcessor.ProcessDetectionData(value[9]);
        }
        if (conParams.IsIOProcessingOn)
        {
            _alarmInputHandler.ProcessAlarmInData(value[33]);
        }
    }
}
