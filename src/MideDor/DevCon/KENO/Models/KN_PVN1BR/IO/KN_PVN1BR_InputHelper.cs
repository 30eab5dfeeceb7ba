/*
 * Parses alarm-input messages from the device into digital port states. Each parsed state is first
 * fed to the door-phone controller, with value 1 passed as true and anything else as false. It is
 * then recorded through the base helper.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.KENO.Models.KN_PVN1BR.IO
{
    public class KN_PVN1BR_InputHelper : DigitalInputsHelperBase<string>
    {
        /// <summary>
        /// Контроллер домофонной панели
        /// </summary>
        private readonly DoorPhoneController _doorPhoneController;

        public KN_PVN1BR_InputHelper(Action<int, int> processDigitalInputsSignal, DoorPhoneController doorPhoneController) : base(processDigitalInputsSignal)
        {
            _doorPhoneController = doorPhoneController;
        }

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            DigitalPort digitalPort;
            var isSucceeded = TryParseDigitalInput(digitalInputsData, out digitalPort);
            if (!isSucceeded) return;
            // Every port index drives the same controller, so any input reported as 1 counts as
            // the door signal.
            var value = digitalPort.Value == 1;
            _doorPhoneController.UpdateInputState(value);
            base.AddCurrentDigitalInput(digitalPort);
        }

        internal static bool TryParseDigitalInput(string digitalInputsData, out DigitalPort digitalPort)
        {
            // The index is the single digit after "AlarmIn0", and the lazy gap takes the nearest
            // Value attribute after it; only the first match in the message is used.
            const string pattern = @"AlarmIn0(?<digitalPortIndex>\d).*?Value=""(?<digitalPortValue>true|false)""";

            var match = Regex.Match(digitalInputsData, pattern,
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

            if (match.Success)
            {
                var digitalPortIndex = Int32.Parse(match.Groups["digitalPortIndex"].Value);
                var digitalPortValue = string.Equals(match.Groups["digitalPortValue"].Value, "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                // Indices are shifted to zero-based: "AlarmIn01 ... Value="true"" gives port 0
                // with value 1.
                digitalPort = new DigitalPort(digitalPortIndex - 1, digitalPortValue);
                return true;
            }

            digitalPort = null;
            return false;
        }
    }
}
