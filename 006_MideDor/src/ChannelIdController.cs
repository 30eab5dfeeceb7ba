/*
 * Specialises the ISAPI base provider only by supplying "ChannelID" as its IdElementName; the
 * constructor passes the connection parameters and the optional CGI client straight to the base.
 */
using System;
using System.ServiceModel;
using System.Net.Sockets;
using System.Security.Authentication;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;
using Gardalor.Utils.BetterNetRequestSending;
using MideDorMCgiCommandExecutor = CgiWebClient;

internal class ChannelIdController : IsapiBaseProvider
{
    #region Constructor

    public ChannelIdController(ConnectionParameters conParams, MideDorMCgiCommandExecutor cgiCommandExecutor=null):base(conParams, cgiCommandExecutor)
    {
    }
    #endregion

    public override String IdElementName
    {
        get { return "ChannelID"; }
    }
}
