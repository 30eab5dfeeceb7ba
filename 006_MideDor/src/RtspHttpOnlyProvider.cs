/*
 * Streams from a camera through a single RtspSessionPlain built on the preset host, _port and
 * Path2, with no second attempt. _DoPrepareHandle creates and starts the session.
 * _DoGetStreamFromHandle then registers the video, sound, metadata and event callbacks on it.
 * Video bytes feed the inherited MJPEG assembler. Sound packets become AAC, G.711, G.726 or GSM
 * frames, chosen by a format tag stored in _client.Session.Data. _DoCloseHandle stops the session
 * and clears it.
 */
using System;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Globalization;
using Gardalor.Utilities;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using Basic.Deprecated;

public abstract class RtspHttpOnlyProvider : FrameProviderBase4
{
    protected bool UseVideo;
    protected RtspClient _client;

    protected bool UseAudio = true;
    protected bool UseMetadata = true;
    protected bool HasParameterSets = true;
    protected bool _isTryTCP = true;

    /// <summary>
    /// Turns mu-law G.711 payloads into linear samples for _OnSound, whatever the field name
    /// suggests.
    /// </summary>
    protected G711Decoder G711Encoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspHttpOnlyProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override bool _DoPrepareHandle(CancellationToken cancel)
    {
        // The stream type combines sound and motion-detection settings; both on gives
        // VideoaAndAudioAndMetadata.
        RtspStreamType type = RtspStreamType.None;
        if (conParams.IsSoundOn)
            type = RtspStreamType.VideoAndAudio;
        else
            type = RtspStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled)
        {
            if (type == RtspStreamType.VideoAndAudio)
                type = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                type = RtspStreamType.VideoAndMetadata;
        }

        // Gives the connection new stream ids and zeroed timestamps before the session starts.
        base._DoPrepareHandle(cancel);

        _client = new RtspSessionPlain(conParams.Login, conParams.Password, type, host, _port, Path2, conParams.IsNarrow, UseMetadata, UseVideo, UseAudio, _isTryTCP, HasParameterSets, conParams.IsIpv6Enabled);
        // StartStream's result is returned directly, so false here ends preparation without a
        // retry.
        return _client.StartStream();
    }

    protected override void _DoCloseHandle()
    {

        try
        {
            // _client is cleared whether or not Stop throws, so a second close skips Stop; any
            // exception still propagates.
            if (_client != null)
            {
                _client.Stop();
                _client = null;
            }
        }
        catch (Exception)
        {
            _client = null;
            throw;
        }
    }

    protected override void _DoGetStreamFromHandle(CancellationToken cancel)
    {
        // Needs the _client set by _DoPrepareHandle; calling it after _DoCloseHandle hits a null
        // reference.
        _client.StartReceiving(new Action<byte[], bool>(_OnVideo), new Action<byte[], bool>(_OnSound), new Action<byte[],bool>(_OnMetadata), new Action<byte[]>(_OnEventMessage));
    }

    protected virtual void _OnVideo(byte[] nal, bool IsKeyFrame)
    {
        if (nal == null || nal.Length == 0)
        {
            return;
        }

        // The assembler collects the bytes and raises OnMjpegFrame once a full frame is present.
        frameDispatcher.Add(nal, 0, nal.Length);
    }

    protected virtual void _OnSound(byte[] sound, bool IsKeyFrame)
    {
        if (sound == null || sound.Length == 0)
            return;

        int offset = 0;
        // Reads a length-prefixed UTF-8 tag: 4 bytes of length, then the tag, with codec parameter
        // text following it.
        int lenFormat = BitConverter.ToInt32(_client.Session.Data, offset);
        offset = 4;
        string tagFormat = Encoding.UTF8.GetString(_client.Session.Data, offset, lenFormat).Trim();


        RawSoundFrame frame = null;
        if (string.Compare(tagFormat, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string temp = Encoding.ASCII.GetString(_client.Session.Data, offset + lenFormat,
                                                           _client.Session.Data.Length - offset - lenFormat);
            // Fields are split on '=' and ';'. config is hex and the length fields are decimal,
            // and all four must be present. A missing bitrate stays 0.
            int config = int.Parse(temp.GetFieldValue("config", new[] { '=' }, new[] { ';' }), NumberStyles.AllowHexSpecifier);
            int lenSize = int.Parse(temp.GetFieldValue("SizeLength", new[] { '=' }, new[] { ';' }));
            int lenIndex = int.Parse(temp.GetFieldValue("IndexLength", new[] { '=' }, new[] { ';' }));
            int lenDelta = int.Parse(temp.GetFieldValue("IndexDeltaLength", new[] { '=' }, new[] { ';' }));
            
            int bitrate = 0;
            int.TryParse(temp.GetFieldValue("bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
            frame = new RawRTPAACFrame(sound.CreateReferencedBytesFrom(), config, lenDelta,lenIndex,lenSize,bitrate);
        }
        else if (string.Compare(tagFormat, EncodingFormats.G711.ToString(), true) == 0)
        {
            // If the decoder returns null, the packet is dropped unpublished.
            byte[] transcoded = G711Encoder.TranscodePCMUMulaw2Linear(sound);
            if (transcoded == null)
                return;
            frame = new RawG711UFrame(transcoded.CreateReferencedBytesFrom());

        }
        else if (string.Compare(tagFormat, EncodingFormats.G726.ToString(), true) == 0)
        {
            string lenBitAudio = Encoding.ASCII.GetString(_client.Session.Data, offset + lenFormat,
                                                 _client.Session.Data.Length - offset - lenFormat);
            // The text after the tag is multiplied by 1000, so "24" gives 24000.
            frame = new RawG726Frame(sound.CreateReferencedBytesFrom(), int.Parse(lenBitAudio) * 1000);
        }
        else if (string.Compare(tagFormat, EncodingFormats.GSM.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(sound.CreateReferencedBytesFrom());
        }

        // An unrecognised tag leaves frame null, and that null is published and forwarded.
        FrameProviderBase3.PublishRawFrame(frame);

        base._OnSoundArrived(frame);
    }

    /// <summary>
    /// Overridable; the base version returns without using the data.
    /// </summary>
    protected virtual void _OnMetadata(byte[] nal, bool IsKeyFrame)
    {
        if (nal == null || nal.Length == 0)
            return;
    }

    protected virtual void _OnEventMessage(byte[] nal)
    {
        if (nal == null || nal.Length == 0)
            return;
    }
}
