/*
 * Immutable counter-reset settings: a zero counting time, a reset period and a flag that turns
 * resetting on. GetDefaultSettings uses the current UTC time, the no-reset period and resetting
 * turned off.
 */
using System;

namespace PeopleCounting3D.Common
{
    [Serializable]
    [GardalorSerializable]
    public class GeneralSettings
    {
        public GeneralSettings(DateTime zeroCountingTime, CounterResetPeriod resetPeriod, bool useReset)
        {
            ZeroCountingTime = zeroCountingTime;
            ResetPeriod = resetPeriod;
            UseReset = useReset;
        }

        public GeneralSettings(GeneralSettings from)
        {
            // A null source leaves ZeroCountingTime at DateTime.MinValue, ResetPeriod at its
            // default of RpNoReset with a zero period, and UseReset false.
            if (from == null)
            {
                return;
            }

            ZeroCountingTime = from.ZeroCountingTime;
            ResetPeriod = from.ResetPeriod;
            UseReset = from.UseReset;
        }

        public DateTime ZeroCountingTime { get; }

        public CounterResetPeriod ResetPeriod { get; }

        public bool UseReset { get; }

        public static GeneralSettings GetDefaultSettings()
        {
            var resetPeriod = new CounterResetPeriod(CounterResetPeriodType.RpNoReset);
            var defaultSettings = new GeneralSettings(DateTime.UtcNow, resetPeriod, false);
            return defaultSettings;
        }
    }
}
