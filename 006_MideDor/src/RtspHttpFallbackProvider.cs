/*
 * Opens an RTSP stream with two attempts. The first uses RtspVideoSession on the preset host,
 * _port and Path2. If that fails to start, it retries with RtspSessionPlain on the port taken from
 * the camera address. _DoPrepareHandle must succeed before _DoGetStreamFromHandle registers four
 * callbacks on _client. Video bytes go to the inherited MJPEG assembler. Audio is wrapped in a
 * codec-specific frame chosen by a format tag read from _client.Session.Data. The metadata and
 * event callbacks discard their input. _DoCloseHandle stops and releases the client.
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
using Basic.Utils.Network;

public abstract class RtspHttpFallbackProvider : FrameProviderBase4
{
    protected bool UseVideo;
    protected RtspClient _client;

    protected bool UseAudio = true;
    protected bool UseMetadata = true;
    protected bool HasParameterSets = true;
    protected bool _isTryTCP = true;

    /// <summary>
    /// Despite its name, _OnSound uses it to turn G.711 mu-law payloads into linear samples, sized
    /// by RawG711UFrame's granularity.
    /// </summary>
    protected G711Decoder G711Encoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspHttpFallbackProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override bool _DoPrepareHandle(CancellationToken cancel)
    {
        // Sound selects VideoAndAudio, otherwise VideoOnly, and camera motion detection adds
        // metadata to either. For example, sound off with motion detection on gives
        // VideoAndMetadata.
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

        // Resets stream ids and timestamps before any session is created; its return value is not
        // checked.
        base._DoPrepareHandle(cancel);
        bool isSucceeded = false;

        _client = new RtspVideoSession(conParams.Login, conParams.Password, type, host, _port, Path2, conParams.IsNarrow, UseMetadata, UseVideo, UseAudio, _isTryTCP, HasParameterSets, conParams.IsIpv6Enabled);
        isSucceeded = _client.StartStream();
        if (!isSucceeded)
        {
            Logger.Log("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            // The third argument "554" goes to GetAddressPart with the address; int.Parse throws
            // if the returned part is not numeric.
            _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", host, _port, Path2);
            // Same stream settings as the first attempt; whatever StartStream returns here becomes
            // the method's result.
            _client = new RtspSessionPlain(conParams.Login, conParams.Password, type, host, _port, Path2, conParams.IsNarrow, UseMetadata, UseVideo, UseAudio, _isTryTCP, HasParameterSets, conParams.IsIpv6Enabled);
            isSucceeded = _client.StartStream();
        }
        return isSucceeded;
    }

    protected override void _DoCloseHandle()
    {
        try
        {
            // The catch also clears _client when Stop throws, so a repeated close does not call
            // Stop on the same client; the exception is still rethrown.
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
        // _client is null until _DoPrepareHandle runs and after _DoCloseHandle, so this must be
        // called between them.
        _client.StartReceiving(new Action<byte[], bool>(_OnVideo), new Action<byte[], bool>(_OnSound),new Action<byte[],bool>(_OnMetadata), new Action<byte[]>(_OnEventMessage));
    }

    protected virtual void _OnVideo(byte[] nal, bool IsKeyFrame)
    {
        if (nal == null || nal.Length == 0)
        {
            return;
        }

        // The whole buffer is appended; the assembler calls OnMjpegFrame whenever it completes a
        // frame.
        frameDispatcher.Add(nal, 0, nal.Length);
    }

    protected virtual void _OnSound(byte[] sound, bool IsKeyFrame)
    {
        if (sound == null || sound.Length == 0)
            return;

        int offset = 0;
        // Session.Data holds a 4-byte length from BitConverter (host byte order), then that many
        // bytes of UTF-8 format tag, then codec parameters as text. With a 4-byte tag such as
        // "G726", the parameters start at byte 8.
        int lenFormat = BitConverter.ToInt32(_client.Session.Data, offset);
        offset = 4;
        string tagFormat = Encoding.UTF8.GetString(_client.Session.Data, offset, lenFormat).Trim();


        RawSoundFrame frame = null;
        // Tags are compared case-insensitively against the EncodingFormats names.
        if (string.Compare(tagFormat, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string temp = Encoding.ASCII.GetString(_client.Session.Data, offset + lenFormat,
                                                           _client.Session.Data.Length - offset - lenFormat);
            // config is read as hex and the three length fields as decimal, and any missing or
            // non-numeric one throws. bitrate is optional: TryParse leaves it 0.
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
            // A null decode result drops the packet before anything is published.
            byte[] transcoded = G711Encoder.TranscodePCMUMulaw2Linear(sound);
            if (transcoded == null)
                return;
            frame = new RawG711UFrame(transcoded.CreateReferencedBytesFrom());

        }
        else if (string.Compare(tagFormat, EncodingFormats.G726.ToString(), true) == 0)
        {
            string lenBitAudio = Encoding.ASCII.GetString(_client.Session.Data, offset + lenFormat,
                                                 _client.Session.Data.Length - offset - lenFormat);
            // The parameter text is a number scaled by 1000; "32" becomes 32000.
            frame = new RawG726Frame(sound.CreateReferencedBytesFrom(), int.Parse(lenBitAudio) * 1000);
        }
        else if (string.Compare(tagFormat, EncodingFormats.GSM.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(sound.CreateReferencedBytesFrom());
        }

        // A tag that matches no branch leaves frame null, and that null value is what gets
        // published and forwarded.
        FrameProviderBase3.PublishRawFrame(frame);

        base._OnSoundArrived(frame);
    }

    /// <summary>
    /// Virtual hook; this version only checks its input and consumes nothing.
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
