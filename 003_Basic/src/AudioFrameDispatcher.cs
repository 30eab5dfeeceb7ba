/*
 * Turns audio payload bytes into RawSoundFrame objects, choosing the frame type by the runtime
 * type of the codec argument, and hands them to FrameReceived. The branches are tested in order
 * and the first type match wins. Several formats go through a ChunkSplitter or an AdtsFrameReader
 * that is created on first use and kept for the life of the instance, so state from earlier calls
 * carries into later ones. A null chunk from a splitter means nothing is raised for that call.
 * Every raised frame is stamped with the current UTC time, not a media time.
 */
using System;
using Gardalor;
using Gardalor.Frames.Sound;
using Basic.Data;
using Basic.Exceptions;

public class AudioFrameDispatcher
{ //G711u, G711a, AAC, G726
    protected IBytesMemoryManager _memoryManager;

    private ChunkSplitter _g711Splitter;
    private ChunkSplitter _g726Splitter;
    private ChunkSplitter _pcmSplitter;
    private AdtsFrameReader _aacReader;
    /// <summary>
    /// This is a plain public delegate field rather than an event, so callers can also assign or
    /// clear it directly.
    /// </summary>
    public Action<RawSoundFrame> FrameReceived;

    public AudioFrameDispatcher(IBytesMemoryManager memoryManager)
    {
        _memoryManager = memoryManager;
    }

    public void PushPayload(byte[] payload, CodecBase codec)
    {
        PushPayload(payload, 0, payload.Length, codec);
    }
    /// <summary>
    /// Called once, on the first AacConfigCodec payload; a subclass can return a differently built
    /// reader.
    /// </summary>
    protected virtual AdtsFrameReader CreateAacSplitter()
    {
        return new AdtsFrameReader(_memoryManager);
    }
    public void PushPayload(byte[] payload, int offset, int length, CodecBase codec)
    {
        if (payload == null)
            throw new ArgumentNullException("payload");
        if (codec == null)
            throw new ArgumentNullException("codec");

        if (codec is G711UCodec g711u)
        {
            if(_g711Splitter == null)
                _g711Splitter = new ChunkSplitter(RawG711UFrame.Granularity());

            ByteDataChunk chunk = _g711Splitter.Add(payload, offset, length);

            if (chunk == null)
                return;

            RaiseFrame(new RawG711UFrameEx(
                        _memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length),
                        g711u.SampleRate,
                        g711u.Channels));
        }
        else if (codec is G711Base g711)
        {
            // This branch uses the same _g711Splitter field and granularity as the G711UCodec
            // branch above, so whichever branch runs first creates the instance that both share.
            if (_g711Splitter == null)
                _g711Splitter = new ChunkSplitter(RawG711UFrame.Granularity());

            ByteDataChunk chunk = _g711Splitter.Add(payload, offset, length);

            if (chunk == null)
                return;

            RaiseFrame(new RawG711AFrameEx(
                        _memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length),
                        g711.SampleRate,
                        g711.Channels));
        }
        else if (codec is AacConfigCodec aacConfig)
        {
            if (_aacReader == null)
            {
                _aacReader = CreateAacSplitter();
                // Configure runs only when the reader is created, so a later AacConfigCodec with
                // different settings is not applied to the existing reader.
                _aacReader.Configure(aacConfig);
            }

            // One payload can yield zero or more frames from the reader, and each is raised in
            // turn.
            foreach (var frame in _aacReader.Split(payload, offset, length))
            {
                RaiseFrame(frame);
            }
        }
        else if (codec is AacCodec aac)
        {
            // Each plain AacCodec payload is taken as one whole frame, with no splitting.
            RaiseFrame(new RawAACFrame(
                        _memoryManager.CreateReferencedBytesFrom(payload, offset, length),
                        aac.Profile,
                        aac.SampleRate,
                        aac.Channels,
                        aac.FrameLength,
                        aac.Bitrate));
        }
        else if (codec is G726Codec g726)
        {
            if (_g726Splitter == null)
                _g726Splitter = new ChunkSplitter(RawG726Frame.Granularity());

            ByteDataChunk chunk = _g726Splitter.Add(payload, offset, length);

            if (chunk == null)
                return;

            RaiseFrame(new RawG726Frame(
                        _memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length),
                        g726.Bitrate,
                        g726.BitOrder,
                        g726.SampleRate));
        }
        else if (codec is G7221Codec g7221)
        {
            RaiseFrame(new RawG7221Frame(
                        _memoryManager.CreateReferencedBytesFrom(payload, offset, length),
                        g7221.SampleRate,
                        g7221.Bitrate));
        }
        else if (codec is AmrCodec)
        {
            RaiseFrame(new RawGSMAMRFrame(_memoryManager.CreateReferencedBytesFrom(payload, offset, length)));
        }
        else if (codec is ImaAdpcmFormat ima)
        {
            RaiseFrame(new RawIMAFrame(
                _memoryManager.CreateReferencedBytesFrom(payload, offset, length),
                ima.SampleRate,
                ima.BitsPerSample,
                ima.Channels,
                ima.BitOrder));
        }
        else if (codec is MpegAudioFormat)
        {
            RaiseFrame(new RawMPEGAudioFrame(_memoryManager.CreateReferencedBytesFrom(payload, offset, length)));
        }
        else if (codec is PcmAudioFormat pcm)
        {
            // A FrameSize of zero makes the whole payload one PCM frame, and no splitter is
            // created or used.
            if (pcm.FrameSize == 0)
            {
                RaiseFrame(new RawPCMFrame(
                    _memoryManager.CreateReferencedBytesFrom(payload, offset, length),
                    pcm.SampleRate,
                    pcm.BitsPerSample, 
                    pcm.Channels, 
                    pcm.BitOrder));
                return;
            }

            // The splitter is created with the FrameSize of the first PCM codec that reaches this
            // line. Later payloads whose codec reports a different FrameSize still go through that
            // same instance.
            if (_pcmSplitter == null)
                _pcmSplitter = new ChunkSplitter(pcm.FrameSize);

            ByteDataChunk chunk = _pcmSplitter.Add(payload, offset, length);

            if (chunk != null)
            {
                RaiseFrame(new RawPCMFrame(
                        _memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length),
                        pcm.SampleRate,
                        pcm.BitsPerSample,
                        pcm.Channels,
                        pcm.BitOrder));
            }
        }
        else if (codec is NullCodec)
        {
            RaiseFrame(new RawG729AFrame(_memoryManager.CreateReferencedBytesFrom(payload, offset, length)));
        }
        else if (codec is GenericAudioFormat)
        {
            RaiseFrame(new RawMSADPCMFrame(_memoryManager.CreateReferencedBytesFrom(payload, offset, length)));
        }
        else
        {
            throw new UnsupportedException("Неподдерживаемый аудиокодек");
        }
    }

    public void PushPayload(ByteDataChunk payload, CodecBase codec)
    {
        // Only the chunk's range is used, from BeginOffset for Length bytes, not the whole buffer.
        PushPayload(payload.Buffer, payload.BeginOffset, payload.Length, codec);
    }

    protected void RaiseFrame(RawSoundFrame frame)
    {
        frame.TimeStamp = DateTime.UtcNow;

        // Copying the delegate to a local first means that a handler cleared on another thread
        // between the null check and the call cannot cause a null invocation.
        Action<RawSoundFrame> h = FrameReceived;

        if (h != null)
        {
            h(frame);
        }
    }
}
