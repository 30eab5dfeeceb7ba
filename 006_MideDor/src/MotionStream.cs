using System;
using System.Text;
using System.Threading;
using System.Windows;
using AlarmSession = HttpStreamClient;
using ChunkReader3 = PatternParser2;
using Beward_N35110_DetectionHelper = CameraStreaming.MotionDetectionHelper;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Parsing.TransportLevel.Pattern;

/// <summary>
/// Видеопоток с камеры типа Beward_N35110
/// </summary>
public class MotionStream : CameraStreamBase
{
    #region Fileds

    private AlarmSession httpDataReader;

    #region Detectors

    /// <summary>
    /// Детектор движения
    /// </summary>
    private DetectionBaseHelper<string, DetectionArea3> _detectionHelper;

    #endregion

    #endregion

    #region .ctor

    /// <summary>
    /// См. базовый класс
    /// </summary>
    public MotionStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }


    #endregion

    #region Abstract memebrs impls

    /// <summary>
    /// Virtual so a derived camera can supply its own detection helper.
    /// </summary>
    protected virtual DetectionBaseHelper<string, DetectionArea3> CreateDetectionHelper()
    {
        return new Beward_N35110_DetectionHelper(this.conParams, this.OnMotionDetected, this.OnNoMotionDetected);
    }

    /// <summary>
    /// См. базовый класс
    /// </summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        this.SetServerAndPort(80);

        //Создадим и запустим детектор 
        this._detectionHelper = this.CreateDetectionHelper();
        // The detector is initialized before the alarm session starts, so detection data always
        // has a handler.
        this._detectionHelper.Initialize();

        //Наладим конвейер получения данных детектора
        const string REQ = "/cgi-bin/admin/detection?type=motion&group=0,1,2,3,4,5";

        this.httpDataReader = new AlarmSession(
            this.ipAddress,
            this.port,
            REQ,
            this.credentials,
            ConnectionHelper.IsSecureConnectionEnabled(this.conParams),
            null);

        this.httpDataReader.Open();

        return true;
    }

    /// <summary>
    /// См. базовый класс
    /// </summary>
    protected override void ClearSources()
    {
        // Here the helper is freed but its field is not nulled, unlike httpDataReader.
        if (this._detectionHelper != null)
        {
            this._detectionHelper.FreeResources();
        }
        if (this.httpDataReader != null)
        {
            // Disposing the session and nulling the field lets ClearSources be called again without
            // effect.
            this.httpDataReader.Close();
            this.httpDataReader = null;
        }
    }

    /// <summary>
    /// См. базовый класс
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        var sourceStream = this.frameAssembler.CreateParser<ChunkReader3>(this.frameSource);
        while (!cancellationToken.IsCancellationRequested)
        {
            ByteDataChunk receivedData = sourceStream.ReadChunk(cancellationToken);
            // The motion events are ASCII text, decoded only over the received chunk's slice.
            string motionInfo = System.Text.Encoding.ASCII.GetString(receivedData.Buffer, receivedData.BeginOffset, receivedData.Length);
            this._detectionHelper.ProcessDetectionData(motionInfo);
        }
    }

    /// <summary>
    /// См. базовый класс
    /// </summary>
    protected override ParserParameters CreateRtpParser()
    {
        // The parser wraps the alarm session's stream, so OpenStream must have run first.
        return new PatternParser3(this.httpDataReader.ResponseStream,
            System.Text.Encoding.ASCII.GetBytes("--myboundary"),
            System.Text.Encoding.ASCII.GetBytes("--myboundary"),
            Basic.Parsing.TransportLevel.Pattern.IncomingBorder.Last);
    }

    #endregion
}
