/*
 * Opens a B-series stream client on a data port read from the device's login.asp page and passes
 * the MPEG-4 video it receives to RtspMpeg4Reader. OpenStream runs the base open, probes the port
 * with DetectDataPort, then builds and authenticates the client. PlaybackLoop hands ReceiveFrames
 * two callbacks: OnDataReceived splits each buffer at MPEG-4 frame start codes and pushes the
 * pieces in order, and OnMediaFrame decodes G.711 sound records. DetectDataPort turns any failure
 * into null, so a failed HTTP request makes OpenStream return false. ClearSources drops the
 * client, so OpenStream has to run again before the next PlaybackLoop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Macroscop.KadrPerHardConfig.Impl;
using MideDor.DevCon.KD.Network;
using MideDor.DevCon.KD.Video;
using MideDor.Frames.Sound;
using MideDor.DevCon.Beward.Models.B_Series.Video;
// The K&D stream client is the B-series client of FrameStreamClient.2.cs (its B2_9xx_New login and framing).
using BSeriesStreamClient = FrameStreamClient;

public class PortProbingStreamProvider : Mpeg4StreamProvider
{
    /// <summary>
    /// Set by OpenStream and cleared by ClearSources, even when Disconnect throws.
    /// </summary>
    private BSeriesStreamClient streamClient;
    private byte channelMask;
    protected G711Decoder SoundConverter = new G711Decoder(RawG711UFrame.Granularity());

    public PortProbingStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        if (conParams.IsMultiChannelServer)
        {
            // Only the low byte of the channel number reaches the client; single-channel devices
            // get 0.
            channelMask = (byte)conParams.ChannelNum;
        } else
        {
            channelMask = 0;
        }

        // The base open runs first and its result is ignored; the port probe and the login decide
        // what this method returns.
        base.OpenStream(token);
        // The port comes directly from DetectDataPort, not from ResolveDataPort.
        String portText = DetectDataPort();
        if (String.IsNullOrEmpty(portText))
        {
            return false;
        }

        // A port value that is not a number makes int.Parse throw here, because DetectDataPort
        // only catches exceptions raised inside its own body.
        port = int.Parse(portText);
        streamClient = new BSeriesStreamClient(Credentials2, host, port, channelMask,
            BSeriesType.B2_9xx_New, subParams.StreamType, conParams.Id, conParams.IsIpv6Enabled);
        // Returns the login result, and the client is kept even when it is false.
        return streamClient.Authenticate();
    }

    protected override void ClearSources()
    {
        // The field is cleared before the rethrow, so a failed Disconnect still leaves room for a
        // fresh client.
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
        // Any failure of the request, the logging or the parsing is logged by its message and
        // becomes null.
        try
        {
            var lines = CameraHttpClient3.GetLines(Credentials2, "http://" + conParams.Address + "/login.asp");
            Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + "http://" + conParams.Address + "/login.asp" + Environment.NewLine + "Ответ: " +
                String.Join("\n", lines));
            // fmlogin is searched over every line before outcfg_frm, so fmlogin wins even when it
            // appears later; the value is the single-quoted text after the marker.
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

            return null;
        } catch (Exception ex)
        {
            Logger.Log(ex.Message);
            return null;
        }
    }

    protected String ResolveDataPort()
    {
        return null;
    }

    protected String ResolveSecondaryPort()
    {
        return null;
    }

    private void OnDataReceived(Byte[] data, Guid streamId, ref Int64 timestamp)
    {
        if (data == null || (data.Length == 0))
        {
            return;
        }

        // Breaks the buffer at each MPEG-4 frame start code, so the pieces fit the reader's
        // per-frame pushes.
        List<Byte[]> frames =
            RtpPacketBuffer2.SplitBeforeDelimiter(data,
                FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Mpeg4));
        if (frames.Count > 0)
        {
            // Every piece except the last is pushed in the loop and the last one separately, so
            // each piece reaches the reader exactly once and in order; all pushes share the same
            // timestamp reference, so a value the reader sets carries over to the next piece.
            for (int i = 0; i < frames.Count - 1; i++)
            {
                RtspMpeg4Reader.PushData(frames[i], 0, frames[i].Length,
                    streamId, ref timestamp);
            }

            RtspMpeg4Reader.PushData(frames[frames.Count - 1], 0,
                frames[frames.Count - 1].Length, streamId, ref timestamp);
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
        // Codec 3 produces RawG711AFrame and codec 7 produces RawG711UFrame, both through the same
        // decoder; any other id publishes nothing.
        if (soundRecord.CodecId == 3)
        {
            Byte[] decoded = SoundConverter.Decode(data);
            if (decoded == null)
            {
                // A null decode result drops the record without pushing anything.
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
            // The sound frame is published through the FrameProviderBase3 static method before it
            // is pushed to the base provider.
            FrameProviderBase3.PublishRawFrame(soundFrame);
            base.PushSoundFrame(soundFrame);
        }
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        var hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        // The HTTP port falls back to "80" when the address has none; text that is not a number
        // makes Int32.Parse throw.
        var httpPort = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

}
