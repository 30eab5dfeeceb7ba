/*
 * Receives a camera stream over RTP on TCP only, with the same packet handling as the HTTP-tunnel
 * source. Connect chooses the media type from the sound setting, resets shared stream state in the
 * base class, then creates and connects ActiveClient, turning any exception into a logged false
 * result. RegisterHandlers then attaches the video, audio and control callbacks to that client.
 * Video goes through the base assembler, and audio becomes sound frames chosen by the encoding in
 * AudioInfo.
 */
using System;
using System.Collections.Generic;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Huviron.Basic.RTP.Core;

/// <summary>
/// базовый класс потока из источника RTP
/// </summary>
public abstract class TcpRtpCameraSource : RtpCameraSourceBase
{
	/// <summary>
	/// Defaults to false and is passed to the client constructor with the three Enable flags, which
	/// default to true.
	/// </summary>
	protected bool KeepAliveEnabled;
	protected RtpClientBase ActiveClient;
	protected bool EnableVideoSync = true;
	protected bool EnableAudioSync = true;
	protected bool EnableStreamFlag = true;
	/// <summary>
	/// Decodes PCMU payloads; it is constructed with the G711U frame granularity.
	/// </summary>
	protected G711Decoder AudioDecoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

	public TcpRtpCameraSource(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool Connect()
	{
		RtspStreamType rtspMediaType = RtspStreamType.None;

		if (conParams.IsSoundOn)
		{
			rtspMediaType = RtspStreamType.VideoAndAudio;
		}
		else
		{
			rtspMediaType = RtspStreamType.VideoOnly;
		}

		// Resets the assembler, the stream and channel ids and the counters before the client
		// exists, so the new connection starts a fresh stream and frame count.
		base.Connect();

		try
		{
			ActiveClient = new TcpRtpClient(conParams.Login, conParams.Password,
				rtspMediaType,
				Host, Port, Path, conParams.IsNarrow,
				EnableAudioSync, KeepAliveEnabled, EnableVideoSync, EnableStreamFlag, conParams.IsIpv6Enabled);

			// Errors from construction or Connect are logged with the full exception text and
			// reported as false, so the caller sees both kinds of failure the same way.
			return (ActiveClient.Connect());
		}
		catch (Exception e)
		{
            Logger.Error(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
		}
	}

    /// <summary>
    /// закрытие провайдера RTP
    /// </summary>
    protected override void Disconnect()
	{
		try
		{
            if (ActiveClient != null)
			{
                // закрыть провайдер
                ActiveClient.Close();
                // Clearing ActiveClient after Close lets a later Disconnect skip the close; if
                // Close throws, the reference stays set.
                ActiveClient = null;
			}
		}
		catch (Exception) 
		{
            throw;
		}
	}

    /// <summary>
    /// Must follow a successful Connect, since ActiveClient is null before it and after Disconnect.
    /// </summary>
    protected override void RegisterHandlers()
	{
        // назначить процедуры обратного вызова приема видео и аудио
        ActiveClient.SetCallbacks(HandleVideoPacket, HandleAudioPacket, HandleControlPacket);

	}

    /// <summary>
    /// прием видео
    /// </summary>
    protected virtual void HandleVideoPacket(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // Pieces before the last are added with the flag false, and only the last carries c.
        // FrameIndex is passed by reference so the assembler updates the base-class counter.
        List<byte[]> l = NalUnitSplitter4.Split(b, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

        if (l.Count > 0)
        {
            for (int i = 0; i < l.Count - 1; i++)
            {
                Assembler.AddData(l[i], 0, l[i].Length, false, StreamId, ref FrameIndex);
            }
            Assembler.AddData(l[l.Count - 1], 0, l[l.Count - 1].Length, c, StreamId, ref FrameIndex);
        }
	}


    /// <summary>
    /// прием аудио
    /// </summary>
    protected virtual void HandleAudioPacket(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // Reads the 4-byte length of the encoding name, then the name itself; the bytes after the
        // name hold the codec parameters used by the AAC and G726 branches.
        int nDataInfoLen = BitConverter.ToInt32(ActiveClient.AudioInfo.Data, 0);
        string sDataInfo = System.Text.Encoding.UTF8.GetString(ActiveClient.AudioInfo.Data, 4, nDataInfoLen).Trim();

        RawSoundFrame f = null;

        if (string.Compare(sDataInfo, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string aacConfigString = System.Text.Encoding.ASCII.GetString(ActiveClient.AudioInfo.Data, 4 + nDataInfoLen, ActiveClient.AudioInfo.Data.Length - 4 - nDataInfoLen);

            // Hex config, e.g. "1408", parses to 5128. SizeLength, IndexLength and
            // IndexDeltaLength must be decimal numbers or int.Parse throws, and a non-numeric
            // bitrate leaves 0.
            int nAACFormat = int.Parse(ConfigParser.ExtractValue(aacConfigString, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int nSizeLength = int.Parse(ConfigParser.ExtractValue(aacConfigString, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int nIndexLength = int.Parse(ConfigParser.ExtractValue(aacConfigString, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int nIndexDeltaLength = int.Parse(ConfigParser.ExtractValue(aacConfigString, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int nBitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(aacConfigString, "bitrate", new char[] { '=' }, new char[] { ';' }), out nBitrate);

            f = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b),
                nAACFormat, nIndexDeltaLength, nIndexLength, nSizeLength, nBitrate);
        }
        else if (string.Compare(sDataInfo, Basic.Deprecated.EncodingFormats.PCMU.ToString(), true) == 0)
        {
            byte[] g711 = AudioDecoder.Decode(b);
            if (g711 == null) return;

            f = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(g711));
        }
        else if (string.Compare(sDataInfo, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string strBitRate = System.Text.Encoding.ASCII.GetString(ActiveClient.AudioInfo.Data,
                4 + nDataInfoLen, ActiveClient.AudioInfo.Data.Length - 4 - nDataInfoLen);

            // The bitrate text is multiplied by 1000, so "24" gives 24000.
            f = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(strBitRate) * 1000, GBitOrder.BigEndian);
        }
        else if (string.Compare(sDataInfo, Basic.Deprecated.EncodingFormats.GSM.ToString(), true) == 0)
        {
            f = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // Encodings that match none of the four names, compared case-insensitively, produce no
        // frame.
        if (f == null) return;

        FrameProviderBase2.PrepareFrame(f);

        base.OnSoundFrame(f);
    }

    protected virtual void HandleControlPacket(byte[] b)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
    }

}
