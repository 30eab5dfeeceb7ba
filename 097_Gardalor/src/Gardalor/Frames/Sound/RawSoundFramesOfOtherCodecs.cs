namespace Gardalor.Frames.Sound
{
    /// <summary>MPEG audio (layer I, II or III) frames.</summary>
    public class RawMPEGAudioFrame : RawSoundFrame
    {
        public RawMPEGAudioFrame()
        {
        }

        public RawMPEGAudioFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>Microsoft ADPCM sound.</summary>
    public class RawMSADPCMFrame : RawSoundFrame
    {
        public RawMSADPCMFrame()
        {
        }

        public RawMSADPCMFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>G.722.1 sound.</summary>
    public class RawG7221Frame : RawSoundFrame
    {
        public RawG7221Frame()
        {
        }

        public RawG7221Frame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        public RawG7221Frame(IReferencedBytes undecodedRefData, int samplesPerSecond, int bitrate)
            : base(undecodedRefData)
        {
            SamplesPerSecond = samplesPerSecond;
            Bitrate = bitrate;
        }

        public int SamplesPerSecond { get; }

        public int Bitrate { get; }
    }

    /// <summary>G.729 Annex A sound.</summary>
    public class RawG729AFrame : RawSoundFrame
    {
        public RawG729AFrame()
        {
        }

        public RawG729AFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>GSM AMR (narrow band) sound.</summary>
    public class RawGSMAMRFrame : RawSoundFrame
    {
        public RawGSMAMRFrame()
        {
        }

        public RawGSMAMRFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>AAC access units as an RTP payload carries them (RFC 3640, with their AU headers).</summary>
    public class RawRTPAACFrame : RawSoundFrame
    {
        public RawRTPAACFrame()
        {
        }

        public RawRTPAACFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }
}
