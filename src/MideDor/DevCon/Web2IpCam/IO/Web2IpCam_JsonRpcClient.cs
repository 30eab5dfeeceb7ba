using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Web2IpCam.IO
{
    /// <summary>
    /// JSON-RPC 2.0 request to the virtual camera's data port (the port the plug-in registers, VirtualCameraStream.DefaultPort
    /// unless set otherwise); the answer's "result" is returned. Method names are the plainest ones (README).
    /// </summary>
    static class Web2IpCam_JsonRpcClient
    {
        public static JToken Call(ConnectionParameters conParams, string method)
        {
            int port = conParams.ExternalNetworkPortStorage[VirtualCameraStream.DefaultPort].IsExternallyDefined
                ? conParams.ExternalNetworkPortStorage[VirtualCameraStream.DefaultPort].PortValue
                : ConnectionHelper.GetNetworkPortFromAddress(conParams, VirtualCameraStream.DefaultPort);
            string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
            using (var client = new WebClient())
            {
                client.Credentials = new NetworkCredential(conParams.Login, conParams.Password);
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var request = new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["id"] = 1 };
                var answer = JObject.Parse(client.UploadString(string.Format("http://{0}:{1}/", host, port), request.ToString()));
                return answer["result"];
            }
        }
    }
}
