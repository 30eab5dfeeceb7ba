namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// A stream's exact ONVIF parameters: the device's video encoder to use, the resolution it is set to, and the
    /// frame-rate and GOV-length ranges the encoder accepts.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class OnvifSubParameters
    {
        public string VideoEncoderToken { get; set; }

        public OnvifVideoSourceResolution Resolution { get; set; }

        public Gardalor.Util.IntRange FrameRateRange { get; set; }

        public Gardalor.Util.IntRange GovRange { get; set; }
    }

    /// <summary>A resolution an ONVIF encoder offers.</summary>
    [System.Serializable]
    [GardalorSerializable]
    public class OnvifVideoSourceResolution
    {
        public OnvifVideoSourceResolution(int width, int height)
        {
            Wdith = width;
            Height = height;
        }

        public int Wdith { get; }

        public int Height { get; }
    }
}

namespace Gardalor.Util
{
    /// <summary>A closed range of whole numbers.</summary>
    [System.Serializable]
    [GardalorSerializable]
    public class IntRange
    {
        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; }

        public int Max { get; }
    }
}
