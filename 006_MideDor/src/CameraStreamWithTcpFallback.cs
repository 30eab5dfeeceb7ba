/*
 * Feeds an H.264 frame provider from an RTSP camera and tries two client types when connecting.
 * OpenStream first runs an RtspFrameClient handshake on the port taken from the configured
 * address. If that handshake fails or throws, it stops that client and retries with an
 * RtspTcpVideoCamera on port 554. PlaybackLoop then registers OnVideoData and OnSoundData on
 * whichever client connected. The video callback splits payloads into H.264 NAL units. The audio
 * callback picks a frame type from the format name in the session's AudioConfig, and ClearSources
 * releases the client.
 */
using System;
using System.Text;
using System.Threading;
using Basic.Logging;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using Gardalor.Frames.StaticVideo;
using Gardalor.Frames;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
using Basic.Utils.Network;
using Gardalor.StreamActivitySources.StaticVideo;
using Gardalor.Frames.Video.Interframes;
using Basic.Deprecated;
using Gardalor.Config;
using Basic.Utils.Common;
// Joined as CameraRtspStreamBase.cs: RtspClientBase is the ZalraRex RTSPScheme, SessionState.AudioConfig its
// AudioConfig; Connect/Disconnect/StartStreaming = OpenStream/ClearSources/PlaybackLoop; SplitOnDelimiterShared =
// FrameAssembler6.SplitOnSequence, ProcessFrame = ProcessNalUnit; GetSessionName, on no built base, is its own virtual.
using RtspClientBase = RTSPScheme;


public abstract class CameraStreamWithTcpFallback : H264FrameProviderBase
{
    /// <summary>
    /// Protected, so derived classes share this reference; OpenStream replaces it on fallback and
    /// ClearSources sets it to null.
    /// </summary>
    protected RtspClientBase Client;
    /// <summary>
    /// One decoder instance serves both the G711U and G711A branches.
    /// </summary>
    protected G711Decoder SoundDecoder =
                new G711Decoder(RawG711UFrame.Granularity());

