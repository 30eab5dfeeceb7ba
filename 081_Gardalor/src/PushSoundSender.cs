/*
 * Encodes raw PCM from a push source into the sound codec of the channel's device type and sends
 * the result to that channel. SendPcm turns the bytes into an 8 kHz, 16-bit mono frame, encodes
 * it, and sends each encoded frame to the channel. When the encoder returns several frames, a
 * DelayMaker is inserted between them. LastSendTime reports when the last send finished, and
 * Release disposes the encoder.
 */
using System;

using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using Gardalor.Util;

internal class PushSoundSender
{
    const int pcm_sample_rate = 8000;

    const int pcm_bits_per_mono_sample = 16;

    const int channels_count = 1;

    readonly SoundEncoder _soundEncoder;
    readonly Guid _channelId;
    DateTime _lastTime = DateTime.UtcNow;
    public PushSoundSender(Gardalor.Sound.ISoundEncoderFabric soundEncoderFabric, Gardalor.Config.SecChannel chDef)
    {
        _channelId = chDef.Id;
        _soundEncoder = this.CreateSoundEncoder(soundEncoderFabric, chDef);
    }

    public DateTime LastSendTime
    {
        get { return _lastTime; }
    }
    /// <summary>
    /// Null from the encoder means nothing is sent and LastSendTime is left unchanged.
    /// </summary>
    public void SendPcm(byte[] pcmData)
    {
        DelayMaker delayMaker = null;

        var pcmFrame = new RawPCMFrame(PcmConverter.Convert(pcmData), pcm_sample_rate, pcm_bits_per_mono_sample, channels_count, default(GBitOrder));
        pcmFrame.TimeStamp = DateTime.UtcNow;
        var soundFrames = _soundEncoder.Encode(pcmFrame);
        if (soundFrames == null)
        {
            return;
        }

        // A DelayMaker is built only for more than one encoded frame, from the encoder's portion
        // length; one frame is sent without delay.
        if (soundFrames.Length > 1)
        {
            delayMaker = new DelayMaker(_soundEncoder.GetPortionLengthMs());
        }

        if (delayMaker != null)
        {
            // Milliseconds already spent converting and encoding are passed to the DelayMaker as
            // its idle interval.
            var frameProcessingTimeMs = (int)(DateTime.UtcNow - pcmFrame.TimeStamp).TotalMilliseconds;
            delayMaker.SetIdleIntervalMs(frameProcessingTimeMs);
        }
        RealTimeCameraChannel ch = GatewayLocatorFactory.GetServerRealTimeCameraChannel(_channelId);
        foreach (var sframe in soundFrames)
        {
            // Each encoded frame is stamped with its own send time, not the PCM frame's time.
            sframe.TimeStamp = DateTime.UtcNow;
            ch.SendSound(sframe);
            if (delayMaker != null)
            {
                delayMaker.InsertDelay();
            }
        }
        _lastTime = DateTime.UtcNow;
    }


    SoundEncoder CreateSoundEncoder(ISoundEncoderFabric soundEncoderFabric, Gardalor.Config.SecChannel chDef)
    {
        // The codec comes from the device type registered under the channel's DevTypeId; the
        // factory then builds a matching encoder.
        OutputSoundCodec outputSoundCodec = DeviceTypeCatalog.GetInstance().DeviceTypes[chDef.DevTypeId].SupportedOutputSoundCodec;
        return soundEncoderFabric.CreateFrom(outputSoundCodec);
    }


    /// <summary>
    /// Disposes the encoder, so SendPcm must not be called afterwards.
    /// </summary>
    public void Release()
    {
        this._soundEncoder.Dispose();
    }
}
