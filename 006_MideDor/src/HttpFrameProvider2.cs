/*
 * Supplies a Vivotek sub-stream frame source that takes its host and port from the connection
 * address, passing "80" as the port fallback, and gives no request header or session token.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class HttpFrameProvider2 : VivotekVcmSubStream
    {
        public HttpFrameProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            // int.Parse throws FormatException if the port text is not a number.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        }

        protected override string GetRequestHeader()
        {
            return null;
        }
       
        protected override string GetSessionToken()
        {
            return null;
        }
    }
