/*
 * Shared RTSP capture logic for camera frame providers. It owns the RtspStreamReceiver and the
 * motion detector, and turns received video payloads into frames. A derived class must fill
 * textUrl, controlPort and path, and VideoWidth and VideoHeight when camera motion detection is
 * on, before calling CreateRtspObject here. StartCapturingRtsp starts reception and
 * CloseRtspConnections disposes the receiver. Video bytes go through DataReceived1Handler into
 * FrameWriter. With motion detection on, a third channel feeds DataReceived3Handler, which parses
 * each packet and passes its NAL units to MotionDetector.
 */
using Server.Alert;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Basic;
using Basic.Net;
using Basic.Threads;
using Basic.Strings;
using MideDor.DevCon.Vivotek;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Exception;
using Gardalor.Config;
using Gardalor.IO;
using RtspServerTest.MsgProcess;
using Gardalor.Threads;
using Gardalor.Diagnostic;
using Gardalor.SettingObjects;
using Basic.Strings.Match;

public abstract class StreamProviderBase2 : FrameProviderBase3
{
    /// <summary>
    /// Frame size given to the motion detector; derived classes set it before CreateRtspObject
    /// runs.
    /// </summary>
    protected double VideoWidth;
    protected double VideoHeight;
    protected MotionRegionDetector MotionDetector;
    protected RtspStreamReceiver rtspReceiver;

    public StreamProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Создаем объекты RTSP.
    /// </summary>
    /// <param name="cancellationToken">Объект для отмены задачи.</param>
    /// <returns>Флаг успешности создания.</returns>
    protected override bool CreateRtspObject(CancellationToken cancellationToken)
    {
        // The frame buffer and timestamp state are reset before the receiver below is built, so
        // each connection starts with new GUIDs and zero timestamps.
        FrameWriter.Clear();
        _rtp_startTimeGuid = Guid.NewGuid();
        lastVideoTimeStamp = 0;
        _rtp_counter_1GMS = Guid.NewGuid();
        lastVideoTimeStamp_1GMS = 0;

        // The detector is rebuilt on every connection with the current VideoWidth and VideoHeight,
        // so those must already hold the stream size.
        MotionDetector = new MotionRegionDetector(OnMotionDetected, OnMotionEnded, VideoWidth, VideoHeight);

        // Audio is requested only when sound is on; otherwise the session asks for video only. All
        // other arguments are the same in both branches.
        if (conParams.IsSoundOn)
            rtspReceiver = new RtspStreamReceiver(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, 
                                            textUrl, controlPort, path, 
                                            conParams.IsNarrow, RtspPacketParser.ConnectionTimeOut, conParams.IsIpv6Enabled);
        else
            rtspReceiver = new RtspStreamReceiver(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, 
                                            textUrl, controlPort, path, 
                                            conParams.IsNarrow, RtspPacketParser.ConnectionTimeOut, conParams.IsIpv6Enabled);

        // The result of StartConnection is the success flag returned to the caller.
        return rtspReceiver.StartConnection();
    }

    /// <summary>
    /// Запуск захвата через RTSP.
    /// </summary>
    /// <param name="cancellationToken">Объект для отмены выполнения задачи.</param>
    protected override void StartCapturingRtsp(CancellationToken cancellationToken)
    {
        // The three-handler overload adds the motion-detection handler; without it only the video
        // and audio handlers are attached.
        if (conParams.IsCamMDEnabled)
            rtspReceiver.ReceiveAsync(DataReceived1Handler, DataReceived2Handler, DataReceived3Handler, cancellationToken);
        else
            rtspReceiver.ReceiveAsync(DataReceived1Handler, DataReceived2Handler, cancellationToken);
    }

    /// <summary>
    /// Закрытие RTSP соединения.
    /// </summary>
    protected override void CloseRtspConnections()
    {
        try
        {
            if (rtspReceiver != null)
            {
                rtspReceiver.Dispose();
                rtspReceiver = null;
            }
        }
        catch (System.Exception)
        {
            // The field is cleared even when Dispose throws, so a later close does not dispose the
            // same receiver again; the exception still reaches the caller.
            rtspReceiver = null;
            throw;
        }
    }

    /// <summary>
    /// Инициализация сырых данных.
    /// </summary>
    /// <param name="crudeData">Сырые данные.</param>
    /// <param name="endMarker">Флаг конца пакета данных.</param>
    protected override void DataReceived1Handler(byte[] crudeData, Boolean endMarker)
    {
        if (null == crudeData || 0 == crudeData.Length)
            return;

        // The payload is cut at H.264 start-code bytes. Every piece but the last is added with
        // endMarker false, and only the last carries the caller's endMarker. A split with no
        // pieces writes nothing.
        var framesStart = crudeData.SplitByBytes(FrameFormatHelper.GetFrameStartBytes(VideoStreamFormats.H264));
        if (framesStart.Count > 0)
        {
            for (int i = 0; i < framesStart.Count - 1; i++)
            {
                FrameWriter.AddToDataBuffer(framesStart[i], 0, framesStart[i].Length, false,
                    _rtp_startTimeGuid, ref lastVideoTimeStamp);
            }

            FrameWriter.AddToDataBuffer(framesStart[framesStart.Count - 1], 0, framesStart[framesStart.Count - 1].Length, endMarker,
                _rtp_startTimeGuid, ref lastVideoTimeStamp);
        }
    }

    /// <summary>
    /// Обработка данных детектора движения.
    /// </summary>
    /// <param name="crudeData">Сырые данные.</param>
    /// <param name="endMarker">Флаг конца пакета данных.</param>
    private void DataReceived3Handler(byte[] crudeData, Boolean endMarker)
    {
        if (null == crudeData || 0 == crudeData.Length)
            return;

        // Each motion packet is parsed on its own, and its NAL units go to the detector; a null or
        // empty list is skipped.
        var packetParser = new RtspPacketParser(crudeData, 0, crudeData.Length);
        ProcessNalUnits(packetParser.Packet.Payload.NalUnits);
    }

    private void ProcessNalUnits(List<NalUnit> nalUnits)
    {
        if (null == nalUnits || 0 == nalUnits.Count)
            return;

        MotionDetector.Detect(nalUnits);
    }
}
