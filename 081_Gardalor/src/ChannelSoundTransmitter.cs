/*
 * Encodes raw PCM sound with the injected encoder and sends the encoded frames to the real-time
 * camera channel with the given id. SendPcm wraps the bytes as an 8 kHz, 16-bit, mono,
 * little-endian frame, encodes it, paces multi-frame output with a DelayMaker and then records the
 * send time. ReleaseEncoder disposes the encoder, so the transmitter owns it.
 */
using System;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using Gardalor.Util;

/// <summary>
/// Передача звука в канал: кодирует PCM-данные и отправляет их в канал
/// </summary>
internal class ChannelSoundTransmitter
{
    /// <summary>
    /// With these values one second of sound is 8000 × 2 bytes = 16000 bytes, so a 320-byte buffer
    /// holds 20 ms.
    /// </summary>
    const int sampleRate = 8000;
    const int bitsPerSample = 16;
    const int channelsCount = 1;
    private readonly Guid _channelId;
    private readonly SoundEncoder _outputSoundEncoder;

    public ChannelSoundTransmitter(SoundEncoder outputSoundEncoder, Guid channelId)
    {
        _channelId = channelId;
        _outputSoundEncoder = outputSoundEncoder;
    }

    /// <summary>
    /// Время последней отправки звука
    /// </summary>
    public DateTime LastSendTimeUtc { get; private set; } = DateTime.UtcNow;

    public void SendPcm(byte[] pcmData)
    {
        DelayMaker delayMaker = null;
        var pcmFrame = new RawPCMFrame(RefDataFactory.Create(pcmData), sampleRate, bitsPerSample, channelsCount, GBitOrder.LittleEndian)
        {
            TimeStamp = DateTime.UtcNow
        };
        var encodedFrames = _outputSoundEncoder.Encode(pcmFrame);
        // A null encoder result sends nothing and leaves LastSendTimeUtc unchanged.
        if (encodedFrames == null)
            return;

        //если кадров несколько - выдерживаем паузы между ними
        if (encodedFrames.Length > 1)
            delayMaker = new DelayMaker(_outputSoundEncoder.GetPortionLengthMs());

        if (delayMaker != null)
        {
            // Measured from the PCM frame's timestamp, so the interval covers the time spent in
            // Encode; fractions of a millisecond are dropped by the int cast.
            int encodingTimeMs = (int)(DateTime.UtcNow - pcmFrame.TimeStamp).TotalMilliseconds;
            delayMaker.SetIdleIntervalMs(encodingTimeMs);
        }

        RealTimeCameraChannel channel = ServerContext.GetServerRealTimeCameraChannel(_channelId);
        foreach (var soundFrame in encodedFrames)
        {
            soundFrame.TimeStamp = DateTime.UtcNow;
            channel.SendSound(soundFrame);
            if (delayMaker != null)
                delayMaker.InsertDelay();
        }
        LastSendTimeUtc = DateTime.UtcNow;
    }

    public void ReleaseEncoder()
    {
        _outputSoundEncoder.Dispose();
    }
}
