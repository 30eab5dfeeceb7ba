/*
 * Connects to a camera through HttpTunnelRtspClient2 on the provider's Host, Port and Path, with
 * no fallback; any exception while connecting is logged and reported as false. Incoming video
 * buffers are split at H.264 start codes, and each piece goes into the inherited FrameSink.
 * FrameSink builds frames and delivers them through OnFrameReady. Sound payloads become AAC, G.711
 * μ-law, G.726 or AMR frames according to the audio track's format data, and a payload in any
 * other format is dropped. StartStreaming needs a client from an earlier OpenConnection.
 */
using System;
using Basic.Contracts;
using Basic.Deprecated;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic.Utils;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Unit;
using MideDor.DevCon.Linksys.Basic.RTP.Core;
using System.Runtime;
using System.Text;

/// <summary>
/// Расширяет H264StreamProviderBase, RTP over HTTP over SSS
/// </summary>
public abstract class HttpTunnelSoundProvider : H264StreamProviderBase
{
    /// <summary>
    /// Replaced on each OpenConnection and set to null after a successful Disconnect.
    /// </summary>
    protected RtspClientBase RtspClient = null;
    /// <summary>
    /// Shared by every G.711 μ-law payload for the life of the provider.
    /// </summary>
    protected G711Decoder SoundDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public HttpTunnelSoundProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    } // HttpTunnelSoundProvider()

    /// <summary>
    /// Устанавливает соединение с камерой
    /// </summary>
    /// <returns></returns>    
    protected override Boolean OpenConnection()
    {
        // Resets FrameSink and issues fresh StreamId and ChannelId before the tunnelled client
        // exists.
        base.OpenConnection();

        try
        {
            if (conParams.IsSoundOn == true)
            {
                // The stream type depends only on IsSoundOn; every other argument is the same in
                // both branches.
                RtspClient = new HttpTunnelRtspClient2(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port, Path, conParams.IsNarrow, true, conParams.IsIpv6Enabled);
            }
            else
            {
                RtspClient = new HttpTunnelRtspClient2(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port, Path, conParams.IsNarrow, true, conParams.IsIpv6Enabled);
            }

            return RtspClient.Connect();
        }
        catch (Exception ex)
        {
            // The full exception text is logged, and false lets the caller treat a throw the same
            // as a refused connection.
            Logger.Error(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));

            return false;
        }
    } // OpenConnection()

    protected override void CloseConnection()
    {
        try
        {
            if (RtspClient != null)
            {
                RtspClient.Disconnect();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            // If Disconnect throws, RtspClient keeps its old client and the exception propagates.
            throw;
        }
    }

    protected override void StartStreaming()
    {
        RtspClient.StartReceiving(OnVideoData, OnSoundData);
    }

    protected virtual void OnVideoData(Byte[] b, Boolean c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        //Если в одном буфере данных попался заголовок
        var allB = NalUnitSplitter5.Split(b, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

        // Every piece except the last is pushed with the end flag false; only the last carries c.
        // A buffer holding three NAL units pushes false, false, then c. An empty split pushes
        // nothing.
        if (allB.Count > 0)
        {
            for (Int32 i = 0; i < allB.Count - 1; i++)
            {
                FrameSink.PushData(
                                allB[i], 0, allB[i].Length, false, StreamId, ref FrameIndex);
            } // for

            // FrameIndex is passed by ref, so the dispatcher can advance the shared counter across
            // calls.
            FrameSink.PushData(
                                allB[allB.Count - 1], 0, allB[allB.Count - 1].Length, c, StreamId, ref FrameIndex);
        }
    }

    protected virtual void OnSoundData(Byte[] b, Boolean c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // Reads the 4-byte length prefix and then the format name stored in the track's
        // FormatData.
        Int32 size = BitConverter.ToInt32(RtspClient.AudioTrack.FormatData, 0);
        String format = Encoding.UTF8.GetString(RtspClient.AudioTrack.FormatData, 4, size).Trim();

        RawSoundFrame rF = null;

        if (String.Compare(format, EncodingFormats.AAC.ToString(), true) == 0)
        {
            String config = Encoding.ASCII.GetString(RtspClient.AudioTrack.FormatData, 4 + size, RtspClient.AudioTrack.FormatData.Length - 4 - size);

            // Hex parse: "config=1408;" yields 5128. Missing required fields make Int32.Parse
            // throw out of this callback.
            Int32 cfg = Int32.Parse(ConfigParser.ExtractValue(config, "config", new Char[] { '=' }, new Char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            Int32 sizeLength = Int32.Parse(ConfigParser.ExtractValue(config, "SizeLength", new Char[] { '=' }, new Char[] { ';' }));
            Int32 indexLength = Int32.Parse(ConfigParser.ExtractValue(config, "IndexLength", new Char[] { '=' }, new Char[] { ';' }));
            Int32 indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(config, "IndexDeltaLength", new Char[] { '=' }, new Char[] { ';' }));

            Int32 bitrate = 0;
            // A missing or invalid bitrate leaves 0.
            Int32.TryParse(ConfigParser.ExtractValue(config, "bitrate", new Char[] { '=' }, new Char[] { ';' }), out bitrate);

            rF = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), cfg, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(format, EncodingFormats.G711_U.ToString(), true) == 0)
        {
            // A null decode result drops the payload without raising a sound frame.
            Byte[] fg711U = SoundDecoder.Decode(b);

            if (fg711U == null)
            {
                return;
            }

            rF = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(fg711U));
        }
        else if (String.Compare(format, EncodingFormats.G726.ToString(), true) == 0)
        {
            String config = Encoding.ASCII.GetString(RtspClient.AudioTrack.FormatData, 4 + size, RtspClient.AudioTrack.FormatData.Length - 4 - size);
            // The parameter text, e.g. "24", becomes 24000 for the frame.
            rF = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), Int32.Parse(config) * 1000, GBitOrder.MSB);
        }
        else if (String.Compare(format, EncodingFormats.AMR.ToString(), true) == 0)
        {
            rF = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // Reached when the format matches none of the four encodings; the payload is dropped.
        if (rF == null)
        {
            return;
        }

        // Registered with the base class before sound handlers see it.
        FrameProviderBase2.RegisterFrame(rF);
        OnSoundFrame(rF);
    }
}
