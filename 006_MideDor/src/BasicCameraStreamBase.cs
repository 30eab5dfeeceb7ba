/*
 * Turns a camera's HTTP stream into frames for the RTP-based frame provider it extends. Connect
 * builds a StreamReceiver from the host, port, credentials and ContentBase a subclass has set,
 * plus an optional motion detector. ReadStream then hands four callbacks to the receiver: video
 * bytes are cut at start codes and fed to FrameAssembler, headers replace LastHeader, and motion
 * records go to MotionDetector. Connect must run before ReadStream, since ReadStream uses
 * SoundReader without a null check.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;

public abstract class BasicCameraStreamBase : RtpFrameProviderBase2
{
    protected StreamReceiver SoundReader;
    protected PacketHeader4 LastHeader;
    protected MotionDetector3 MotionDetector;
    /// <summary>
    /// Set from MotionDetector.Start(); while false, OnMotionData drops every motion record.
    /// </summary>
    private Boolean isMotionDetectorStarted;

    public BasicCameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// The result is the receiver's Connect result; the base call runs first for its side effects.
    /// The two receiver constructions differ only in VdgStreamType, chosen by conParams.IsSoundOn.
    /// </summary>
    protected override Boolean Connect(System.Threading.CancellationToken cancellationToken)
    {
        base.Connect(cancellationToken);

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
                new Byte[] { 1, 3, 2 }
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
                    new Byte[] { 1, 3, 2 }
               );
        }

        return SoundReader.Connect();
    }

    protected override void CloseStream()
    {
        // The reference is cleared even when Cancel throws, and the exception still reaches the
        // caller.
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

    private void OnVideoData(Byte[] b)
    {
        //! Захваченные данные
        if (b == null || b.Length == 0) return;

        Byte[] startCode = new Byte[4] { 0x00, 0x00, 0x00, 0x01 };

        // Each piece but the last is appended with false and the last with true, so three pieces
        // get false, false, true; FrameTimestamp is passed by ref and shared across all calls.
        List<byte[]> nalUnits = RtpPacketBuffer.Split(b, startCode);
        if(nalUnits.Count > 0)
        {
            for (int i = 0; i < nalUnits.Count - 1; i++)
            {
                FrameAssembler.AppendPacket(nalUnits[i], 0, nalUnits[i].Length, false, StreamId, ref FrameTimestamp);
            }
            
            FrameAssembler.AppendPacket(nalUnits[nalUnits.Count-1], 0, nalUnits[nalUnits.Count - 1].Length, true, StreamId, ref FrameTimestamp);
        }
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

        // A non-empty record still needs at least six bytes, since MotionData reads up to offset +
        // 5.
        if(data == null || data.Length == 0)
            throw new Exception("Парсер возвратил пустой массив");

        MotionDetector.HandleMotion(new MotionData(data, 0, data.Length));
    }

}
