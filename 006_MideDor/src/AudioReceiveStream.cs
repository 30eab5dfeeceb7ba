/*
 * Receives camera audio and hands each chunk, with the codec read from the device in OnStart, to
 * m_soundSender. OnStart must run before StartReceiving, because both handlers read audioFormat.
 * StartReceiving picks one of two paths by codec type. One path is a callback slot that pushes
 * packets framed by InterleavedRtpHeader. The other is a blocking loop that pulls chunks from an
 * AudioChunkReader.
 */
using Basic.Data;
using System;
using Basic.Parsing.TransportLevel.Custom;

public class AudioReceiveStream : AudioStreamBase
{
    protected IAudioFormat audioFormat;
    private _CUVDEY9NrXs8UsmAIWH2mlDLDaN m_soundSender;

    public AudioReceiveStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OnStart()
    {
        AxisCameraDevice device = new AxisCameraDevice(conParams, subParams);
        this.audioFormat = device.GetAudioCodec();

        return base.OnStart();
    }

    protected override ChunkParser CreateStreamDescriptor()
    {
        return new ArchiveFrameReader(AudioStreamFactory._N46fYZ63o0yBecDVzOJAh2RB3st(), (AudioTransportHandler)null);
    }

    protected override void StartReceiving()
    {
        this.m_soundSender = new _CUVDEY9NrXs8UsmAIWH2mlDLDaN(this._mESW6tE1eFt6ZRRBeaUyWmFclhj);
        // The sender's event is wired to the inherited handler before either path can deliver
        // data.
        this.m_soundSender._JlfmQXVGTt6y6xNKtA3LVsir1Cb += base._mhQgqYh6fSKkL45V915ju4nhpgh;

        if (this.audioFormat is _Z9YTAleirfEVp0IYRm9T1u9dNbU)
        {
            FrameCallbackSlot slot = ServiceLocator.CreateBorderReader<FrameCallbackSlot>(this._maHZLhGpDxPxpZtxzoj3iFWKiiE);
            // Delegate.Combine chains OnPacketReceived after whatever delegate
            // _6zT1MBZUOIu9N23a0JChY8oBzXw returns; if that is null, the combined result is just
            // the new handler.
            slot._xhDAWZ9EAM6aMA4cY9C0Ir4aOqab((CustomPacketHandler)Delegate.Combine(slot._6zT1MBZUOIu9N23a0JChY8oBzXw(), new CustomPacketHandler(this.OnPacketReceived)));
            slot._XAR4VgBqR8iLsTpnMwb38NFZX8f<InterleavedRtpHeader>();
            return;
        }

        AudioChunkReader reader = new AudioChunkReader(AudioStreamFactory._N46fYZ63o0yBecDVzOJAh2RB3st());
        // The loop has no exit condition, so on this path StartReceiving returns only if the
        // reader or the handler throws.
        while (true)
        {
            ByteDataChunk responseData = reader._5AMgCT7lZgUjh36nwi7zO8yvzJC();
            this.OnDataReceived(responseData);
        }
    }

    private void OnPacketReceived(CustomHeaderBase header, ByteDataChunk data)
    {
        this.m_soundSender._mCzzRvpVxQlCRPkAaVQJvsz494D(data, this.audioFormat);
    }

    private void OnDataReceived(ByteDataChunk responseData)
    {
        this.m_soundSender._mCzzRvpVxQlCRPkAaVQJvsz494D(responseData, this.audioFormat);
    }

    protected override string GetRequestPath()
    {
        return "/axis-cgi/audio/receive.cgi?httptype=singlepart";
    }
}
