/*
 * Receives MJPEG video and optional audio from a camera through the same session client the H.264
 * provider uses. It pushes whole JPEG frames, and audio wrapped by codec id, to the base provider.
 * OpenStream finds the host and the channel mask, reads the data port from the camera's web page
 * through RequestDataPort, then creates and authenticates the session. PlaybackLoop passes the
 * video and audio callbacks to the session, and ClearSources disconnects it. The main and sub
 * stream lookups both return the same scraped port.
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

public class MjpegStreamProvider2 : FrameProviderBase3
{
    /// <summary>
    /// Set by OpenStream, used by PlaybackLoop and released by ClearSources.
    /// </summary>
    CameraStreamClient2 session;
    byte channelMask;

    public MjpegStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        host = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Address,
            conParams.Address);
        // Multi-channel servers use the configured channel number as the mask; single cameras use
        // 0.
        if (conParams.IsMultiChannelServer)
        {
            channelMask = (byte)conParams.ChannelNum;
        }
        else
        {
            channelMask = 0;
        }

        // Unlike the H.264 provider, this method does not call the base OpenStream before port
        // discovery.
        string strPort = GetMainStreamPath();
        if (string.IsNullOrEmpty(strPort))
        {
            return false;
        }

        port = int.Parse(strPort);

        // The session is created with the B10_29_Series type, and the result of authentication is
        // the method's result.
        session = new CameraStreamClient2(Credentials2, host, port, channelMask,
            BSeriesType.B10_29_Series, subParams.StreamType, conParams.Id, conParams.IsIpv6Enabled);
        return session.Authenticate();
    }

    protected override void ClearSources()
    {
        // The field is cleared even if Disconnect throws, so the broken session is not reused, and
        // the exception is rethrown.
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
    /// All lines are searched for the fmlogin marker before the outcfg_frm marker is tried. Each
    /// value is read with a single quote as both delimiters, and null means neither marker was
    /// present.
    /// </summary>
    string RequestDataPort()
    {
        string[] body = CameraHttpClient3.GetLines(
            Credentials2, "http://" + conParams.Address);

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

    protected string GetMainStreamPath()
    {
        return RequestDataPort();
    }

    /// <summary>
    /// Returns the same port as the main stream lookup, since both call RequestDataPort.
    /// </summary>
    protected string GetSubStreamPath()
    {
        return RequestDataPort();
    }

    void OnVideoData(byte[] data, Guid sourceId, ref long timestamp)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Only buffers starting with the JPEG start-of-image marker FF D8 become frames; all
        // others are dropped.
        if (data[0] == 0xFF && data[1] == 0xD8)
        {
            var frame = new RawMJPEGFrame();
            // The frame is published before its data is attached, then pushed with the buffer
            // wrapped as referenced bytes.
            FrameProviderBase3.PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushFrame(frame);
        }
    }

    void OnAudioData(byte[] data, ExtraInfoBase body, Guid sourceId, ref long timestamp)
    {
        // Drops empty and null audio buffers, and every packet while sound is off.
        if (data == null || data.Length == 0 || !conParams.IsSoundOn)
        {
            return;
        }

        PacketHeader6 payload = (PacketHeader6)body;
        Gardalor.Frames.Sound.RawSoundFrame frame = null;

        if (payload.CodecId == 0x01)
        {
            // G.726 frames here also get a fixed 8000 argument, next to the header's sample rate
            // and MSB bit order.
            frame = new Gardalor.Frames.Sound.RawG726Frame(
                ReferencedBytesFactory.CreateReferencedBytesFrom(data),
                payload.SampleRate,
                Gardalor.Frames.Sound.GBitOrder.Msb,
                8000);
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
            // Any codec id other than 0x01, 0x03, 0x07 or 0x06 throws.
            throw new Exception("Данный тип кодека не поддерживается: " + payload.CodecId.ToString());
        }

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
        // The port falls back to "80" when the address has none.
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Port,
            "80"));
    }
}
