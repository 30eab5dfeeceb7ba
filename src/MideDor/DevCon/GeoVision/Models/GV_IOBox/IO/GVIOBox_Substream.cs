using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.Alarm;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.GeoVision.Models.GV_IOBox.IO
{
    /// <summary>
    /// The GV-IOBox's inputs (GeoVisionPlugin's I/O stream): polls the box's status page over HTTPS, the page its outputs
    /// controller (HttpOutputController) reads its "va_out = [...]" list from, and hands the input states of its
    /// "va_in = [...]" list to GVIOBox_IOHelper.
    /// </summary>
    internal class GVIOBox_Substream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        private const string ConfigStatusPage = "/ConfigStatus";
        private const string InputsRegex = @"(?<=va_in = \[)(.*?)(?=\])";

        public GVIOBox_Substream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new GVIOBox_IOHelper(OnInputSignalLevelChanged);
        }

        /// <summary>The box's status page, asked over HTTPS with the channel's login.</summary>
        internal static string HttpsGetRequest(CgiWebClient session, ConnectionParameters conParams)
        {
            var request = new RequestSettings("https://" + conParams.Address + ConfigStatusPage, conParams.IsIpv6Enabled);
            request.SetCredentials(new NetworkCredential(conParams.Login, conParams.Password));
            request.SetNarrow(conParams.IsNarrow);
            return session.DownloadString(WebRequestFactory.CreateGetRequest(request));
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        /// <summary>The inputs' states in the order of the page's list; null when the page has no such list.</summary>
        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            var match = Regex.Match(HttpsGetRequest(CgiCommandExecutor, conParams) ?? string.Empty, InputsRegex);
            if (!match.Success)
                return null;
            var inputs = new List<DigitalPort>();
            var values = match.Value.Split(',');
            for (int index = 0; index < values.Length; index++)
            {
                int state;
                if (int.TryParse(values[index], out state))
                    inputs.Add(new DigitalPort(index, state));
            }
            return inputs;
        }
    }
}
