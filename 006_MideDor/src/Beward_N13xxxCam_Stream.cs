using System;
using System.Text;
using System.Threading;
using System.Windows;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Parsing.TransportLevel.Pattern;

/// <summary>
/// Видеопоток с камеры типа Beward_N13xxx 
/// </summary>
internal class Beward_N13xxxCam_Stream : CameraStreamBase
{
    #region Fileds

    private AlarmSession httpDataReader;
    private DetectionBaseHelper<string, DetectionArea3> _detectionHelper;
    /// <summary>
    /// Number of motion groups to subscribe to; it is replaced in OpenStream by the value read
    /// from the camera.
    /// </summary>
    private int _motionSettingPeriod = 10;

    #endregion

    #region .ctor

    public Beward_N13xxxCam_Stream(ConnectionParameters conParams, SubStreamParameters subParams) : 
        base(conParams, subParams)
    {
    }


    #endregion

    #region Abstract memebrs impls

    /// <summary>
    /// Создает помощник детектора движения
    /// </summary>
    protected virtual DetectionBaseHelper<string, DetectionArea3> CreateDetectionHelper()
    {
        // Virtual so a derived camera can supply a different detection helper; it is called once
        // per OpenStream.
        return new Beward_NSeries_DetectionHelper(this.conParams, this.MoveZonesHandler, this.DetectionChanged);
    }

    /// <summary>
    /// <see cref="FrameProviderBase7.StartStream"/>
    /// </summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        this._InitHttpPortNumber(80);

        // Reads the motion group count from the camera's Motion.MaxCnt parameter; if no number is
        // found, the parse falls back to 10, the same as the field default.
        this._motionSettingPeriod = Basic.ConvertHelper.StringToInt(System.Text.RegularExpressions.Regex.Match(HttpDeviceHelper.GetTextWithOptions(this.credentials, String.Format("http://{0}:{1}{2}", this.ipAddress, this.httpPort, "/cgi-bin/admin/param?action=list&group=Motion.MaxCnt"), false, true, null, "\r\n", false, 15000), @"(?<=MaxCnt=)(\d+)").ToString(), 10);

        // The path lists groups 0..MaxCnt-1, e.g. MaxCnt=4 gives "group=0,1,2,3". A count of 1 or
        // less leaves only group 0.
        string detSubOption = "/cgi-bin/admin/detection?type=motion&group=0";
        for(int i = 1; i < this._motionSettingPeriod; i++)
        {
            detSubOption += "," + i;
        }

        // The helper is created and initialized before the alarm session starts, so any detection
        // data that arrives already has a handler.
        this._detectionHelper = this.CreateDetectionHelper();
        this._detectionHelper.Initialize();
        this.httpDataReader = new AlarmSession(this.ipAddress, this.httpPort, 
            detSubOption, 
            this.credentials, 
            ConnectionHelper.IsSecureConnectionEnabled(this.conParams),
            null, this.GetStreamTimeout()
            );
        this.httpDataReader.Start();

        return true;
    }

    /// <summary>
    /// <see cref="FrameProviderBase7.StopStream"/>
    /// </summary>
    protected override void ClearSources()
    {
        // Each resource is checked and nulled, so ClearSources can run more than once, or after a
        // OpenStream that failed partway.
        if (this.httpDataReader != null)
        {
            this.httpDataReader.Dispose();
            this.httpDataReader = null;
        }
        if (this._detectionHelper != null)
        {
            this._detectionHelper.FreeResources();
            this._detectionHelper = null;
        }
    }

    /// <summary>
    /// <see cref="FrameProviderBase7.ProcessFrames"/>
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        var sourceStream = ServiceLocator.GetService<ChunkReader3>(this.socket);
        while (!cancellationToken.IsCancellationRequested)
        {
            ByteDataChunk receivedData = sourceStream.ReadChunk(cancellationToken);
            // The detection events come as ASCII text, decoded only over the chunk's own slice of
            // the buffer.
            string motionInfo = Encoding.ASCII.GetString(receivedData.Buffer, receivedData.BeginOffset, receivedData.Length);
            this._detectionHelper.ProcessDetectionData(motionInfo);
        }
    }

    /// <summary>
    /// <see cref="FrameProviderBase7.CreateParser"/>
    /// </summary>
    protected override ParserParameters CreateRtpParser()
    {
        // The parser reads from the alarm session's stream, so it depends on OpenStream having
        // created httpDataReader first.
        return new PatternParser3(this.httpDataReader.GetDataStream(),
            ClientInfo.JpegBoundary,
            ClientInfo.JpegBoundary, 
            IncomingBorder.Right);
    }

    #endregion
}
