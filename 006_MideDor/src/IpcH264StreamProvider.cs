/*
 * Receives H.264 video and optional audio from a camera through a session client and feeds them to
 * the base frame provider. OpenStream finds the host and the channel mask, reads the data port
 * from the camera's web page, then creates and authenticates a CameraStreamClient2. PlaybackLoop
 * hands two callbacks to that session, and ClearSources disconnects it. Each video buffer is cut
 * at H.264 start codes and passed to the frame assembler one NAL unit at a time. Each audio packet
 * is wrapped in a sound frame chosen by its codec id.
 */
using System;
using Gardalor;
using Gardalor.Codecs.Audio.G711u;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using System.Net;
using Gardalor.Frames.Sound;
using Gardalor.Codecs.Audio.G711a;
using Gardalor.Codecs.Audio.G726;
using MideDor.DevCon.IPc.Video;
using MideDor.DevCon.Beward.Models.B_Series.Video;

public class IpcH264StreamProvider : H264FrameProviderBase2
{
    /// <summary>
    /// Created in OpenStream and released in ClearSources; PlaybackLoop relies on OpenStream having
    /// set it.
    /// </summary>
    CameraStreamClient2 session;
    /// <summary>
    /// Channel selector passed to the session: the configured channel number on multi-channel
    /// servers, otherwise 0.
    /// </summary>
    byte channelMask;

    public IpcH264StreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Host part of the address, falling back to the full address text when no host part can be
        // separated.
        host = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Address,
            conParams.Address);
        if (conParams.IsMultiChannelServer)
        {
            channelMask = (byte)conParams.ChannelNum;
        }
        else
        {
            channelMask = 0;
        }

        // The base result is not checked; whether this method succeeds depends only on port
        // discovery and authentication below.
        base.OpenStream(cancellationToken);

        string strPort = GetMainStreamPath();
        // If no port marker is found on the page, the stream cannot be opened, so the method
        // reports failure instead of connecting.
        if (string.IsNullOrEmpty(strPort))
        {
            return false;
        }

        // int.Parse throws if the scraped text is not a plain integer.
        port = int.Parse(strPort);

        session = new CameraStreamClient2(Credentials2, host, port, channelMask,
            BSeriesType.B9Series, subParams.StreamType, conParams.Id, conParams.IsIpv6Enabled);
        return session.Authenticate();
    }

    protected override void ClearSources()
    {
        // The field is cleared even when Disconnect throws, so a failed session is not
        // disconnected again or reused, and the exception still reaches the caller.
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

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        session.ReadFrames(new DataReceivedCallback(OnVideoData), new MediaFrameCallback(OnAudioData));
    }

    /// <summary>
    /// Returns the data port as text rather than a path. All lines of the camera's root page are
    /// searched for the fmlogin marker first, and only if no line has it for the outcfg_frm marker,
    /// so fmlogin wins wherever it appears. A single quote is passed as both the opening and the
    /// closing delimiter, and null means neither marker was found.
    /// </summary>
    protected string GetMainStreamPath()
    {
        string[] body = CameraHttpClient3.GetLines(Credentials2, "http://" + conParams.Address);

        Logger.Log(
            "Определение порта данных." + Environment.NewLine +
            "Запрос: " + "http://" + conParams.Address + Environment.NewLine +
            "Ответ: " + string.Join("\n", body));

        foreach (string line in body)
        {
            if (line.Contains("document.fmlogin.port.options[0]"))
            {
                return TextParser.GetFieldValue(line,
                    "document.fmlogin.port.options[0]", new[] { '\'' }, new[] { '\'' });
            }
        }

        foreach (string line in body)
        {
            if (line.Contains("document.outcfg_frm.port.options[0]"))
            {
                return TextParser.GetFieldValue(line,
                    "document.outcfg_frm.port.options[0]", new[] { '\'' }, new[] { '\'' });
            }
        }
        return null;
    }

    protected string GetSubStreamPath()
    {
        return null;
    }

    void OnVideoData(byte[] data, Guid sourceId, ref long timestamp)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Each element is a byte array holding one piece of the buffer, cut before an H.264 start
        // code.
        var frameLengths = RtpPacketBuffer2.SplitBeforeDelimiter(data,
            FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
        // Every piece but the last is passed with false and the last with true, marking the end of
        // the buffer. Three pieces give the flags false, false, true, and a single piece gets
        // true.
        if (frameLengths.Count > 0)
        {
            for (int i = 0; i < frameLengths.Count - 1; i++)
            {
                frameAssembler.ProcessNalUnit(frameLengths[i], 0, frameLengths[i].Length, false, sourceId, ref timestamp);
            }
            frameAssembler.ProcessNalUnit(frameLengths[frameLengths.Count - 1], 0, frameLengths[frameLengths.Count - 1].Length, true, sourceId, ref timestamp);
        }
    }

    void OnAudioData(byte[] data, ExtraInfoBase body, Guid sourceId, ref long timestamp)
    {
        if (data == null || !conParams.IsSoundOn)
        {
            return;
        }

        // The extra info is cast to PacketHeader6, so any other type throws InvalidCastException.
        PacketHeader6 payload = (PacketHeader6)body;
        Gardalor.Frames.Sound.RawSoundFrame frame = null;

        // Codec ids map as follows: 0x01 to G.726 with the header's sample rate and MSB bit order,
        // 0x03 to G.711 A-law, 0x07 to G.711 µ-law and 0x06 to raw PCM; any other id throws.
        if (payload.CodecId == 0x01)
        {
            frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data),
                payload.SampleRate, Gardalor.Frames.Sound.GBitOrder.Msb);
        }
        else if (payload.CodecId == 0x03)
        {
            frame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        else if (payload.CodecId == 0x07)
        {
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        else if (payload.CodecId == 0x06)
        {
            frame = new Gardalor.Frames.Sound.RawPCMFrame();
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
        }
        else
        {
            throw new Exception("Данный тип кодека не поддерживается: " + payload.CodecId.ToString());
        }

        // The frame is published as raw before it is pushed to the sound pipeline.
        FrameProviderBase3.PublishRawFrame(frame);
        PushSoundFrame(frame);
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Address,
            conParams.Address);
        // The port falls back to "80" when the address has none, and int.Parse throws on
        // non-numeric text.
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Port,
            "80"));
    }
}
