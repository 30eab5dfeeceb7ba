/*
 * Turns the camera's alarm text into digital input states passed to AddCurrentDigitalInput. Each
 * alarmIO entry yields a zero-based input index and a state of 0 or 1, and that index is
 * remembered. A "Not Find AlarmInfo" reply then reports every remembered input as 0 and forgets
 * them all.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs
{
    internal class GARVOLIX_IPC43WDN_IOHelper : DigitalInputsHelperBase<string>
    {
        private readonly Regex _digitalInputRegex =
            new Regex(
                "alarmFlag=(?<state>true|false)\\s+alarmType=alarmIO\\s+sourceID=(?<id>\\d)",
                RegexOptions.IgnoreCase
            );

        /// <summary>
        /// Inputs seen in any alarm entry, kept without duplicates; an entry with alarmFlag=false
        /// leaves its index in the list.
        /// </summary>
        private readonly List<int> _activatedInputsIndexList = new List<int>();

        public GARVOLIX_IPC43WDN_IOHelper(Action<int, int> processDigitalInputsSignal)
            : base(processDigitalInputsSignal)
        {
        }

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            if (digitalInputsData.IndexOf("Not Find AlarmInfo", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                foreach (var activatedInputIndex in _activatedInputsIndexList)
                {
                    var currentDigitalInput = new DigitalPort(activatedInputIndex, 0);
                    AddCurrentDigitalInput(currentDigitalInput);
                }
                _activatedInputsIndexList.Clear();
            }
            else
            {
                MatchCollection digitalInputsMatchCollection = _digitalInputRegex.Matches(digitalInputsData);

                foreach (Match digitalInputMatch in digitalInputsMatchCollection)
                {
                    var inputAlarmState = bool.Parse(digitalInputMatch.Groups["state"].Value);
                    var sourceDigitalInputIndex = int.Parse(digitalInputMatch.Groups["id"].Value);
                    // sourceID counts from 1; e.g. "alarmFlag=true alarmType=alarmIO sourceID=2"
                    // reports input 1 as 1, and a later "Not Find AlarmInfo" reports input 1 as 0.
                    var digitalInputIndex = sourceDigitalInputIndex - 1;
                    if (!_activatedInputsIndexList.Contains(digitalInputIndex))
                    {
                        _activatedInputsIndexList.Add(digitalInputIndex);
                    }
                    var state = inputAlarmState ? 1 : 0;
                    var currentDigitalInput = new DigitalPort(digitalInputIndex, state);
                    AddCurrentDigitalInput(currentDigitalInput);
                }
            }
        }
    }
}
