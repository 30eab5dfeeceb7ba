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

/// <summary>
/// Same connection flow as the MPEG-4 provider, but video arrives as whole MJPEG images that are
/// pushed without an assembler.
/// </summary>
public class MjpegPortProbingProvider : FrameProviderBase3
{
    private BSeriesStreamClient streamClient;
    private byte channelMask;
    protected G711Decoder SoundConverter = new G711Decoder(RawG711UFrame.Granularity());

    public MjpegPortProbingProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool TryOpen(CancellationToken token)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.ADDRESS_PART_HOST, conParams.Address);
        if (conParams.IsMultiChannelServer)
        {
            channelMask = (byte)conParams.ChannelNum;
        } else
        {
            channelMask = 0;
        }

        // Unlike the MPEG-4 provider, the port is read through ResolveDataPort, which queries the
        // login page itself.
        String portText = ResolveDataPort();
        if (String.IsNullOrEmpty(portText))
        {
            return false;
        }

        dataPort = int.Parse(portText);
        streamClient = new BSeriesStreamClient(Credentials2, host, dataPort, channelMask,
            BSeriesType.B2_9xx_New, subParams.StreamType, conParams.Id, conParams.IsIpv6Enabled);
        return streamClient.TryOpen();
    }

    protected override void CloseStream()
    {
        // Clearing streamClient in both paths keeps CloseStream from closing the same client twice
        // when called again.
        try
        {
            if (streamClient != null)
            {
                streamClient.CloseStream();
                streamClient = null;
            }

        } catch (Exception)
        {
            streamClient = null;
            throw;
        }
    }

    protected override void StartStreaming(CancellationToken token)
    {
        streamClient.StartStreaming(new DataReceivedHandler(OnDataReceived), new ExtendedMediaFrameCallback(OnMediaFrame));
    }

    /// <summary>
    /// No try block here, so a failed request or unparsable page propagates out of TryOpen instead
    /// of returning false.
    /// </summary>
    private String DetectDataPort()
    {
        var lines = CameraHttpClient3.RequestLines(Credentials2, "http://" + conParams.Address + "/login.asp");
        Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + "http://" + conParams.Address + "/login.asp" + Environment.NewLine + "Ответ: " +
            String.Join("\n", lines));
        foreach (var line in lines)
        {
            if (line.Contains("document.fmlogin.port.options[0]"))
            {
                return TextParser.GetFieldValue(line, "document.fmlogin.port.options[0]", new[] {'\''}, new[] {'\''});
            }
        }

        // Fallback form, checked only when no line names the login form's port list.
        foreach (var line in lines)
        {
            if (line.Contains("document.outcfg_frm.port.options[0]"))
            {
                return TextParser.GetFieldValue(line, "document.outcfg_frm.port.options[0]", new[] {'\''}, new[] {'\''});
            }
        }

        return null;
    }

    protected override String ResolveDataPort()
    {
        return DetectDataPort();
    }

    protected override String ResolveSecondaryPort()
    {
        return DetectDataPort();
    }

    private void OnDataReceived(Byte[] data, Guid streamId, ref Int64 timestamp)
    {
        if (data == null || (data.Length == 0))
        {
            return;
        }

        // Only blocks starting with the JPEG start-of-image marker FF D8 are shown; anything else,
        // including a single byte, is silently dropped.
        if (data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8)
        {
            RawMJPEGFrame frame = new RawMJPEGFrame();
            // The frame is published before its data is attached, so any subscriber reading it at
            // publish time sees no image bytes.
            PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushVideoFrame(frame);
        }
    }

    private void OnMediaFrame(Byte[] data, RecordBody recordBody,
        Guid streamId, ref Int64 timestamp)
    {
        if (data == null || !conParams.IsSoundOn)
        {
            return;
        }

        // Throws if the record body is not a StandardRecordBody.
        StandardRecordBody soundRecord = (StandardRecordBody) recordBody;

        RawSoundFrame soundFrame = null;
        // Type 3 builds an A-law frame and 7 a mu-law frame; other types produce no frame.
        if (soundRecord.Left == 3)
        {
            Byte[] decoded = SoundConverter.Decode(data);
            if (decoded == null)
            {
                return;
            }

            soundFrame = new RawG711AFrameEx(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded),
                soundRecord.StartTime);
        } else if (soundRecord.Left == 7)
        {
            Byte[] decoded = SoundConverter.Decode(data);
            if (decoded == null)
            {
                return;
            }

            soundFrame =
                new RawG711UFrameEx(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded), soundRecord.StartTime);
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
        var hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.ADDRESS_PART_HOST, conParams.Address);
        var httpPort = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.ADDRESS_PART_PORT, "80"));
    }

}
