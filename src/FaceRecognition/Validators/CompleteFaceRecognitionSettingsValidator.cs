/*
 * Checks complete channel settings that arrive through REST and throws RestParsingException on the
 * first rule broken, with DbId checked before the unknown-face threshold.
 */
using System.Text.RegularExpressions;
using Gardalor.Rest.Exceptions;
using FaceRecognition.Settings;

namespace FaceRecognition.Validators
{
    public class CompleteFaceRecognitionSettingsValidator
    {
        /// <summary>
        /// Inclusive bounds, so the default of 85 passes while 59.5 or 99.5 fail.
        /// </summary>
        public readonly int MinUnknownFaceThreshold = 60;
        public readonly int MaxUnknownFaceThreshold = 99;

        public void ValidateRestChannelSettings(CompleteFaceChannelSettings channelSettings)
        {
            if (!ValidateDbId(channelSettings.DbId))
            {
                throw new RestParsingException("DbId must be from 0 to 32 symbols and contains only [A-Za-z0-9_]");
            }
            if (!ValidateUnknownFaceThreshold(channelSettings.UnknownFaceThreshold))
            {
                throw new RestParsingException($"{nameof(channelSettings.UnknownFaceThreshold)} must be from {MinUnknownFaceThreshold} to {MaxUnknownFaceThreshold}");
            }
        }

        public bool ValidateDbId(string dbId)
        {
            // Allows zero to 32 characters from ASCII letters, digits and underscore. A null dbId
            // makes IsMatch throw ArgumentNullException rather than return false.
            var rule = new Regex("^[A-Za-z0-9_]{0,32}$");
            return rule.IsMatch(dbId);
        }

        private bool ValidateUnknownFaceThreshold(float? unknownFaceThreshold)
        {
            // Both bounds are inclusive, so 60 and 99 pass and 59.9 fails; a null value is
            // accepted.
            return !unknownFaceThreshold.HasValue || unknownFaceThreshold.Value >= MinUnknownFaceThreshold && unknownFaceThreshold.Value <= MaxUnknownFaceThreshold;
        }
    }
}
