using System.Collections.Generic;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// What an ONVIF camera offers, as OnvifCapabilityProbe reads it: per codec the encoders' resolutions and ranges, the
    /// channel count, whether the extra stream holds on a multi-channel camera, sound and PTZ.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class OnvifDeviceCapabilities
    {
        /// <summary>The camera's channels (distinct video sources); one until they are read.</summary>
        public int ChannelsCount { get; set; } = 1;

        public bool AlternativeStreamInMultiChannelMode { get; set; }

        public bool SupportsAudio { get; set; }

        public bool SupportPtz { get; set; }

        /// <summary>Null when the camera has no encoder of the codec.</summary>
        public OnvifVideoConfiguration H264Configuration { get; set; }

        public OnvifVideoConfiguration Mpeg4Configuration { get; set; }

        public OnvifVideoConfiguration MjpegConfiguration { get; set; }
    }

    /// <summary>One codec's encoders (token: the resolutions it offers) and the frame-rate and GOV-length ranges.</summary>
    [System.Serializable]
    [GardalorSerializable]
    public class OnvifVideoConfiguration
    {
        public Dictionary<string, List<OnvifVideoSourceResolution>> VideoEncoderResolutionsMap { get; } = new Dictionary<string, List<OnvifVideoSourceResolution>>();

        public Gardalor.Util.IntRange FrameRateRange { get; set; }

        public Gardalor.Util.IntRange GovLengthRange { get; set; }
    }
}
