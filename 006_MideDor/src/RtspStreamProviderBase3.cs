using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Basic.Deprecated;
using Basic;
using Gardalor.Frames.Sound;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

//*******************************************************************************************************
public abstract class RtspStreamProviderBase3 : VideoStreamProviderBase
{
    protected bool KeepAliveEnabled = false;
    protected RtspSession4 session;
    protected bool EnableRtcp = true;
    protected bool EnableHeartbeat = true;
    protected bool EnableSeek = true;
    protected bool EnableRetransmit = true;

    protected FrameSplitter7 frameSplitter = new FrameSplitter7();
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspStreamProviderBase3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    { }

    protected override bool PrepareStream()
    {
        RtspStreamType streamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            streamType = RtspStreamType.VideoAndAudio;
        else
            streamType = RtspStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled)
        {
            if (streamType == RtspStreamType.VideoAndAudio)
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                streamType = RtspStreamType.VideoAndMetadata;
        }

        base.PrepareStream();
        frameSplitter.Reset();

        session = new RtspSession4(conParams.Login, conParams.Password, streamType,
                                   Host, Port, Path,
                                   conParams.IsNarrow, EnableHeartbeat, KeepAliveEnabled,
                                   EnableRtcp, EnableSeek, EnableRetransmit,
                                   conParams.IsIpv6Enabled);
        return session.Connect();
    }

    protected override void Disconnect()
    {
        try
        {
            if (session != null)
            {
                session.Disconnect();
                session = null;
            }
        }
        catch (Exception)
        {
            session = null;
            throw;
        }
    }

    protected virtual void OnVideoData(byte[] nalBytes, bool isRTPMarkerBitSet)
    {
        if (nalBytes == null || nalBytes.Length == 0)
        {
            frameSplitter.Reset();
            return;
        }

        byte[] udpFramePayload = frameSplitter.ReassembleFrame(nalBytes, isRTPMarkerBitSet);
        if (udpFramePayload != null)
        {
            List<byte[]> udpFrames = FrameSplitter7.SplitFrames(udpFramePayload, 
                                                                FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
            foreach (byte[] udpFrame in udpFrames)
            {
                if (udpFrame != null && udpFrame.Length > 0)
                    mpeg4Depacketizer.ProcessPayload(udpFrame, 0, udpFrame.Length,
                                                     StreamId, ref FrameIndex);
            }
        }
    }

    protected virtual void OnSoundData(byte[] b, bool isRTPMarkerBitSet)
    {
        if (b == null || b.Length == 0)
            return;

        int headerLength = BitConverter.ToInt32(session.Packager.AudioFormatBuffer, 0);
        string headerStr = System.Text.Encoding.UTF8.GetString(session.Packager.AudioFormatBuffer, 4, headerLength).Trim();

        RawSoundFrame newRawSound = null;

        if (String.Compare(headerStr, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string optionsStr = System.Text.Encoding.ASCII.GetString(session.Packager.AudioFormatBuffer, 4 + headerLength,
                             session.Packager.AudioFormatBuffer.Length - 4 - headerLength);
            int configValue = Int32.Parse(ConfigParser.ExtractValue(optionsStr, "config", new char[] { '=' }, new char[] { ';' }),
                                          System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = Int32.Parse(ConfigParser.ExtractValue(optionsStr, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = Int32.Parse(ConfigParser.ExtractValue(optionsStr, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(optionsStr, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            Int32.TryParse(ConfigParser.ExtractValue(optionsStr, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            newRawSound = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), configValue, indexDeltaLength,
                                                           indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(headerStr, EncodingFormats.G711P.ToString(), true) == 0)
        {
            byte[] aByteG711A = g711Decoder.DecodeToPcm(b);

            if (aByteG711A == null)
                return;

            newRawSound = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(aByteG711A));
        }
        else if (String.Compare(headerStr, EncodingFormats.G726_RTP.ToString(), true) == 0)
        {
            string bitrateStr = System.Text.Encoding.ASCII.GetString(session.Packager.AudioFormatBuffer, 4 + headerLength,
                             session.Packager.AudioFormatBuffer.Length - 4 - headerLength);
            newRawSound = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), Int32.Parse(bitrateStr) * 1000,
                                           GBitOrder.Normal);
        }
        else if (String.Compare(headerStr, EncodingFormats.AMR.ToString(), true) == 0)
        {
            newRawSound = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        FrameProviderBase2.UpdateFrameInfo(newRawSound);
        base.OnRawAudioFrame(newRawSound);
    }

    protected virtual void OnPacketReceived(byte[] b, bool isRTPMarkerBitSet)
    {
    }

    protected virtual void OnEventData(byte[] b)
    {
    }
    
    protected override void RegisterCallbacks()
    {
        session.SetCallbacks(new Action<byte[], bool>(OnVideoData),
                             new Action<byte[], bool>(OnSoundData),
                             new Action<byte[], bool>(OnPacketReceived),
                             new Action<byte[]>(OnEventData));
    }

}
