/*
 * Opens a B-series stream client on a data port read from the device's login.asp page, then turns
 * buffers that start like JPEG images into MJPEG frames and turns sound records into G.711 frames.
 * OpenStream works out the host and channel mask, gets the port through ResolveDataPort, then
 * builds and authenticates the client. PlaybackLoop passes two callbacks to ReceiveFrames, which
 * calls OnDataReceived for video buffers and OnMediaFrame for sound. ClearSources disconnects the
 * client and sets it to null, so OpenStream has to succeed before PlaybackLoop and has to run
 * again after each ClearSources.
 */
using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Macroscop.KadrPerHardConfig.Impl;
using MideDor.DevCon.KD.Network;
using MideDor.DevCon.KD.Video;
using MideDor.Frames.Sound;
using MideDor.DevCon.Beward.Models.B_Series.Video;
// The K&D stream client is the B-series client of FrameStreamClient.2.cs (its B2_9xx_New login and framing).
using BSeriesStreamClient = FrameStreamClient;

public class MjpegPortProbingProvider : FrameProviderBase3
{
    /// <summary>
    /// Set by OpenStream and cleared by ClearSources, even when Disconnect throws; PlaybackLoop
    /// needs it to be set.
    /// </summary>
    private BSeriesStreamClient streamClient;
    /// <summary>
    /// Holds the channel number, cast to a byte, for multi-channel servers and 0 for single-channel
    /// devices; it is passed to the stream client.
    /// </summary>
    private byte channelMask;
    protected G711Decoder SoundConverter = new G711Decoder(RawG711UFrame.Granularity());

    public MjpegPortProbingProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // The third argument is the fallback, so the whole address is used as the host when no IP
        // part can be taken from it.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        if (conParams.IsMultiChannelServer)
        {
            channelMask = (byte)conParams.ChannelNum;
        } else
        {
            channelMask = 0;
        }

        String portText = ResolveDataPort();
        // If no port was found on the page, the open fails before any client is built, and
        // streamClient keeps whatever value it had.
        if (String.IsNullOrEmpty(portText))
        {
            return false;
        }

        // int.Parse throws FormatException on page text that is not a number, so that case ends in
        // an exception rather than a false result.
        port = int.Parse(portText);
        streamClient = new BSeriesStreamClient(Credentials2, host, port, channelMask,
            BSeriesType.B2_9xx_New, subParams.StreamType, conParams.Id, conParams.IsIpv6Enabled);
        // The open result is the login result, and the client stays in the field even when
        // Authenticate returns false.
        return streamClient.Authenticate();
    }

    protected override void ClearSources()
    {
        // If Disconnect fails, the field is still set to null before the exception is rethrown, so
        // a later OpenStream builds a new client.
        try
        {
            if (streamClient != null)
            {
                streamClient.Disconnect();
                streamClient = null;
            }

        } catch (Exception)
        {
            streamClient = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        streamClient.ReceiveFrames(new BufferCallback(OnDataReceived), new MediaFrameCallback(OnMediaFrame));
    }

    private String DetectDataPort()
    {
        // Requests login.asp over plain HTTP at the configured address, which may include a port,
        // and logs both the request URL and the full response.
        var lines = CameraHttpClient3.GetLines(Credentials2, "http://" + conParams.Address + "/login.asp");
        Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + "http://" + conParams.Address + "/login.asp" + Environment.NewLine + "Ответ: " +
            String.Join("\n", lines));
        // The fmlogin marker is searched over all lines before the outcfg_frm marker is tried, so
        // an fmlogin line wins even when it comes later in the page; the value is the text between
        // single quotes that follows the marker.
        foreach (var line in lines)
        {
            if (line.Contains("document.fmlogin.port.options[0]"))
            {
                return TextParser.GetFieldValue(line, "document.fmlogin.port.options[0]", new[] {'\''}, new[] {'\''});
            }
        }

        foreach (var line in lines)
        {
            if (line.Contains("document.outcfg_frm.port.options[0]"))
            {
                return TextParser.GetFieldValue(line, "document.outcfg_frm.port.options[0]", new[] {'\''}, new[] {'\''});
            }
        }

        // Null when neither marker occurs, which includes an empty response.
        return null;
    }

    /// <summary>
    /// Both resolvers run the same page scan, so each call makes a new HTTP request.
    /// </summary>
    protected String ResolveDataPort()
    {
        return DetectDataPort();
    }

    protected String ResolveSecondaryPort()
    {
        return DetectDataPort();
    }

    private void OnDataReceived(Byte[] data, Guid streamId, ref Int64 timestamp)
    {
        if (data == null || (data.Length == 0))
        {
            return;
        }

        // Only buffers that begin with the JPEG start-of-image bytes FF D8 become frames; any
        // other buffer, including one of a single byte, is dropped.
        if (data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8)
        {
            RawMJPEGFrame frame = new RawMJPEGFrame();
            // The frame is published while it is still empty, and it is pushed only after its data
            // has been attached.
            PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushFrame(frame);
        }
    }

    private void OnMediaFrame(Byte[] data, ExtraInfoBase recordBody,
        Guid streamId, ref Int64 timestamp)
    {
        if (data == null || !conParams.IsSoundOn)
        {
            return;
        }

        // The cast requires the record body to be a PacketHeader6; any other type throws
        // InvalidCastException.
        PacketHeader6 soundRecord = (PacketHeader6) recordBody;

        RawSoundFrame soundFrame = null;
        // Codec 3 produces a RawG711AFrame and codec 7 a RawG711UFrame, both from the same
        // decoder; any other id leaves soundFrame null, so nothing is published or pushed.
        if (soundRecord.CodecId == 3)
        {
            Byte[] decoded = SoundConverter.Decode(data);
            if (decoded == null)
            {
                return;
            }

            soundFrame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        } else if (soundRecord.CodecId == 7)
        {
            Byte[] decoded = SoundConverter.Decode(data);
            if (decoded == null)
            {
                return;
            }

            soundFrame =
                new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        }

        if (soundFrame != null)
        {
            PublishRawFrame(soundFrame);
            base.PushSoundFrame(soundFrame);
        }
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        var hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        // The port falls back to "80" when the address has none, and Int32.Parse throws if the
        // extracted port text is not a number.
        var httpPort = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

}
