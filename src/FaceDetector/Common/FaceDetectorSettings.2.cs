/*
 * Defines face detector quality modes and an immutable, serializable settings object holding one
 * mode, built from a mode, copied from other settings, or read from a channel description's legacy
 * mode number.
 */
namespace FaceDetector.Common
{
    using System;
    using Gardalor;

    public enum FdModes
    {
        Basic = 0,

        OptimizedQuality = 1,

        OptimizedSuperQuality = 2
    }


    [Serializable, GardalorSerializable]
    public sealed class FaceDetectorSettings
    {
        private readonly FdModes _mode;

        public FdModes Mode
        {
            get { return _mode; }
        }

        public FaceDetectorSettings(FdModes mode)
        {
            _mode = mode;
        }

        public FaceDetectorSettings(FaceDetectorSettings oldSettings)
        {
            _mode = oldSettings._mode;
        }

        public FaceDetectorSettings(IChannelDescription channelDescription)
        {
            // An unlisted legacy number passes through the cast as an unnamed FdModes value.
            _mode = ((FdModes)channelDescription.LegacyFaceDetectorMode);

        }


        public static FaceDetectorSettings GetDefaultSettings()
        {
            return new FaceDetectorSettings(FdModes.Basic);
        }
    }
}
