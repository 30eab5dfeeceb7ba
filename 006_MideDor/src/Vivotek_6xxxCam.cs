/*
 * Camera stream classes built on shared provider and session bases. The providers take the camera
 * host and HTTP port from the connection address, or look up the RTSP path and port through
 * getparam.cgi queries. The two session bases create an RTSP client at start, with or without
 * audio depending on the sound setting. They then subscribe video, audio and, optionally, motion
 * callbacks, and close the client on stop. Motion data is parsed into areas and passed to an
 * AreaNotifier; RtspSessionBase also splits incoming video into frames for FrameAssembler.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Windows;

public class Vivotek_6xxxCamVideoStrmRtspCtrl : AltStreamProviderBase
{
    public Vivotek_6xxxCamVideoStrmRtspCtrl(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        cameraHost = NetworkAddressHelper.UTSGetStrPart(conParams.Address, AddressPart.Hostname, conParams.Address);
        cameraHttpPort = int.Parse(NetworkAddressHelper.UTSGetStrPart(conParams.Address, AddressPart.Port, "80"));
    }
}


/// <summary>
/// Resolves the RTSP path and port through getparam.cgi queries issued by CgiRequestBuilder.
/// </summary>
internal class CgiRtspProvider : BaseAvStreamProvider
{
    private readonly CgiRequestBuilder vcmSrvsettings;

    public CgiRtspProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        vcmSrvsettings = new CgiRequestBuilder(conParams);
    }

    protected override string GetRtspPath()
    {
        string res = null;

        // Channel numbers are 1-based but the parameter names are 0-based: ChannelNum 2 with the
        // main stream queries network_rtsp_c1_s0_accessname. Stream types other than main and
        // SubStream1 return null.
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            res = "/" + vcmSrvsettings.GetParamValue($"/cgi-bin/admin/getparam.cgi?network_rtsp_c{conParams.ChannelNum - 1}_s0_accessname");
        }
        else if (subParams.StreamType == StreamTypes.SubStream1)
        {
            res = "/" + vcmSrvsettings.GetParamValue($"/cgi-bin/admin/getparam.cgi?network_rtsp_c{conParams.ChannelNum - 1}_s1_accessname");
        }
        return res;
    }

    protected override int GetRtspPort()
    {
        return vcmSrvsettings.GetParamIntValue("/cgi-bin/admin/getparam.cgi?network_rtsp_port");
    }
}


public abstract class RtspSessionBase : SessionBase
{
    protected double ScaleX;
    protected double ScaleY;
    protected AreaNotifier MotionDetector;
    protected VCM_H264_Parser Client;
    protected bool IsFirstFrame;
    protected VideoStreamFormats videoStreamFormats;

    public RtspSessionBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Each start gets fresh stream and frame identifiers with zeroed counters, and resets the
    /// assembler and format detection. The result of Client.Initialize tells the caller whether the
    /// session started.
    /// </summary>
    protected override bool StartSession()
    {
        IsFirstFrame = true;
        FrameAssembler.Reset();

        vCalcStream_Guid = System.Guid.NewGuid();
        vCalcStream_PacketCount = 0;
        vCalcStreamID = System.Guid.NewGuid();
        vCalcStreamFrameSequenceNum = 0;
        // ScaleX and ScaleY are read here, so they must be set before the session starts to affect
        // area scaling.
        MotionDetector = new AreaNotifier(new Action<Rect[]>(iD_FrameReceive),
                                                new Action(startFrameStream), ScaleX, ScaleY);

        // The branches differ only in stream type: audio is requested only when sound is on.
        if (conParams.IsSoundOn)
        {
            Client = new VCM_H264_Parser(conParams.Login, conParams.Password,
                RtspStreamType.VideoAndAudio,
                                         cameraHost, cameraHttpPort, queryString, conParams.IsNarrow,
                                         CompactSegment.SubTypeMarkerTwo, conParams.IsIpv6Enabled);
        }
        else
        {
            Client = new VCM_H264_Parser(conParams.Login, conParams.Password,
                RtspStreamType.VideoOnly,
                                         cameraHost, cameraHttpPort, queryString, conParams.IsNarrow,
                                         CompactSegment.SubTypeMarkerTwo, conParams.IsIpv6Enabled);
        }

        return Client.Initialize();
    }

    protected override void SubscribeFrames()
    {
        // The motion callback is registered only when camera motion detection is enabled.
        if (conParams.IsCamMDEnabled)
        {
            Client.Play(OnVideoData, OnAudioData, motionDataReceived);
            return;
        }
        Client.Play(OnVideoData, OnAudioData);
    }

    protected override void StopClient()
    {
        // If Close throws, Client is still cleared before the rethrow, so a later stop does not
        // try to close the same client again.
        try
        {
            if (Client != null)
            {
                Client.Close();
                Client = null;
            }
        }
        catch (Exception)
        {
            Client = null;
            throw;
        }
    }

    protected override void OnVideoData(byte[] b, bool flag)
    {
        if (b == null || b.Length == 0)
            return;

        // The first non-empty buffer of a session fixes the format: V3 if it contains the V3
        // frame-start bytes anywhere, otherwise V2.
        if (IsFirstFrame)
        {
            if (CutTools.IndexOfSequence(b, FrameFormatHelper.GetFrameStartBytes(VideoStreamFormats.V3), 0, b.Length) >= 0)
            {
                videoStreamFormats = VideoStreamFormats.V3;
            }
            else
            {
                videoStreamFormats = VideoStreamFormats.V2;
            }
            IsFirstFrame = false;
        }


        // Splits on the chosen format's start bytes. Every chunk but the last is passed with flag
        // false, and only the last carries the caller's flag; for example, three chunks give
        // false, false, flag.
        var listBytes = FrameSplitter.GetChunks(b, FrameFormatHelper.GetFrameStartBytes(videoStreamFormats));

        if (listBytes.Count > 0)
        {
            for (int i = 0; i < listBytes.Count - 1; i++)
            {
                FrameAssembler.EncodedStreamDataReceive(listBytes[i], 0, listBytes[i].Length, false, vCalcStream_Guid, ref vCalcStream_PacketCount); //Обработка кодированных из RTSP в ГОП видеокадров
            }
            FrameAssembler.EncodedStreamDataReceive(listBytes[listBytes.Count - 1], 0, listBytes[listBytes.Count - 1].Length, flag, vCalcStream_Guid, ref vCalcStream_PacketCount); 
        }
    }

    void motionDataReceived(byte[] b, bool flag)
    {
        if (b == null || b.Length == 0)
            return;

        // The buffer is parsed as one CompactSegment and its area list is forwarded;
        // motionAreasReceived drops null or empty lists.
        var segment = new CompactSegment(b, 0, b.Length);
        motionAreasReceived(segment.MotionInfo.Content.Areas);
    }

    void motionAreasReceived(List<MotionArea> lResults)
    {
        if (lResults == null || lResults.Count == 0)
            return;

        MotionDetector.NotifyAreas(lResults);
    }
}


/// <summary>
/// Same session flow as RtspSessionBase, but it uses RtspClientAlt with SubTypeMarkerOne. Its start
/// resets the session registry and observation tracker instead of the frame assembler and format
/// detection.
/// </summary>
public abstract class ChannelRtspSessionBase : SessionBaseAlt
{
    protected double ScaleX;
    protected double ScaleY;
    protected AreaNotifier MotionDetector;
    protected RtspClientAlt Client;

    public ChannelRtspSessionBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool StartSession()
    {
        ClientSessionRegistry.Reset();

        vCalcStream_Guid = System.Guid.NewGuid();
        vCalcStream_PacketCount = 0;
        vCalcStreamID = System.Guid.NewGuid();
        vCalcStreamFrameSequenceNum = 0;
        MotionDetector = new AreaNotifier(new Action<Rect[]>(iD_FrameReceive),
                                                new Action(startFrameStream), ScaleX, ScaleY);
        // Cleared on every start, together with the registry reset above, before a new client is
        // created.
        ObservationTracker.Clear();

        if (conParams.IsSoundOn)
        {
            Client = new RtspClientAlt(conParams.Login, conParams.Password,
                RtspStreamType.VideoAndAudio,
                                       cameraHost, cameraHttpPort, queryString, conParams.IsNarrow,
                                       CompactSegment.SubTypeMarkerOne, conParams.IsIpv6Enabled);
        }
        else
        {
            Client = new RtspClientAlt(conParams.Login, conParams.Password,
                RtspStreamType.VideoOnly,
                                       cameraHost, cameraHttpPort, queryString, conParams.IsNarrow,
                                       CompactSegment.SubTypeMarkerOne, conParams.IsIpv6Enabled);
        }

        return Client.Initialize();
    }

    protected override void SubscribeFrames()
    {
        if (conParams.IsCamMDEnabled)
        {
            Client.Play(OnVideoData, OnAudioData, motionDataReceived);
            return;
        }
        Client.Play(OnVideoData, OnAudioData);
    }

    protected override void StopClient()
    {
        try
        {
            if (Client != null)
            {
                Client.Close();
                Client = null;
            }
        }
        catch (Exception)
        {
            Client = null;
            throw;
        }
    }

    void motionDataReceived(byte[] b, bool flag)
    {
        if (b == null || b.Length == 0)
            return;

        var segment = new CompactSegment(b, 0, b.Length);
        motionAreasReceived(segment.MotionInfo.Content.Areas);
    }

    void motionAreasReceived(List<MotionArea> lResults)
    {
        if (lResults == null || lResults.Count == 0)
            return;

        MotionDetector.NotifyAreas(lResults);
    }
}
