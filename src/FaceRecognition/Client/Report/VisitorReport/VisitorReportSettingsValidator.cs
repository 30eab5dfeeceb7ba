/*
 * Checks a visitor report's time range and its number of selected channels, both captured once at
 * construction. IsInvalidSettings combines the two checks into one localized message, putting a
 * newline between the texts when both fail. IsSmallInterval flags ranges shorter than an hour that
 * are otherwise valid.
 */
using Localization.Strings;
using Strings = Localization.Strings;
using System;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal class VisitorReportSettingsValidator
    {
        private readonly DateTime _universalStartDateTime;
        private readonly DateTime _universalEndDateTime;
        /// <summary>
        /// Defaults to 0, so a caller that omits it always fails the channel check in
        /// IsInvalidSettings.
        /// </summary>
        private readonly int _checkedChannelCount;

        public VisitorReportSettingsValidator(
            DateTime universalStartDateTime,
            DateTime universalEndDateTime,
            int checkedChannelCount = 0)
        {
            _universalStartDateTime = universalStartDateTime;
            _universalEndDateTime = universalEndDateTime;
            _checkedChannelCount = checkedChannelCount;
        }

        public bool IsInvalidInterval()
        {
            // Equal start and end count as a valid interval.
            var isError = _universalEndDateTime < _universalStartDateTime;
            return isError;
        }

        public bool IsInvalidSettings(out string errorMessage)
        {
            errorMessage = string.Empty;

            var isErrorDateTime = IsInvalidInterval();
            var isErrorNoChannelChecked = _checkedChannelCount <= 0;

            if (isErrorDateTime)
            {
                errorMessage = Strings.GUI.Tracker.MainWindowPC.ShowMessageWrongTime;
            }

            if (isErrorNoChannelChecked)
            {
                // The newline is added only when the time message is already present, so a lone
                // channel error has no leading blank line.
                if (errorMessage != string.Empty)
                {
                    errorMessage += Environment.NewLine;
                }

                errorMessage += Strings.FaceRecognitionPlugin.Reports.MessageNoChannels;
            }

            var isError = isErrorDateTime || isErrorNoChannelChecked;
            return isError;
        }

        public bool IsSmallInterval()
        {
            var isEqualOrBiggerThanHour = _universalEndDateTime >= _universalStartDateTime.AddHours(1);
            // Start 10:00 and end 10:30 gives true; end 09:00 gives false because
            // IsInvalidInterval reports that case instead; end 11:00 gives false.
            var isError = !isEqualOrBiggerThanHour && !IsInvalidInterval();
            return isError;
        }
    }
}
