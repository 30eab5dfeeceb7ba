/*
 * Connects with RtspTcpClient6 on the provider's Host, Port and Path, requesting audio only when
 * sound is on. Connect's result is returned with no retry. Video bytes go unchanged into the
 * inherited MJPEG PacketSink. Sound payloads become AAC, G.711 μ-law, G.726 or AMR frames
 * according to the audio track's format data, and any other format is dropped. StartStreaming
 * needs a client from an earlier OpenConnection.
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
/// Расширяет MjpegStreamProviderBase, RTP over TCP over SSS
/// </summary>
public abstract class TcpSoundStreamProvider : MjpegStreamProviderBase
{
    /// <summary>
    /// Created anew by each OpenConnection and cleared by CloseConnection, whether Disconnect
    /// returns or throws.
    /// </summary>
    protected RtspClientBase RtspClient = null;
    /// <summary>
    /// One μ-law decoder reused across all sound payloads.
    /// </summary>
    protected G711Decoder SoundDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public TcpSoundStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    } // TcpSoundStreamProvider()

    /// <summary>
    /// Устанавливает соединение с камерой
    /// </summary>
    /// <returns></returns>    
    protected override Boolean OpenConnection()
    {
        // Issues fresh stream and channel identifiers with zeroed counters before the client is
        // built.
        base.OpenConnection();

        if (conParams.IsSoundOn == true)
        {
            RtspClient = new RtspTcpClient6(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port, Path, conParams.IsNarrow, true, conParams.IsIpv6Enabled);
        }
        else
        {
            RtspClient = new RtspTcpClient6(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port, Path, conParams.IsNarrow, true, conParams.IsIpv6Enabled);
        }

        // No fallback transport: a false result here is returned to the caller directly.
        return RtspClient.Connect();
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
            // Clearing before rethrow means a later CloseConnection will not try to disconnect the
            // same client again.
            RtspClient = null;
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

        // The full buffer goes to PacketSink; the flag c plays no part for video.
        PacketSink.Write(b, 0, b.Length);
    }

    protected virtual void OnSoundData(Byte[] b, Boolean c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // The first 4 bytes give the length of the format name that follows; the remaining bytes
        // hold the format parameters.
        Int32 size = BitConverter.ToInt32(RtspClient.AudioTrack.FormatData, 0);
        String format = Encoding.UTF8.GetString(RtspClient.AudioTrack.FormatData, 4, size).Trim();

        RawSoundFrame rF = null;

        if (String.Compare(format, EncodingFormats.AAC.ToString(), true) == 0)
        {
            String config = Encoding.ASCII.GetString(RtspClient.AudioTrack.FormatData, 4 + size, RtspClient.AudioTrack.FormatData.Length - 4 - size);

            // "config" is hex, so "1408" gives 5128. The three length fields must be present and
            // numeric, or Int32.Parse throws.
            Int32 cfg = Int32.Parse(ConfigParser.ExtractValue(config, "config", new Char[] { '=' }, new Char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            Int32 sizeLength = Int32.Parse(ConfigParser.ExtractValue(config, "SizeLength", new Char[] { '=' }, new Char[] { ';' }));
            Int32 indexLength = Int32.Parse(ConfigParser.ExtractValue(config, "IndexLength", new Char[] { '=' }, new Char[] { ';' }));
            Int32 indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(config, "IndexDeltaLength", new Char[] { '=' }, new Char[] { ';' }));

            Int32 bitrate = 0;
            // If bitrate is absent or invalid, TryParse leaves 0.
            Int32.TryParse(ConfigParser.ExtractValue(config, "bitrate", new Char[] { '=' }, new Char[] { ';' }), out bitrate);

            rF = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), cfg, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(format, EncodingFormats.G711_U.ToString(), true) == 0)
        {
            Byte[] fg711U = SoundDecoder.Decode(b);

            // A null decode result drops this payload.
            if (fg711U == null)
            {
                return;
            }

            rF = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(fg711U));
        }
        else if (String.Compare(format, EncodingFormats.G726.ToString(), true) == 0)
        {
            String config = Encoding.ASCII.GetString(RtspClient.AudioTrack.FormatData, 4 + size, RtspClient.AudioTrack.FormatData.Length - 4 - size);
            // The parameter text is taken as a whole number and multiplied by 1000; "40" gives
            // 40000.
            rF = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), Int32.Parse(config) * 1000, GBitOrder.MSB);
        }
        else if (String.Compare(format, EncodingFormats.AMR.ToString(), true) == 0)
        {
            rF = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // An unrecognised format leaves rF null and the payload is dropped.
        if (rF == null)
        {
            return;
        }

        FrameProviderBase2.RegisterFrame(rF);
        OnSoundFrame(rF);
    }
}
