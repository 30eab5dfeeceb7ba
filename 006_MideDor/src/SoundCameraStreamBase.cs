/*
 * Receives H.264 camera media over an RTSP session built by RtspParsedStream. It works like the
 * MJPEG sound stream, but splits video into NAL units for the H.264 assembler and adds a G711a
 * sound path. Connect picks the media to request, and returns false after logging if session
 * creation or start throws. Subscribe then routes each kind of data to the handlers here.
 * Subscribe and OnSoundData need the Session that a successful Connect sets.
 */
using System;
using System.Globalization;
using System.Text;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Basic;
using MideDor.DevCon.SimpleIP.Basic.Deprecated;
using Basic.Deprecated;
using System.Threading;
using System.Net.Sockets;

// ReSharper disable CheckNamespace
public abstract class SoundCameraStreamBase : H264CameraStream4
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Passed unchanged to the session constructor in Connect.
    /// </summary>
    protected bool EnableKeepAlive = true;
    protected bool EnableFrameDecoding = true;
    protected bool EnableDiscovery = true;
    protected bool EnableRetransmission = true;

    protected bool UseTcp;
    protected _jvQ71gh7QY3OtbicIvtthtN5YRN Session;

    /// <summary>
    /// Shared by the G711u and G711a branches of OnSoundData.
    /// </summary>
    protected G711Decoder AudioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public SoundCameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken token)
    {
        // Same selection as the MJPEG variant: sound on with IsCamMDEnabled on gives
        // VideoaAndAudioAndMetadata, and both off gives VideoOnly.
        var stream_type = NetworkStreamType.None;

        if (conParams.IsSoundOn)
        {
            stream_type = NetworkStreamType.VideoAndAudio;
        }
        else
        {
            stream_type = NetworkStreamType.VideoOnly;
        }

        if (conParams.IsCamMDEnabled)
        {
            if (stream_type == NetworkStreamType.VideoAndAudio)
            {
                stream_type = NetworkStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                stream_type = NetworkStreamType.VideoAndMetadata;
            }
        }

        // H264CameraStream4 does not override Connect, so this goes to the Connect further up the
        // chain; the result is ignored.
        base.Connect(token);

        try
        {
            Session = new RtspParsedStream(
                conParams.Login,
                conParams.Password,
                stream_type,
                host,
                _kuSsGUixflv8faQWPtOXR8iEayb,
                Path2,
                conParams.IsNarrow,
                EnableFrameDecoding,
                UseTcp,
                EnableKeepAlive,
                EnableRetransmission,
                EnableDiscovery,
                conParams.IsIpv6Enabled);

            return Session.StartSession();
        }
        catch (Exception ex)
        {
            // The exception text is logged and the failure is reported through the return value,
            // so callers see false instead of an exception.
            Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            // Unlike the MJPEG variant, a throwing teardown leaves Session set, so a later
            // Disconnect tries again on the same session.
            if (Session != null)
            {
                Session.TryTeardown();
                Session = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override void Subscribe(CancellationToken token)
    {
        Session.StartStreaming(
            OnVideoData,
            OnSoundData,
            OnMetadata,
            OnAlarmData,
            token);
    }

    protected virtual void OnVideoData(byte[] data, bool newAggregate)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // The payload is cut at H.264 start codes. Every unit but the last is sent with false, and
        // only the last carries newAggregate, so three units with newAggregate true give false,
        // false, true.
        var dataChunks = NalUnitSplitter.SplitNalUnits(data,
                                                       FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

        if (dataChunks.Count > 0)
        {
            for (int i = 0; i < dataChunks.Count - 1; i++)
            {
                // FrameTimestamp is passed by reference, so the assembler can update the stream's
                // timestamp as it goes.
                H264Assembler.ProcessNalUnit(dataChunks[i], 0, dataChunks[i].Length, false, StreamId,
                                             ref FrameTimestamp);
            }

            H264Assembler.ProcessNalUnit(dataChunks[dataChunks.Count - 1], 0, dataChunks[dataChunks.Count - 1].Length, newAggregate,
                                         StreamId, ref FrameTimestamp);
        }
    }

    protected virtual void OnSoundData(byte[] data, bool newAggregate)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Same layout as in the MJPEG variant: a 4-byte length, an encoding name of that many
        // UTF-8 bytes, then ASCII parameters from offset 4 plus that length to the end.
        int headerSize = BitConverter.ToInt32(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 0);
        // Lengths below zero or beyond the array would make GetString throw, so the payload is
        // dropped.
        if (headerSize < 0 || headerSize > Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA.Length - 4)
        {
            return;
        }
        string encodingFormat = System.Text.Encoding.UTF8.GetString(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 4, headerSize).Trim();
        RawSoundFrame soundFrame = null;

        if (String.Compare(encodingFormat, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string headerData = System.Text.Encoding.ASCII.GetString(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 4 + headerSize,
                                                              Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA.Length - 4 - headerSize);

            // config is parsed as hex and the length fields as decimal, and a bad value throws out
            // of the callback; only bitrate falls back to 0.
            int configuration = int.Parse(headerData.GetFieldValue("config", new[] { '=' }, new[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(headerData.GetFieldValue("SizeLength", new[] { '=' }, new[] { ';' }));
            int indexLength = int.Parse(headerData.GetFieldValue("IndexLength", new[] { '=' }, new[] { ';' }));
            int indexDeltaLength = int.Parse(headerData.GetFieldValue("IndexDeltaLength", new[] { '=' }, new[] { ';' }));
            int bitrate = 0;
            int.TryParse(headerData.GetFieldValue("bitrate", new[] { '=' }, new[] { ';' }), out bitrate);

            soundFrame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), configuration, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(encodingFormat, EncodingFormats.G711u.ToString(), true) == 0)
        {
            byte[] decoded = AudioDecoder._4rZJgp21wtWIoCSMYDxGkEbNXYf(data);
            if (decoded == null)
            {
                return;
            }

            soundFrame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        }
        else if (String.Compare(encodingFormat, EncodingFormats.G711a.ToString(), true) == 0)
        {
            // G711a goes through the same decoder as G711u and differs only in the frame type it
            // ends up in.
            byte[] decoded = AudioDecoder._4rZJgp21wtWIoCSMYDxGkEbNXYf(data);
            if (decoded == null)
            {
                return;
            }

            soundFrame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        }
        else if (String.Compare(encodingFormat, EncodingFormats.G726.ToString(), true) == 0)
        {
            string headerData = System.Text.Encoding.ASCII.GetString(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 4 + headerSize,
                                                              Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA.Length - 4 - headerSize);

            // The full parameter text must be a single integer, scaled by 1000: "40" gives 40000.
            soundFrame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(headerData) * 1000, GBitOrder.BE);
        }
        else if (String.Compare(encodingFormat, EncodingFormats.GSM.ToString(), true) == 0)
        {
            soundFrame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }


        // Sound frames follow the same publish-then-pass order as video.
        FrameProviderBase3.PublishRawFrame(soundFrame);

        base._hJeKqP3JEJbW52vbeC6O7T2ch50(soundFrame);
    }

    protected virtual void OnMetadata(byte[] data, bool newAggregate)
    {
        // Metadata and alarm handlers give the session a callback for every stream, and they drop
        // the data.
        if (data == null || data.Length == 0)
        {
            // for debug
        }
    }

    protected virtual void OnAlarmData(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            // for debug
        }
    }
}
