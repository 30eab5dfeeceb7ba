/*
 * Streams video, plus audio when sound is on, from a camera's GetStream endpoint and passes the
 * audio on for sound handling. The constructor derives host, port and ContentBase from the
 * connection address. OpenStream builds and connects a VdgStreamReceiver, PlaybackLoop creates an
 * AudioFrameDispatcher and starts receiving with two audio callbacks, and ClearSources
 * disconnects. OnAudioHeader keeps the latest header, and OnAudioData reads its rate and codec
 * codes to pick the format each chunk is passed on with.
 */
using System;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Gardalor;
using Basic.Exceptions;
using Basic.Device.Discovery; 
using System.Threading;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic.Device;
using Gardalor.IpDevices;



public class StreamFrameProvider : CameraStreamBase
{
    private AudioFrameDispatcher _soundCorrector;
    protected VdgStreamReceiver videoClient;
    protected ExtendedFrameHeader audioHeader;
    public StreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // The port part is parsed with "80" passed as its fallback; a non-numeric port makes
        // int.Parse throw inside the constructor.
        this._kuSsGUixflv8faQWPtOXR8iEayb = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        this.auxiliaryText = "/GetStream.cgi?Audio=0";
        this.ContentBase = String.Format("http://{0}:{1}{2}", this.ipAddress, this._kuSsGUixflv8faQWPtOXR8iEayb, this.auxiliaryText);
    }

    protected override Boolean OpenStream(CancellationToken b)
    {
        if (conParams.IsSoundOn)
        {
            // The two branches differ only in stream type: VideoAndAudio when sound is on,
            // VideoOnly otherwise.
            this.videoClient = new VdgStreamReceiver(this.credentials, this.ipAddress, this._kuSsGUixflv8faQWPtOXR8iEayb, this.ContentBase
                , this.conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoAndAudio, new Byte[] { 0x04 });
        }
        else
        {
            this.videoClient = new VdgStreamReceiver(this.credentials, this.ipAddress, this._kuSsGUixflv8faQWPtOXR8iEayb, this.ContentBase
                , this.conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoOnly, new Byte[] { 0x04 });
        }
        return this.videoClient.Connect();
    }
    protected override void ClearSources()
    {
        try
        {
            if (this.videoClient != null)
            {
                this.videoClient.Disconnect();
                this.videoClient = null;
            }
        }
        catch (Exception)
        {
            // The field is nulled even when Disconnect throws, so a repeat call does not touch the
            // same receiver again.
            this.videoClient = null;
            throw;
        }
    }
    /// <summary>
    /// Requires OpenStream to have run first, since videoClient is used here without a null
    /// check.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken b)
    {
       
        // Each call makes a new dispatcher and subscription; the receiver then gets OnAudioData
        // and OnAudioHeader, with null for its other two callbacks.
        this._soundCorrector = new AudioFrameDispatcher(this.memoryManager);
        this._soundCorrector._D1WCAGcpn7Ft5eN5ap8xlrpxk4J += this._hJeKqP3JEJbW52vbeC6O7T2ch50;
        this.videoClient.StartReceiving(null
             , this.OnAudioData
             , this.OnAudioHeader
            , null, b);
    }
    private void OnAudioData(ByteDataChunk b)
    {
        Int32 audioFreq;
        // audioHeader is dereferenced without a check, so this relies on OnAudioHeader having
        // stored a header first. Temperature carries the rate code: _22_5K gives 22050 and _44_1K
        // gives 44100, and an unknown code throws before the codec is checked.
        switch ((MideDor.DevCon.Vidigi.Basic.Video.ucAudioRate)audioHeader.Temperature)
        {
            case MideDor.DevCon.Vidigi.Basic.Video.ucAudioRate._8K:
                audioFreq = 8000;
                break;
            case MideDor.DevCon.Vidigi.Basic.Video.ucAudioRate._16K:
                audioFreq = 16000;
                break;
            case MideDor.DevCon.Vidigi.Basic.Video.ucAudioRate._22_5K:
                audioFreq = 22050;
                break;
            case MideDor.DevCon.Vidigi.Basic.Video.ucAudioRate._32K:
                audioFreq = 32000;
                break;
            case MideDor.DevCon.Vidigi.Basic.Video.ucAudioRate._44_1K:
                audioFreq = 44100;
                break;
            case MideDor.DevCon.Vidigi.Basic.Video.ucAudioRate._48K:
                audioFreq = 48000;
                break;
            default:
                throw new ParsingException("Неизвестная частота дискретизации");
        }

        // Contrast carries the codec code. Codes 1 and 5 pass Exposure and Sharpness as integers,
        // in a different argument order for PcmSoundFormat and ImaAdpcmCodec. Code 2 uses
        // G711UCodec, which takes no rate, and code 4 and any other code throw.
        if (audioHeader.Contrast == 1) // G.711
        {
            _soundCorrector._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(b,  new PcmSoundFormat(audioFreq, (Int32)audioHeader.Exposure, (Int32)audioHeader.Sharpness, default(GBitOrder))); return;
        }
        if (this.audioHeader.Contrast == 4)
        { // MSADPCM
            throw new UnsupportedException("Кодек MSADPCM не реализован");
        }
        if (this.audioHeader.Contrast == 5)
        {  // ADPCM
            _soundCorrector._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(b, new ImaAdpcmCodec(audioFreq, default(GBitOrder), (Int32)audioHeader.Exposure, (Int32)audioHeader.Sharpness)); return;
        }
        if (this.audioHeader.Contrast == 2)
        { // PCMU
            _soundCorrector._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(b, new G711UCodec()); return;
        }
        throw new UnsupportedException("Неизвестный тип аудиокодека: " + this.audioHeader.Contrast);
    }

    private void OnAudioHeader(ByteDataChunk b)
    {
        // Replaces the stored header each time, so later chunks use the newest one.
        this.audioHeader = new ExtendedFrameHeader(b.Buffer, b.BeginOffset, b.Length);
    }

}
