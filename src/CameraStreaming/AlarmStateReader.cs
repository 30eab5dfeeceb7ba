/*
 * Reads how many alarm inputs or outputs a Bosch camera has, and the current state of each one,
 * over RCP requests sent through a shared CgiWebClient. The constructor picks a pair of RCP
 * commands from the alarm type: one reads the count and one reads the state of a single pin.
 * UpdateCount must run before ReadAlarmStates, because the stored count starts at zero and
 * ReadAlarmStates then returns an empty list. Each pin state costs its own HTTP round trip, so
 * eight pins take eight requests.
 */
using System;
using System.Collections.Generic;
using StreamHelpers;
using System.Xml.Linq;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using System.Net;
using Basic.Collections;

namespace CameraStreaming
{
    internal class AlarmStateReader
    {
        private readonly ConnectionParameters _connectionParameters;
        private readonly CgiWebClient _session;
        private readonly Bosch_RCP_Commands _countCommand;
        private readonly Bosch_RCP_Commands _stateCommand;
        private int _count;
        public AlarmStateReader(AlarmType alarmType, ConnectionParameters connectionParameters, CgiWebClient session)
        {
            _connectionParameters = connectionParameters;
            _session = session;
            // Any alarm type other than Input or Output throws, so both command fields are set on
            // every reader that gets constructed.
            switch(alarmType)
            {
            case AlarmType.Input:
                _countCommand = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_IN;
                _stateCommand = Bosch_RCP_Commands.CONF_INPUT_PIN_STATE;
                break;
            case AlarmType.Output:
                _countCommand = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_OUT;
                _stateCommand = Bosch_RCP_Commands.CONF_RELAY_OUTPUT_STATE;
                break;
            default:
                throw new System.NotSupportedException( string.Format( "Bosch: Unknown Type of Alarm: {0}" , alarmType ) );
            }
        }
        public void UpdateCount()
        {
            _count = ReadCount();
        }
        public List<Gardalor.IpDevices.IO.DigitalPort> ReadAlarmStates()
        {
            List<Gardalor.IpDevices.IO.DigitalPort> list = new List<Gardalor.IpDevices.IO.DigitalPort>();
            // Pins are numbered from one on the device, so with _count 3 this loop requests pins
            // 1, 2 and 3.
            for(int number = 1;number<=_count;number++)
            {
                WebRequest request = CreateStateRequest(number);
                string responseString = _session.DownloadString(request, null, null, null);
                XElement response = RcpHelper.ParseResponse(responseString);
                int initialState = RcpHelper.GetIntResult(response);
                // The index comes from the num element of the reply, not from the loop counter, so
                // a reply with num 3 gives index 2.
                int index = GetNumber(response) - 1; // zero based
                list.Add(new Gardalor.IpDevices.IO.DigitalPort(index, initialState));
            }
            return list;
        }
        private int ReadCount()
        {
            // Reads a DWORD with parameter 1, and the integer result is taken as the pin count.
            string req = RcpHelper.BuildRequest( _countCommand , Bosch_RCP_PayloadType.T_DWORD , Bosch_RCP_Direction.READ ,  1 );
            WebRequest webRequest = WebRequestFactory.CreateGetRequest(new RequestSettings(_connectionParameters, req));
            string source = _session.DownloadString(webRequest, null, null, null);
            return RcpHelper.GetIntResult( RcpHelper.ParseResponse(source) );
        }
        private WebRequest CreateStateRequest(int number)
        {
            string req = RcpHelper.BuildRequest( _stateCommand , Bosch_RCP_PayloadType.F_FLAG , Bosch_RCP_Direction.READ , number );
            return WebRequestFactory.CreateGetRequest( new RequestSettings(_connectionParameters, req) );
        }
        private int GetNumber(XElement element)
        {
            return int.Parse(XmlHelper.FindElement(element, new string[1]
            {
                "num"
            }).Value);
        }
    }
}
