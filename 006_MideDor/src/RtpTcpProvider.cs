/*
 * Camera provider that receives H.264 video and optional audio over RTSP using RTP over TCP only,
 * with the Host and Port inherited from the base. Connect builds and connects the client,
 * StartReceiving registers the callbacks, and Disconnect releases it. Video and audio handling
 * match the fallback provider's, except that audio recognises AAC, G.711 u-law, G.726 and GSM-AMR
 * names and has no G.711 A-law branch.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using System.Text;

public abstract class RtpTcpProvider : H264StreamProviderBase2
{
    /// <summary>
    /// Private to this class; it is null before Connect and after a successful Disconnect.
    /// </summary>
    private RtspClient4 client; //Поток, управляющий потоками данных.

    /// <summary>
    /// Used only for G.711 u-law packets.
    /// </summary>
    protected G711Decoder audioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtpTcpProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) :
        base(conParams, subParams)
    { }

    protected override bool Connect()
    {
        base.Connect();
        try
        {
            // With sound on, a video-and-audio stream is requested; otherwise video only.
            if (conParams.IsSoundOn)
                client = new RtspTcpClient5(conParams.Login, conParams.Password,
                    RtspStreamType.VideoAndAudio, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            else
                client = new RtspTcpClient5(conParams.Login, conParams.Password,
                    RtspStreamType.VideoOnly, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);

            return client.Connect();
        }
        catch (Exception exc)
        {
            // Any failure while creating or connecting is logged with its full text and reported
            // as false rather than thrown.
            Logger.WriteMessage(string.Format("Неудачное установление соединения с камерой.\n{0}", exc.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        // If disconnecting throws, the exception is rethrown and client keeps its reference.
        try
        {
            if (client != null)
            {
                client.Disconnect();
                client = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override void StartReceiving()
    {
        // Assumes Connect succeeded; otherwise client is null.
        client.StartReceiving(OnVideoData, OnAudioData);
    }


    private void OnVideoData(byte[] data, bool isWatched)
    {
        if (data == null || data.Length == 0) return;

        List<byte[]> videoFrames = NalUnitSplitter6.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (videoFrames.Count <= 0) return;

        // All pieces but the last go in with isWatched false, and the caller's flag rides on the
        // final piece.
        for (int i = 0; i < videoFrames.Count - 1; i++)
        {
            dispatcher.PushData(videoFrames[i], 0, videoFrames[i].Length, false, StreamId, ref FrameIndex);
        }
        dispatcher.PushData(videoFrames[videoFrames.Count - 1], 0, videoFrames[videoFrames.Count - 1].Length, isWatched, StreamId, ref FrameIndex);
    }

    //Получение аудио кадра.
    private void OnAudioData(byte[] data, bool isWatched)
    {
        if (data == null || data.Length == 0) return;

        // Same layout as in the fallback provider: a 4-byte name length, the codec name, then
        // ASCII parameters.
        int extInfoLen = BitConverter.ToInt32(client.AudioTrack.ExtraInfo, 0);
        string strCompCode = Encoding.UTF8.GetString(client.AudioTrack.ExtraInfo, 4, extInfoLen).Trim();

        RawSoundFrame newFrame = null;

        if (string.Compare(strCompCode, Basic.Deprecated.EncodingFormats.RTPAAC.ToString(), true) == 0)
        {
            string strExtInfo = Encoding.ASCII.GetString(client.AudioTrack.ExtraInfo, 4 + extInfoLen, client.AudioTrack.ExtraInfo.Length - 4 - extInfoLen);

            // config is parsed as hex; SizeLength, IndexLength and IndexDeltaLength are required
            // and throw when absent or non-numeric, while bitrate falls back to 0.
            int config = int.Parse(ConfigParser.ExtractValue(strExtInfo, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(strExtInfo, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(strExtInfo, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(strExtInfo, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitRate = 0; int.TryParse(ConfigParser.ExtractValue(strExtInfo, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitRate);

            newFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitRate);
        }
        else if (string.Compare(strCompCode, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
        {
            byte[] pcm16Data = audioDecoder.Decode(data);
            // A null decode result drops the packet.
            if (pcm16Data == null) return;
            newFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm16Data));
        }
        else if (string.Compare(strCompCode, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            // Parameter text such as "16" is read as kbit/s and passed on as 16000 bit/s.
            string strExtInfo = Encoding.ASCII.GetString(client.AudioTrack.ExtraInfo, 4 + extInfoLen, client.AudioTrack.ExtraInfo.Length - 4 - extInfoLen);
            //Bitrate
            newFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), int.Parse(strExtInfo) * 1000, GBitOrder.RFC3551);

        }
        else if (string.Compare(strCompCode, Basic.Deprecated.EncodingFormats.GSMAMR.ToString(), true) == 0)
        {
            newFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
        }

        // If no codec name matched, newFrame reaches here still null.
        FrameProviderBase2.PrepareFrame(newFrame);
        base.SoundFrameReceived(newFrame);
    }
}
