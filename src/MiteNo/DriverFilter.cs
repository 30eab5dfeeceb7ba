/*
 * Passes a log message when the driver settings allow every device, or when the message's driver
 * ID, parsed as a GUID, is in the allowed set.
 */
using CalraTec;

namespace MiteNo
{
    class DriverFilter : IMessageFilter
    {
        private readonly DriverFilterSettings _settings_v1;

        public DriverFilter(DriverFilterSettings filterSettings)
        {
            _settings_v1 = filterSettings;
        }

        #region Implementation of IMessageFilter

        public bool VerifyMessage(LogMessage message)
        {
            if (_settings_v1.AllowAllDevices)
            {
                return true;
            }
            // Throws if DriverID is not a valid GUID string.
            var driverId = System.Guid.Parse(message.DriverID);
            if (_settings_v1.AllowedDevices.Contains(driverId))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
