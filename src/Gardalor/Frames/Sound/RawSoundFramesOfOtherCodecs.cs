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

        public int SamplesPerSecond { get; set; }

        public int Channels { get; set; }

        public int BitsPerSample { get; set; }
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

        public int Bitrate { get; set; }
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

        /// <summary>
        /// With the stream's AAC configuration (AudioSpecificConfig) and the SDP's AU-header field sizes.
        /// </summary>
        public RawRTPAACFrame(IReferencedBytes undecodedRefData, int config, int indexDeltaLength, int indexLength,
            int sizeLength, int bitrate)
            : base(undecodedRefData)
        {
            Config = config;
            IndexDeltaLength = indexDeltaLength;
            IndexLength = indexLength;
            SizeLength = sizeLength;
            Bitrate = bitrate;
        }

        public int Config { get; }

        public int IndexDeltaLength { get; }

        public int IndexLength { get; }

        public int SizeLength { get; }

        public int Bitrate { get; }
    }
}
