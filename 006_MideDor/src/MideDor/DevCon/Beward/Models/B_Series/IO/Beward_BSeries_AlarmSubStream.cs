using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Beward.Models.B_Series.IO
{
    /// <summary>
    /// The B-series' alarm (IO) stream: polls the camera's inputs on its web port with the built Beward IO's query
    /// (CgiPaths.InputPath "?checkactive=1,..", the inputs counted by ContactStateQueries, as BewardDigitalIo asks its
    /// outputs) and reads the answer's "inputN=V" (or "inputN:V") pairs in order, as BewardDigitalIo reads "outputN=V".
    /// </summary>
    internal class Beward_BSeries_AlarmSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        readonly Regex inputValueRegex = new Regex(@"input\d+\s*(=|:)\s*(?<diValue>\d)", RegexOptions.IgnoreCase);

        readonly CgiPaths paths = new CgiPaths();

        string inputsStateQuery;

        public Beward_BSeries_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new Basic.Protocols.Modbus.ModbusIOHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            if (inputsStateQuery == null)
                inputsStateQuery = ContactStateQueries.CreateContactStateUpdateQuery(conParams, DigitalPortType.Input, paths.AdminParamPath, paths.InputPath);

            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, inputsStateQuery);
            if (String.IsNullOrEmpty(respText))
                throw new ConnectionException("The camera's reply holds no input state");

            var inputs = new List<DigitalPort>();
            foreach (Match m in inputValueRegex.Matches(ResponseDecoder.RemoveAllWhiteSpaces(respText)))
                inputs.Add(new DigitalPort(inputs.Count, Basic.ConvertHelper.StringToInt(m.Groups["diValue"].Value, 0)));
            return inputs;
        }
    }
}
