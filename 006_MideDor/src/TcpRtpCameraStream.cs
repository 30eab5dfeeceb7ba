/*
 * Receives a camera stream over RTP on a TCP session only. OpenRtpConnection builds an
 * RtpOverTcpSession2 and reports failure as false, including any exception it logs. StartReceiving
 * then gives the session's receive thread four handlers, and CloseConnection disconnects the
 * session and sets rtpSession back to null. Video payloads are cut at H.264 start codes and sent
 * to FrameDispatcher3, with the last piece marking the frame end. Sound payloads become AAC,
 * G.711, G.726 or GSM-AMR frames according to the codec named in the audio channel's FormatInfo.
 */
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utilities.Lib;
using System.Dynamic;
using Gardalor.Config;
using Gardalor.Common;
using Gardalor.Axis;
using System.Net.Sockets;
using System.IO;

public abstract class TcpRtpCameraStream : FrameProviderBase
{
    /// <summary>
    /// The defaults here (tunnel off; RTCP, keep-alive and both recoveries on) are copied into the
    /// session constructor, so a subclass must set them before OpenRtpConnection runs.
    /// </summary>
    protected bool useTunnel;

    protected RtpSession3 rtpSession;

    protected bool enableRtcp = true;

    protected bool enableKeepAlive = true;

    protected bool enableVideoRecovery = true;

    protected bool enableAudioRecovery = true;

    /// <summary>
    /// One instance serves both the G.711 mu-law and A-law paths for the life of the stream.
    /// </summary>
    protected G711Decoder soundPacketizer = new G711Decoder(RawG711UFrame.Granularity());

