using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Callevel cameras' inputs helper (006_MideDor/src): the new API's reply preferred, an unnumbered alarm taken
    // as input one.
    [Collection("LogFacade.LogManager")]
    public class CallevelPluginTests
    {
        [Fact]
        public void CallevelInputsHelperPrefersTheNewApiReplyAndTakesAnUnnumberedAlarmAsInputOne()
        {
            var signals = new List<string>();
            var helper = DLinkPluginTests.InputsHelper<string>("MideDor.DevCon.CALLEVEL.Cameras.T_Series.IO.Callevel_TSeries_InputsHelper", signals);
            helper.ProcessAlarmInData("alarm_status=on\r\n");
            helper.ProcessAlarmInData("alarm3_status=on {\"alarm_in.2.info.status\":[\"on\"]}");
            Assert.Equal(new[] { "0=1", "1=1" }, signals);
        }
    }
}
