/*
 * Validates channel settings coming through REST. DbId must be 0 to 32 characters from A–Z, a–z,
 * 0–9 and underscore, so an empty string passes; otherwise ValidateRestChannelSettings throws
 * RestParsingException.
 */
using System.Text.RegularExpressions;
using Gardalor.Rest.Exceptions;
using AutoVPRSPlugin;

namespace PlateRecognition.Settings.Vit.Validatiors
{
    public class VitPlateRecognitionSettingsValidator
    {
        public void ValidateRestChannelSettings(ChannelSettings channelSettings)
        {
            if (!ValidateDbId(channelSettings.DbId))
            {
                throw new RestParsingException(string.Format("{0} must be from 0 to 32 symbols and contains only [A-Za-z0-9_]", nameof(channelSettings.DbId)));
            }
        }

        public bool ValidateDbId(string dbId)
        {
            var regex = new Regex(@"^[A-Za-z0-9_]{0,32}$");
            return regex.IsMatch(dbId);
        }
    }
}
