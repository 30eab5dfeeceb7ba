/*
 * Turns a camera's HTTP stream into MJPEG frames for the MjpegFrameProvider3 base. OpenStream
 * builds a StreamReceiver and an optional motion detector from fields a subclass fills, ReadStream
 * registers four callbacks on that receiver, and CloseStream cancels and drops it. Video bytes go
 * whole to MjpegAssembler, headers replace LastHeader, and motion records reach MotionDetector
 * only when detection is enabled and its Start call succeeded.
 */
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows;

public abstract class ExtendedCameraStreamBase : MjpegFrameProvider3
{
    protected StreamReceiver SoundReader;
    protected PacketHeader4 LastHeader;
    protected MotionDetector3 MotionDetector;
    private bool isMotionDetectorStarted;

    public ExtendedCameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Same steps as the RTP variant: the base opens first, then the motion detector starts if
    /// enabled, and the method returns the receiver's Connect result; only VdgStreamType depends on
    /// conParams.IsSoundOn.
    /// </summary>
    protected override Boolean OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        base.OpenStream(cancellationToken);

        if (conParams.IsCamMDEnabled)
        {
            MotionDetector = new MotionDetector3(
                    Credentials2,
                    host,
                    port,
                    new Action<System.Windows.Rect[]>(OnMotionZonesChanged),
                    new Action(OnMotionStopped)
            );
            isMotionDetectorStarted = MotionDetector.Start();
        }


        if (conParams.IsSoundOn)
        {
            SoundReader = new StreamReceiver(
               Credentials2,
               host,
               port,
               ContentBase,
               conParams.IsNarrow,
               VdgStreamType.VideoAndAudio,
                new Byte[] { 4 }
           );
        }
        else
        {
            SoundReader = new StreamReceiver(
                   Credentials2,
                   host,
                   port,
                   ContentBase,
                   conParams.IsNarrow,
                   VdgStreamType.VideoOnly,
                    new Byte[] { 4 }
               );
        }

        return SoundReader.Connect();
    }

    /// <summary>
    /// Clearing SoundReader in the catch keeps a thrown Cancel from leaving the old receiver
    /// referenced.
    /// </summary>
    protected override void CloseStream()
    {
        try
        {
            if (SoundReader != null)
            {
                SoundReader.Cancel();
                SoundReader = null;
            }
        }
        catch (Exception)
        {
            SoundReader = null;
            throw;
        }
    }

    protected override void ReadStream(System.Threading.CancellationToken cancellationToken)
    {
        SoundReader.StartReceiving(
            OnVideoData,
            OnSecondaryData,
            OnHeaderData,
            OnMotionData,
            cancellationToken);
    }

    /// <summary>
    /// Unlike the RTP variant, chunks are appended whole, with no start-code splitting or end flag.
    /// </summary>
    private void OnVideoData(Byte[] b)
    {
        //! Захваченные данные
        if (b == null || b.Length == 0) return;

        MjpegAssembler.AppendData(b, 0, b.Length);
    }

    private void OnSecondaryData(Byte[] data)
    {
    }

    private void OnHeaderData(Byte[] b)
    {
        if (b == null || b.Length == 0) return;

        LastHeader = new PacketHeader4(b, 0, b.Length);
    }

    //! Обработка события о ГД.
    private void OnMotionData(Byte[] data)
    {
        if (!conParams.IsCamMDEnabled || !isMotionDetectorStarted)
            return;

        // Empty records throw; records shorter than six bytes make MotionData's constructor throw
        // IndexOutOfRangeException.
        if (data == null || data.Length == 0)
            throw new Exception("Парсер возвратил пустой массив");

        MotionDetector.HandleMotion(new MotionData(data, 0, data.Length));
    }
}