    public CameraStreamWithTcpFallback(ConnectionParameters conParams, SubStreamParameters subParams) :
                        base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken token)
    {
        // The base result is ignored; only the handshakes decide the return value.
        base.OpenStream(token);

        // Stays false when the first attempt throws, which is what sends control into the
        // fallback.
        bool connected = false;

        try
        {
            // An address with no port part yields "80"; a port that int.Parse rejects throws here
            // and is caught below, which also leads to the fallback.
            this.port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

            if (conParams.IsSoundOn)
            {
                this.Client = new RtspFrameClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, this.host, this.port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                this.Client = new RtspFrameClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, this.host, this.port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }

            connected = this.Client.RunHandshake();
        }
        catch (Exception ex)
        {
            // The exception is logged rather than rethrown, so a failed first attempt never ends
            // OpenStream by itself.
            Logger.WriteExceptionInfo(ex,

                                                "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        // Entered both when the first handshake returned false and when it threw.
        if (!connected)
        {
            //Если не получилось подключиться по RTP поверх HTTP, то пробуем RTPS поверх TCP
            try
            {
                // Errors while stopping the first client are only logged, so they cannot stop the
                // second attempt.
                if (this.Client != null)
                {
                    this.Client.Stop();
                    this.Client = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }

            // this.port is overwritten and stays 554 afterwards, so it names the port of the
            // client actually in use.
            this.port = 554;

            if (conParams.IsSoundOn)
            {
                this.Client = new RtspTcpVideoCamera(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, this.host, this.port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                this.Client = new RtspTcpVideoCamera(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, this.host, this.port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }

            // Unlike the first attempt, this handshake is outside any try, so its exceptions reach
            // the caller of OpenStream.
            connected = this.Client.RunHandshake();
        }

        return connected;
    }

    protected override void ClearSources()
    {
        try
        {
            if (this.Client != null)
            {
                this.Client.Stop();
                this.Client = null;
            }
        }
        catch (Exception)
        {
            // Client is cleared before the rethrow, so a client whose Stop failed is not kept for
            // later calls.
            this.Client = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Requires OpenStream to have left a client assigned; it only hooks the callbacks and
        // returns.
        this.Client.SetFrameCallbacks(OnVideoData, OnSoundData);
    }


    private void OnVideoData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Each part between H.264 start codes is handled as one NAL unit.
        List<byte[]> parts = FrameAssembler6.SplitOnSequence(data,

                                    FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

        if (parts.Count > 0)
        {
            // Only the last part receives the RTP marker and the others get false; two parts give
            // false then marker.
            for (int i = 0; i < parts.Count - 1; i++)
            {
                this.FrameSink.ProcessNalUnit(parts[i], 0, parts[i].Length, false, StreamId, ref startTicks);
            }
            this.FrameSink.ProcessNalUnit(parts[parts.Count - 1], 0, parts[parts.Count - 1].Length, marker, StreamId, ref startTicks);
        }
    }

    private void OnSoundData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // The first four bytes of AudioConfig hold the name length as an Int32 in machine byte
        // order, followed by the UTF-8 name and then ASCII parameters to the end of the array.
        int nameLength = BitConverter.ToInt32(this.Client.SessionState.AudioConfig, 0);
        var formatName = Encoding.UTF8.GetString(this.Client.SessionState.AudioConfig, 4, nameLength).Trim();

        RawSoundFrame frame = null;

        // Format names are compared without regard to case; an unmatched name leaves frame null
        // and the packet is ignored.
        if (string.Compare(formatName, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string parameters = Encoding.ASCII.GetString(this.Client.SessionState.AudioConfig, 4 + nameLength,

                        this.Client.SessionState.AudioConfig.Length - 4 - nameLength);

            // config is parsed as hexadecimal and SizeLength, IndexLength and IndexDeltaLength as
            // decimal; if any of them cannot be parsed, the exception escapes the callback.
            int config = int.Parse(FieldParser.GetFieldValue(parameters, "config", new char[] { '=' }, new char[] { ';' }),
                        System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(FieldParser.GetFieldValue(parameters, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(FieldParser.GetFieldValue(parameters, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(FieldParser.GetFieldValue(parameters, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int bitrate = 0;
            // bitrate is optional and stays 0 when it is absent or unreadable.
            int.TryParse(FieldParser.GetFieldValue(parameters, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (string.Compare(formatName, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null result from the decoder drops this packet.
            byte[] decoded = this.SoundDecoder.Decode(data);
            if (decoded == null)
                return;
            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));

        }
        else if (string.Compare(formatName, EncodingFormats.G711A.ToString(), true) == 0)
        {
            // G711A goes through the same SoundDecoder instance as G711U and is then wrapped as
            // RawG711AFrame; a null decode drops the packet.
            byte[] decoded = this.SoundDecoder.Decode(data);
            if (decoded == null)
                return;
            frame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));

        }
        else if (string.Compare(formatName, EncodingFormats.G726.ToString(), true) == 0)
        {
            string parameters = Encoding.ASCII.GetString(this.Client.SessionState.AudioConfig, 4 + nameLength,

                        this.Client.SessionState.AudioConfig.Length - 4 - nameLength);

            // The parameter section is parsed as one integer and multiplied by 1000, so "24"
            // becomes 24000.
            frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(parameters) * 1000, GBitOrder.BigEndian);

        }
        else if (string.Compare(formatName, EncodingFormats.GSMAMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }

        if (frame == null) return;
        // The raw frame is published before it is pushed to the base sound path.
        FrameProviderBase3.PublishRawFrame(frame);

        base.PushSoundFrame(frame);
    }

    /// <summary>
    /// Returns null unless a derived class overrides it.
    /// </summary>
    protected virtual string GetSessionName()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) { }

}
