/*
 * Receives camera media over an RTSP session built by RtspConvertedStream. Connect chooses the
 * media to request, lets the MJPEG base reset identifiers and starts the session. Subscribe then
 * routes video, sound, metadata and alarm data to the handlers here. Video bytes go whole to the
 * MJPEG assembler, and sound is wrapped in a frame type chosen from the session's encoding
 * description. Subscribe and OnSoundData need the Session that a successful Connect sets, and
 * Disconnect clears it.
 */
#region

using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using MideDor.DevCon.SimpleIP.Basic.RTP.Descriptors;

#endregion

public abstract class SoundCameraStream : MjpegCameraStream7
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

    protected G711Decoder AudioDecoder =
        new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

    public SoundCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken token)
    {
        // Sound adds audio and IsCamMDEnabled adds metadata: both on gives
        // VideoaAndAudioAndMetadata, and sound off with IsCamMDEnabled on gives VideoAndMetadata.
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

        // MjpegCameraStream7.Connect renews StreamId and MetadataStreamId and zeroes both
        // timestamps before the session exists; its result is ignored.
        base.Connect(token);

        Session = new RtspConvertedStream(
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


    protected override void Disconnect()
    {
        try
        {
            if (Session != null)
            {
                Session.TryTeardown();
                // After teardown Session is null, so a second Disconnect does nothing.
                Session = null;
            }
        }
        catch (Exception)
        {
            // Session is cleared even when teardown throws, so a later Disconnect does not touch
            // the same session again.
            Session = null;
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

        // Each non-empty payload is fed whole, from offset 0 to its full length.
        MjpegAssembler._hGqJ0PZKwmvh8pCmVMqdzb2oQ3j(data, 0, data.Length);
    }

    protected virtual void OnSoundData(byte[] data, bool newAggregate)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // The session's description bytes hold a 4-byte length, then that many bytes of UTF-8
        // encoding name, then ASCII parameters. With length 3 in a 20-byte array, the name is
        // bytes 4 to 6 and the parameters are the last 13 bytes.
        int headerSize = BitConverter.ToInt32(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 0);
        // A negative length or one past the array end would make GetString throw, so the sound
        // data is dropped instead.
        if (headerSize < 0 || headerSize > Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA.Length - 4)
        {
            return;
        }
        string encodingFormat = System.Text.Encoding.UTF8.GetString(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 4, headerSize).Trim();
        Gardalor.Frames.Sound.RawSoundFrame soundFrame = null;

        if (String.Compare(encodingFormat, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string headerData = System.Text.Encoding.ASCII.GetString(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 4 + headerSize,
                                                              Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA.Length - 4 - headerSize);

            // config is parsed as hex and the three length fields as decimal, and a malformed
            // value throws out of the callback; only bitrate falls back to 0.
            int configuration = int.Parse(headerData.GetFieldValue("config", new[] { '=' }, new[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(headerData.GetFieldValue("SizeLength", new[] { '=' }, new[] { ';' }));
            int indexLength = int.Parse(headerData.GetFieldValue("IndexLength", new[] { '=' }, new[] { ';' }));
            int indexDeltaLength = int.Parse(headerData.GetFieldValue("IndexDeltaLength", new[] { '=' }, new[] { ';' }));
            int bitrate = 0;
            int.TryParse(headerData.GetFieldValue("bitrate", new[] { '=' }, new[] { ';' }), out bitrate);

            soundFrame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), configuration, indexDeltaLength, indexLength, sizeLength,
                                                         bitrate);
        }
        else if (String.Compare(encodingFormat, EncodingFormats.G711u.ToString(), true) == 0)
        {
            byte[] decoded = AudioDecoder._4rZJgp21wtWIoCSMYDxGkEbNXYf(data);
            // A null decoder result drops the payload without publishing.
            if (decoded == null)
            {
                return;
            }

            soundFrame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        }
        else if (String.Compare(encodingFormat, EncodingFormats.G726.ToString(), true) == 0)
        {
            string headerData = System.Text.Encoding.ASCII.GetString(Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA, 4 + headerSize,
                                                              Session.ActiveSession._gl1CN43fsqNMOaPaWwBpZOGf2lrA.Length - 4 - headerSize);

            // The whole parameter text is read as one integer and scaled by 1000, so "32" becomes
            // 32000.
            soundFrame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(headerData) * 1000, Gardalor.Frames.Sound.GBitOrder.BE);
        }
        else if (String.Compare(encodingFormat, EncodingFormats.GSM.ToString(), true) == 0)
        {
            soundFrame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }


        // Sound frames are published and then passed to the base, the same order OnMjpegFrame uses
        // for video.
        FrameProviderBase3.PublishRawFrame(soundFrame);

        base._hJeKqP3JEJbW52vbeC6O7T2ch50(soundFrame);
    }

    protected virtual void OnMetadata(byte[] data, bool newAggregate)
    {
        // Metadata and alarm handlers give the session a callback for each stream but do nothing
        // with the data.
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
