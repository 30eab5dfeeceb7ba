/*
 * Holds a fixed pair of resolution type and stream type with value equality, so two settings with
 * the same pair compare equal and hash alike.
 */
using Gardalor;

namespace SymeZo.FrameEncoders
{
    /// <summary>
    /// Класс для хранения настроек кодирования
    /// </summary>
    internal class EncoderSettings
    {
        public readonly ResolutionTypes ResolutionType;
        public readonly StreamTypes StreamType;
        public EncoderSettings(ResolutionTypes resolutionType, StreamTypes streamType)
        {
            ResolutionType = resolutionType;
            StreamType = streamType;
        }

        public override bool Equals(object obj)
        {
            // as yields null for null and for any other type, so both compare unequal; an instance
            // of a derived type with the same values compares equal.
            var _objEncoderSettings = obj as EncoderSettings;
            if (_objEncoderSettings == null)
            {
                return false;
            }
            return _objEncoderSettings.ResolutionType == ResolutionType && _objEncoderSettings.StreamType == StreamType;
        }

        public override int GetHashCode()
        {
            // Equal pairs always give equal sums, while different pairs may still collide.
            return ResolutionType.GetHashCode() + StreamType.GetHashCode();
        }
    }
}
