/*
 * Streams camera media over a single RTSP-over-TCP session on the base class's port. TryConnect
 * resets stream state through the base class, opens the session, and returns false after logging
 * any exception. Video payloads are split into H.264 units for the shared assembler. Audio
 * payloads are wrapped according to the format named in the track's config bytes.
 */
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;

public abstract class RtpOverTcpSource3 : RtspSourceBase
{
    
    /// <summary>
    /// Private here, so subclasses reach the session only through these overrides; StartStreaming
    /// needs a connected session.
    /// </summary>
    private RtspSession2 RtspSessionField;
    /// <summary>
    /// Used only by the G711U branch, where a null decode drops the packet.
    /// </summary>
    protected G711Decoder Transcoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());


    public RtpOverTcpSource3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }
    
    protected override bool TryConnect()
    {

        base.TryConnect();
        
        try
        {
            if (conParams.IsSoundOn)
            {
                RtspSessionField = new RtspTcpSession2(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio,
                    Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                RtspSessionField = new RtspTcpSession2(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly,
                    Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }

            // Returns the session's own result; a thrown exception is logged with its full text
            // and becomes false.
            return RtspSessionField.Connect();
        }
        catch (Exception ex)
        {
            Logger.LogError(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
        }

        return false;

    }

    protected override void Disconnect()
    {
        try
        {
            if (RtspSessionField != null)
            {
                RtspSessionField.Close();
                // If Close throws, the exception is rethrown and the field keeps the old session.
                RtspSessionField = null;
            }
        }
        catch (Exception)
        {
            throw;
        }

    }
    
    protected override void StartStreaming()
    {
        RtspSessionField.StartReceiving(OnVideoData, OnSoundData);
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
            return;

        // Если b содержит I-frame (нестабильное поведение)
        // Разделим их на две части
        List<byte[]> parts = NalUnitSplitter3.Split(b, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
        if (parts.Count > 0)
        {
            for (int i = 0; i < parts.Count - 1; i++)
            {
                // All parts but the last get false and the last carries c, so for two parts, part
                // 0 gets false and part 1 gets c.
                Assembler.AddData(parts[i], 0, parts[i].Length, false, StreamId, ref FrameIndex);
            }

            Assembler.AddData(parts[parts.Count - 1], 0,
                parts[parts.Count - 1].Length, c, StreamId, ref FrameIndex);

        }
    }

    protected virtual void OnSoundData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
            return;


        // ConfigBytes holds a 4-byte length, then the UTF-8 format name, then ASCII parameter text
        // up to the end of the array.
        int tagLength = BitConverter.ToInt32(RtspSessionField.AudioTrack.ConfigBytes, 0);
        string format = Encoding.UTF8.GetString(RtspSessionField.AudioTrack.ConfigBytes, 4, tagLength).Trim();

        RawSoundFrame res = null;

        if (string.Compare(format, Basic.Deprecated.EncodingFormats.RTPAAC.ToString(), true) == 0)
        {
            string revert = Encoding.ASCII.GetString(RtspSessionField.AudioTrack.ConfigBytes, 4 + tagLength, RtspSessionField.AudioTrack.ConfigBytes.Length - 4 - tagLength);

            // config is hex, so "1190" gives 4496. The next three values throw unless they are
            // decimal, and bitrate stays 0 when it fails to parse.
            int config = int.Parse(ConfigParser.ExtractValue(revert, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(revert, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(revert, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(revert, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(revert, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            res = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else
        if (string.Compare(format, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
        {
            byte[] decoded = Transcoder.Decode(b);
            if (decoded == null)
                return;

            res = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(decoded));
        }
        else
            if (string.Compare(format, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
            {
                string s = Encoding.ASCII.GetString(RtspSessionField.AudioTrack.ConfigBytes, 4 + tagLength, RtspSessionField.AudioTrack.ConfigBytes.Length - 4 - tagLength);
                // A G726 rate text of "16" becomes 16000.
                res = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(s) * 1000, GBitOrder.MSB);

            }
            else
                if (string.Compare(format, Basic.Deprecated.EncodingFormats.GSMAMR.ToString(), true) == 0)
                {
                    res = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
                }
        // A format outside the four names above leaves res null here.
        FrameProviderBase2.PrepareFrame(res);

        RaiseSoundFrame(res);
    }



}
