/*
 * Converts a key-value status dictionary into digital input states. Each key matching
 * "di<number>.status", ignoring case, adds a port with a zero-based index and the value parsed as
 * an integer. For example, "DI2.status" = "1" adds port 1 with state 1. A null dictionary adds
 * nothing. Keys that do not match are skipped.
 */
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MideDor.DevCon.Tantos.Models.TSiC211F.IO
{
    class Tantos_TSiC211F_IOBaseHelper : DigitalInputsHelperBase<Dictionary<string, string>>
    {
        /// <summary>
        /// The pattern is not anchored, so the match can sit inside a longer key.
        /// </summary>
        private readonly Regex _diRgx = new Regex(@"di(?<index>\d+)\.status", RegexOptions.IgnoreCase);

        public Tantos_TSiC211F_IOBaseHelper(System.Action<int, int> processDigitalInputsSignal)
            : base(processDigitalInputsSignal)
        {

        }

        protected override void _ProcessDigitalInputsData(Dictionary<string, string> digitalInputsData)
        {
            if (digitalInputsData != null)
            {
                foreach(KeyValuePair<string,string> kvp in digitalInputsData)
                {
                    Match m = _diRgx.Match(kvp.Key);
                    if (m.Success)
                    {
                        int key = int.Parse(m.Groups["index"].Value);
                        // int.Parse throws if a matching key has a non-numeric value.
                        int value = int.Parse(kvp.Value);

                        // Device inputs are numbered from 1 and ports from 0, so 1 is subtracted.
                        AddCurrentDigitalInput(new DigitalPort(key-1, value));
                    }
                }
            }
        }
    }
}
