using System.Collections.Generic;
using System.Linq;
using Basic.Protocols.RtspRtp.Rtsp;

// The connection types the ONVIF stream tries (used by OnvifStreamConnection.OpenStream, its only caller): they are the
// RTSP settings' ConnectionOrder of the built RtspFrameProvider (TCP and RTSP over HTTP; the base has no UDP transport, so
// UDP is taken over TCP); the channel's additional parameters may list them as "connectiontypes=tcp,http".
internal partial class OnvifStreamConnection
{
    protected List<ConnectionType> ConnectionTypes
    {
        get
        {
            switch (client.ConnectionOrder)
            {
                case RtspProtocolConnectionOrder.OnlyTCP: return new List<ConnectionType> { ConnectionType.Tcp };
                case RtspProtocolConnectionOrder.OnlyHTTP: return new List<ConnectionType> { ConnectionType.Http };
                case RtspProtocolConnectionOrder.FirstHTTPThenTCP: return new List<ConnectionType> { ConnectionType.Http, ConnectionType.Tcp };
                default: return new List<ConnectionType> { ConnectionType.Tcp, ConnectionType.Http };
            }
        }
        set
        {
            bool http = value.Contains(ConnectionType.Http), tcp = value.Any(type => type != ConnectionType.Http);
            client.ConnectionOrder = !http ? RtspProtocolConnectionOrder.OnlyTCP : !tcp ? RtspProtocolConnectionOrder.OnlyHTTP
                : value[0] == ConnectionType.Http ? RtspProtocolConnectionOrder.FirstHTTPThenTCP : RtspProtocolConnectionOrder.FirstTCPThenHTTP;
        }
    }

    /// <summary>The types listed under "connectiontypes" in the (lower-case) parameters, in their order; none when
    /// absent or none is known, unless withDefault, which then gives the configured ones.</summary>
    protected List<ConnectionType> ParseConnectionTypes(string additionalParams, bool withDefault)
    {
        var parsed = new List<ConnectionType>();
        var values = additionalParams == null ? null : System.Web.HttpUtility.ParseQueryString(additionalParams)["connectiontypes"];
        foreach (var name in (values ?? "").Split(','))
        {
            ConnectionType type;
            if (System.Enum.TryParse(name.Trim(), true, out type) && !parsed.Contains(type))
                parsed.Add(type);
        }
        return parsed.Count == 0 && withDefault ? ConnectionTypes : parsed;
    }
}
