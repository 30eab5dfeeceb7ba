using System;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.Acumen.Models.Acumen_Y14D.IO
{
    /// <summary>
    /// AlarmMotionProvider hands it each part of the camera's "/getalarmmotion" stream as text, with the count of inputs. The
    /// number after "alarm" in a part, input i being bit i of it.
    /// </summary>
    internal class Acumen_Y14D_IOHelper : DigitalInputsHelperBase<string>
    {
        private readonly int _inputCount;

        public Acumen_Y14D_IOHelper(Action<int, int> processDigitalInputsSignal, int inputCount)
            : base(processDigitalInputsSignal)
        {
            _inputCount = inputCount;
        }

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            Match state = Regex.Match(digitalInputsData, @"alarm\D*(\d+)", RegexOptions.IgnoreCase);
            if (!state.Success)
                return;
            int inputs = int.Parse(state.Groups[1].Value);
            for (int i = 0; i < _inputCount; i++)
            {
                AddCurrentDigitalInput(new DigitalPort(i, (inputs >> i) & 1));
            }
        }
    }
}
