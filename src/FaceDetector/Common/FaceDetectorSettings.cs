/*
 * Holds a channel's face detector mode as an immutable, serializable value. It is built from a
 * mode, copied from other settings, or cast from a channel description's legacy mode, and defaults
 * to Basic.
 */
using System;
using Gardalor;

namespace FaceDetector.Common
{
    [System.AlarusSerializable]
    [Serializable]
    public sealed class FaceDetectorSettings
    {
        private readonly FdModes _mode;
        public FdModes Mode { get { return _mode; } }
        
        public FaceDetectorSettings(FdModes mode)
        {
            _mode = mode;
        }

        public FaceDetectorSettings(FaceDetectorSettings oldSettings)
        {
            // A null oldSettings throws NullReferenceException on this read.
            _mode = oldSettings._mode;
        }

        public FaceDetectorSettings(IChannelDescription channelDescription)
        {
            _mode = (FdModes) channelDescription.LegacyFaceDetectorMode;
        }

        public static FaceDetectorSettings GetDefaultSettings()
        {
            return new FaceDetectorSettings(FdModes.Basic);
        }
    }
}
