/*
 * Reads the state of one numbered terminal input from a device's text status and returns a value
 * for the GPI setter, or null when the input cannot be found.
 */
namespace CameraStreaming
{
    using StreamHelpers;
    using System;
    using System.Text.RegularExpressions;

    public class TerminalInputStateParser : Basic.Deprecated.DigitalInputsHelperBaseOld<string>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="doSetGpiDelegate">Делегат установки состояния GPI</param>
        /// <param name="amount">Количество GPI</param>
        public TerminalInputStateParser(Action<int, int> doSetGpiDelegate, int amount)
            : base(doSetGpiDelegate, amount)
        { }

        /// <param name="quadNumber">Номер входа (с нуля)</param>
        /// <param name="info">Информация об устройстве</param>
        /// <returns>Состояние передаваемое в SetGpiDelegate</returns>
        protected override int? _ProcessAlarmInData(int quadNumber, string info)
        {
            // The pattern uses the one-based number. For example, quadNumber 0 matches text such
            // as "terminal1 I Low".
            var pattern = string.Format(@"terminal{0}\s+I\s+(?<signal>High|Low)", quadNumber + 1);

            var signal = Regex.Match(info, pattern, RegexOptions.IgnoreCase).Groups["signal"].Value;

            // With no match the group value is empty and the result is null (the default of int?).
            if (string.IsNullOrEmpty(signal))
            {
                return default;
            }

            if (signal.Equals("High", StringComparison.OrdinalIgnoreCase))
            {
                // High maps to 0 and Low to 1, compared without regard to case.
                return 0;
            }

            if (signal.Equals("Low", StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            return default;
        }
    }
}
