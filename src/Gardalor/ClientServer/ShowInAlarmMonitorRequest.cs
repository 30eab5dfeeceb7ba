using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request that a channel be shown in the alarm monitors with a message (ShowInAlarmMonitorRequestProcessor
    /// raises a ShowInAlarmMonitorEvent from the server).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ShowInAlarmMonitorRequest : ServerRequest
    {
        public ShowInAlarmMonitorRequest(string serverUrl, AuthInfo authInfo, Guid chId, string msg)
            : base(serverUrl, authInfo)
        {
            ChId = chId;
            Msg = msg;
        }

        /// <summary>The channel to show.</summary>
        public Guid ChId { get; set; }

        public string Msg { get; set; }
    }
}
