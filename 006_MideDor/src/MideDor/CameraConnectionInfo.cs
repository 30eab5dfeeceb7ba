using System;
using System.Net;

namespace MideDor
{
    /// <summary>
    /// The camera's address, credentials and channel as the Apexis plug-in (006 MideDor/Apexis.cs) hands them to its camera
    /// service for the HTTP commands (that one caller only constructs it).
    /// </summary>
    public class CameraConnectionInfo
    {
        public string Address { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        public Guid ChannelId { get; private set; }

        public CameraConnectionInfo(string address, string login, string password, Guid channelId)
        {
            Address = address;
            Credentials = new NetworkCredential(login, password);
            ChannelId = channelId;
        }
    }
}

namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The Apexis plug-in's connection data for the camera's HTTP commands (set, read by nothing).</summary>
        public MideDor.CameraConnectionInfo HttpUtilCmder { get; set; }
    }
}