    public TcpRtpCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenRtpConnection()
    {
        // Starts from the sound setting and widens it when camera motion detection is on; for
        // example, sound off with detection on ends as VideoAndMetadata.
        NetworkStreamType auxNetworkParameters = NetworkStreamType.None;
        if (this.conParams.IsSoundOn)
        {
            auxNetworkParameters = NetworkStreamType.VideoAndAudio;
        }
        else
        {
            auxNetworkParameters = NetworkStreamType.VideoOnly;
        }
        if (this.conParams.IsCamMDEnabled)
        {
            if (auxNetworkParameters == NetworkStreamType.VideoAndAudio)
            {
                auxNetworkParameters = NetworkStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                auxNetworkParameters = NetworkStreamType.VideoAndMetadata;
            }
        }
        base.OpenRtpConnection();

        // Exceptions from building or connecting the session are logged with their full text and
        // turned into false, so callers see a single failure signal.
        try
        {
            rtpSession = new RtpOverTcpSession2(this.conParams.Login, this.conParams.Password, auxNetworkParameters, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this.enableKeepAlive, this.useTunnel, this.enableRtcp, this.enableAudioRecovery, this.enableVideoRecovery, this.conParams.IsIpv6Enabled);
            return rtpSession.Connect();
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override void CloseConnection()
    {
        try
        {
            if (rtpSession != null)
            {
                rtpSession.Disconnect();
                rtpSession = null;
            }
        }
        catch (Exception)
        {
            // The catch only rethrows, so after a failed Disconnect rtpSession stays set, and a
            // later CloseConnection calls Disconnect on the same session again.
            throw;
        }
    }

    protected override void StartReceiving()
    {
        // Valid only after a successful OpenRtpConnection; if rtpSession is null, this call
        // throws.
        rtpSession.StartReceiveThread(HandleVideoData, HandleSoundData, HandleMetadata, HandleStatusData);
    }

    protected virtual void HandleVideoData(byte[] data, bool isFrameEnd)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }
        // The payload is cut wherever an H.264 start code appears; null and empty payloads were
        // already skipped above.
        List<byte[]> list = FrameDepacketizer.SplitFrames(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (list.Count > 0)
        {
            // Every piece before the last is pushed as mid-frame; with a single piece the loop
            // does nothing, and that piece alone carries isFrameEnd.
            for (int i = 0; i < list.Count - 1; i++)
            {
                FrameDispatcher3.PushFrame(list[i], 0, list[i].Length, false, this.StreamId, ref this.FrameIndex);
            }
            FrameDispatcher3.PushFrame(list[list.Count - 1], 0, list[list.Count - 1].Length, isFrameEnd, this.StreamId, ref this.FrameIndex);
        }
    }

    protected virtual void HandleSoundData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }
        // The audio format block is a 4-byte name length, then the codec name in UTF-8, then a
        // parameter string that the AAC and G.726 branches read from offset 4 plus the name
        // length.
        int nameLength = BitConverter.ToInt32(rtpSession.AudioChannel.FormatInfo, 0);
        string codecName = Encoding.UTF8.GetString(rtpSession.AudioChannel.FormatInfo, 4, nameLength).Trim();
        RawSoundFrame rawSoundFrame = null;
        if (string.Compare(codecName, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string value = Encoding.ASCII.GetString(rtpSession.AudioChannel.FormatInfo, 4 + nameLength, rtpSession.AudioChannel.FormatInfo.Length - 4 - nameLength);
            // config is parsed as hexadecimal, while SizeLength, IndexLength and IndexDeltaLength
            // are decimal; int.Parse throws on text that is not a number.
            int config = int.Parse(ConfigParser.ExtractValue(value, "config", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }), NumberStyles.AllowHexSpecifier);
            int sizeLengthFromSDP = int.Parse(ConfigParser.ExtractValue(value, "SizeLength", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }));
            int indexLengthFromSDP = int.Parse(ConfigParser.ExtractValue(value, "IndexLength", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }));
            int indexDeltaLengthFromSDP = int.Parse(ConfigParser.ExtractValue(value, "IndexDeltaLength", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(value, "bitrate", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }), out bitrate);
            rawSoundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLengthFromSDP, indexLengthFromSDP, sizeLengthFromSDP, bitrate);
        }
        else if (string.Compare(codecName, EncodingFormats.G711_u.ToString(), true) == 0)
        {
            // A null result leaves nothing to send for this payload.
            byte[] samplesU = soundPacketizer.Process(data);
            if (samplesU == null)
            {
                return;
            }
            rawSoundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(samplesU));
        }
        else if (string.Compare(codecName, EncodingFormats.G711_a.ToString(), true) == 0)
        {
            byte[] samplesA = soundPacketizer.Process(data);
            if (samplesA == null)
            {
                return;
            }
            rawSoundFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(samplesA));
        }
        else if (string.Compare(codecName, EncodingFormats.G726.ToString(), true) == 0)
        {
            string value2 = Encoding.ASCII.GetString(rtpSession.AudioChannel.FormatInfo, 4 + nameLength, rtpSession.AudioChannel.FormatInfo.Length - 4 - nameLength);
            // The parameter text is read as a whole number and multiplied by 1000, so "24" passes
            // 24000.
            rawSoundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), int.Parse(value2) * 1000, GBitOrder.LowBitFirst);
        }
        else if (string.Compare(codecName, EncodingFormats.GSM_AMR.ToString(), true) == 0)
        {
            rawSoundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
        }
        // rawSoundFrame is still null here when the codec name matched none of the branches.
        if (rawSoundFrame == null)
        {
            return;
        }

        // The frame is registered before OnSoundFrame notifies listeners.
        FrameProviderBase2.RegisterFrame(rawSoundFrame);
        base.OnSoundFrame(rawSoundFrame);
    }

    protected virtual void HandleMetadata(byte[] data, bool marker)
    {
        if (data != null)
        {
            bool hasData = data.Length != 0;
        }
    }

    protected virtual void HandleStatusData(byte[] data)
    {
        if (data != null)
        {
            bool hasData = data.Length != 0;
        }
    }

}
