using System;
using System.Collections.Generic;
using Gardalor.CameraAnalytics.Settings;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// How a channel reaches its device: address, credentials, channel number, the device type and the channel's
    /// switches, and the ports the device's services are reached on (keyed by the service's default port).
    /// </summary>
    public class ConnectionParameters
    {
        public ConnectionParameters(Guid id, string address, int channelNum, Guid devTypeId, bool isMultiChannelServer,
            bool isNarrow, bool isSoundOn, bool isTransmitSoundOn, string login, string password, bool isCamMDEnabled,
            bool isPTZ, bool isIOProcessingOn, bool isUseHttpProxyServer,
            Dictionary<int, ExternalNetworkPortInfo> externalNetworkPortStorage, PanoramicMode panoramicMode,
            WasherParameters washerParameters, ExternalDeviceInformation externalDeviceinformation,
            bool sdVideoCorrectionEnabled, bool sdVideoStabilizationEnabled, bool isIpv6Enabled)
        {
            Id = id;
            Address = address;
            ChannelNum = channelNum;
            DevTypeId = devTypeId;
            IsMultiChannelServer = isMultiChannelServer;
            IsNarrow = isNarrow;
            IsSoundOn = isSoundOn;
            IsTransmitSoundOn = isTransmitSoundOn;
            Login = login;
            Password = password;
            IsCamMDEnabled = isCamMDEnabled;
            IsPTZ = isPTZ;
            IsIOProcessingOn = isIOProcessingOn;
            IsUseHttpProxyServer = isUseHttpProxyServer;
            ExternalNetworkPortStorage = new ExternalNetworkPortStorage(externalNetworkPortStorage);
            PanoramicMode = panoramicMode;
            WasherParameters = washerParameters;
            ExternalDeviceinformation = externalDeviceinformation;
            SDVideoCorrectionEnabled = sdVideoCorrectionEnabled;
            SDVideoStabilizationEnabled = sdVideoStabilizationEnabled;
            IsIpv6Enabled = isIpv6Enabled;
        }

        public Guid Id { get; }

        public string Address { get; }

        public int ChannelNum { get; }

        public Guid DevTypeId { get; }

        public bool IsMultiChannelServer { get; }

        public bool IsNarrow { get; }

        public bool IsSoundOn { get; }

        public bool IsTransmitSoundOn { get; }

        public string Login { get; set; }

        public string Password { get; set; }

        public bool IsCamMDEnabled { get; }

        public bool IsPTZ { get; }

        public bool IsIOProcessingOn { get; }

        public bool IsUseHttpProxyServer { get; }

        public ExternalNetworkPortStorage ExternalNetworkPortStorage { get; }

        public PanoramicMode PanoramicMode { get; }

        public WasherParameters WasherParameters { get; }

        public ExternalDeviceInformation ExternalDeviceinformation { get; }

        public bool SDVideoCorrectionEnabled { get; }

        public bool SDVideoStabilizationEnabled { get; }

        public bool IsIpv6Enabled { get; }

        /// <summary>The device is reached over TLS (https, rtsps); set by whoever builds the parameters.</summary>
        public bool IsSecureConnectionEnabled { get; set; }

        /// <summary>The device connects to the server itself (push channel), not the server to the device.</summary>
        public bool PushDeviceChannel { get; set; }

        /// <summary>The camera's own analysts that are switched on for this channel.</summary>
        public CameraBuiltInAnalystSettings[] EnabledCameraBuiltInAnalystsSettings { get; set; }

        /// <summary>The channel's stream is sent to a multicast group (its MulticastEnabled); set by whoever builds the parameters.</summary>
        public bool IsMulticast { get; set; }

        /// <summary>The channel's multicast group address (its MulticastGroup).</summary>
        public string MulticastGroup { get; set; }
    }
}
