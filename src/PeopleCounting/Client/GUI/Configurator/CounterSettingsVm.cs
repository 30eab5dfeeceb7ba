/*
 * Holds one set of counter-reset settings, the local time at which counting is zeroed and the
 * reset period, as bindable properties read and written through the base class's NotifyPropertyGet
 * and NotifyPropertySet helpers.
 */
using System;
using Gardalor.Analysis.TrackerNS;
using GUISDK.Helpers;

namespace PeopleCounting.Client.GUI.Configurator
{
    internal class CounterSettingsVm : BaseViewModel
    {
        public CounterSettingsVm(DateTime zeroCountingTimeLocal,
            CntResetPeriodType selectedResetPeriod)
        {
            // Both values are stored as given, with no check on the DateTime's kind or range.
            ZeroCountingTimeLocal = zeroCountingTimeLocal;
            SelectedResetPeriod = selectedResetPeriod;
        }

        public DateTime ZeroCountingTimeLocal
        {
            get => NotifyPropertyGet(() => ZeroCountingTimeLocal);
            set => NotifyPropertySet(() => ZeroCountingTimeLocal, value);
        }

        public CntResetPeriodType SelectedResetPeriod
        {
            get => NotifyPropertyGet(() => SelectedResetPeriod);
            set => NotifyPropertySet(() => SelectedResetPeriod, value);
        }
    }
}
