using Basic.Device.Alarm.DigitalInputs;
using System;
using System.Text;
using System.Text.RegularExpressions;
using StreamHelpers;
using DeviceEvents;

namespace CameraStreaming
{
    class DigitalInputsJsonHelper : DigitalInputsHelperBase<Basic.Data.ByteDataChunk>
    {
        private readonly Regex channelRegex = new Regex(@"(?<=Channel""\s*:\s*)(\d+)(?=,\s*""Event"")");

        private readonly Regex statusRegex = new Regex(@"(?<=Status""\s*:\s*"")(.*)(?=""\s*}\s*,\s*""Name"")");

        public DigitalInputsJsonHelper(Action<int, int> _action)
            : base(_action)
        {
        }

        protected override void _ProcessDigitalInputsData(Basic.Data.ByteDataChunk segment)
        {
            if (segment == null)
            {
                return;
            }
            Basic.Data.ByteDataChunk buffer = segment;
            string @string = Encoding.UTF8.GetString(buffer.Buffer, buffer.BeginOffset, buffer.Length);
            Match match = channelRegex.Match(@string);
            Match match2 = statusRegex.Match(@string);
            if (!match.Success || !match2.Success)
            {
                return;
            }
            int id = int.Parse(match.Value);
            int curDigitalInputState = (StringMatcher.EqualsIgnoreCase(match2.Value, "Start") ? 1 : 0);
            Gardalor.IpDevices.IO.DigitalPort digitalInput = new Gardalor.IpDevices.IO.DigitalPort(id, curDigitalInputState);
            AddCurrentDigitalInput(digitalInput);
        }
    }
}
