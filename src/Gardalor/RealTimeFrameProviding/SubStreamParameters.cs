using System.Drawing;
using Gardalor.Config;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// What one of a channel's streams is asked for: which stream, its format, resolution, frame rate and
    /// compression (each either set here or left to the camera's own setting), the profile and extra parameters.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class SubStreamParameters
    {
        public SubStreamParameters(StreamTypes streamType)
        {
            StreamType = streamType;
        }

        public StreamTypes StreamType { get; set; }

        public VideoStreamFormats StreamFormat { get; set; }

        public Size VideoResolution { get; set; }

        public int LiveFrameRate { get; set; }

        public int CompressionLevel { get; set; }

        /// <summary>The range CompressionLevel is given in.</summary>
        public CompressionRange CompressionRange { get; set; }

        public bool IsUsingCamResolutionSetting { get; set; }

        public bool IsUsingCamFrameRateSetting { get; set; }

        public bool IsUsingCamCompressionSetting { get; set; }

        public bool IsUsingCamProfileSetting { get; set; }

        public string Profile { get; set; }

        /// <summary>Free-form extra parameters of the stream (a second address, "-stats", ...).</summary>
        public string AdditionalParams { get; set; }

        /// <summary>The ONVIF encoder and ranges chosen for the stream (null: the driver chooses).</summary>
        public OnvifSubParameters OnvifSubParameters { get; set; }
    }

    /// <summary>The least and greatest value a compression level can take.</summary>
    [System.Serializable]
    [GardalorSerializable]
    public class CompressionRange
    {
        public CompressionRange(int minValue, int maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public int MinValue { get; }

        public int MaxValue { get; }
    }
}
