using System;

namespace Gardalor.ClientServer.Watchdog
{
    /// <summary>What a client asks of the server's hardware watchdog (WatchdogRequestProcessor).</summary>
    public enum WatchdogRequestAction
    {
        /// <summary>The port the watchdog's session is on.</summary>
        GetComportInfo,
        /// <summary>The state of the watchdog on a port.</summary>
        GetInfo,
        /// <summary>Stops the watchdog on a port.</summary>
        ToggleReset
    }

    /// <summary>A client's request about the watchdog on a port: answered with one object (WatchdogInfo, or the port).</summary>
    [Serializable]
    [GardalorSerializable]
    public class WatchdogRequest : ServerRequest
    {
        public WatchdogRequest(string serverUrl, AuthInfo authInfo, WatchdogRequestAction requestAction, string portName)
            : base(serverUrl, authInfo)
        {
            RequestAction = requestAction;
            PortName = portName;
        }

        public WatchdogRequestAction RequestAction { get; set; }

        public string PortName { get; set; }
    }

    /// <summary>The state of a hardware watchdog as its client reads it.</summary>
    [Serializable]
    [GardalorSerializable]
    public class WatchdogInfo
    {
    }
}
